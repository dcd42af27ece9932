using System;

namespace VALRITRA.FI.UrlGenerator
{
    /// <summary>
    /// Plugin interface of a drill-down URL generator. Generator assemblies uploaded to FIC export
    /// types implementing it (UrlGeneratorAssembly finds them by reflection); CommonUrlGenerator is
    /// the built-in one.
    /// </summary>
    public interface IUrlGenerator
    {
        Guid ID { get; }

        string Name { get; }

        string Description { get; }

        /// <summary>Names of the parameters the generator takes; null when it declares none.</summary>
        string[] Parameters { get; }

        string Version { get; set; }

        string BaseAddress { get; set; }

        string UserID { get; set; }

        /// <summary>Builds the link from the base address and the parameter values set.</summary>
        string GetUrl();

        void SetParamValue(string paramName, string paramValue);
    }
}
