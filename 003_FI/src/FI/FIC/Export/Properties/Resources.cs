using System.Resources;

namespace FI.FIC.Export.Properties
{
    /// <summary>
    /// The export's bundled scripts, which PrintHelper reads: the print, XPS-export and PDF-export pages that
    /// WeltaRelor.ConvertChartToHtml fills with a chart's JSON. They are looked up by name in the assembly's
    /// "FI.FIC.Export.Properties.Resources" resources; the scripts themselves are not in this repository, so
    /// until they are added as that resource the lookup throws MissingManifestResourceException.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("FI.FIC.Export.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string printScript
        {
            get { return ResourceManager.GetString("printScript"); }
        }

        internal static string exportXpsScript
        {
            get { return ResourceManager.GetString("exportXpsScript"); }
        }

        internal static string exportPdfScript
        {
            get { return ResourceManager.GetString("exportPdfScript"); }
        }
    }
}
