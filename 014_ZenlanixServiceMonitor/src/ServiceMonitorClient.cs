/*
 * Client side of the service monitor that turns each interface call into a remote invocation named
 * after the method. Overloads without a host fill in LocalHostName. The older RegisterService
 * forwards to RegisterService1 with an empty version, so every registration ends in a single
 * remote call.
 */
using System;

namespace Zenlanix.Service.Monitor
{
  public class ServiceMonitorClient : Standard.RemoteClientBase, IForesightServiceMonitor
  {
    private static readonly string CLASSNAME = typeof(IForesightServiceMonitor).FullName;

    public static readonly Type[] DataTypes
      = new[] { typeof(ProcessState), typeof(ProcessState[]) };

    /// <summary>
    /// Runs once before the type is first used and registers the process-state types with the base
    /// class.
    /// </summary>
    static ServiceMonitorClient()
    {
      RegisterKnownTypes(DataTypes);
    }

    public ServiceMonitorClient(string[] servers) : base(servers)
    {
    }

    /// <summary>
    /// The interface's full name identifies the remote service to the base class.
    /// </summary>
    protected override string ServiceTypeClassName => CLASSNAME;

    public void RegisterService(string host, string servicename,
      string category, string displayname,
      string description, string path, string starttype, string notes)
    {
      RegisterService1(host, servicename, category, displayname, description, path, starttype, notes, string.Empty);
    }

    public void RegisterService(string servicename, string category,
      string displayname, string description, string path,
      string starttype, string notes)
    {
      RegisterService1(servicename, category, displayname, description, path, starttype, notes, string.Empty);
    }

    public void ReportProcessState(string host, string servicename,
      ProcessState process)
    {
      // The string names the remote operation, so it must stay equal to the interface member name.
      Invoke_("ReportProcessState", host, servicename, process);
    }

    public void ReportProcessState(string servicename, ProcessState process)
    {
      ReportProcessState(LocalHostName, servicename, process);
    }

    public void RegisterService1(string host, string servicename,
      string category, string displayname,
      string description, string path, string starttype, string notes, string version)
    {
      Invoke_("RegisterService1", host, servicename, category, displayname, description, path, starttype, notes, version);
    }

    public void RegisterService1(string servicename, string category,
      string displayname, string description, string path,
      string starttype, string notes, string version)
    {
      RegisterService1(LocalHostName, servicename, category, displayname, description, path, starttype, notes, version);
    }
  }
}
