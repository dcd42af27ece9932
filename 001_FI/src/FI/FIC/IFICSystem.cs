using System;
using Zenlanix.ServiceModel;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace FI.FIC
{
    /// <summary>
    /// The basic system service of the FIC clients: the server information and a connection test.
    /// A request names this interface as its service type (ServiceProcessor); only its methods can
    /// be called remotely, so it lists every public method of FICSystemService.
    /// </summary>
    public interface IFICSystem
    {
        Contracts.FICServerInfo GetServerInformation();
        bool TestConnection();
    }
}
