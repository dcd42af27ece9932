/*
 * Remote operations of the service monitor: two registration calls, the second adding a version,
 * and a process-state report, each keyed by host and service name.
 */
namespace Zenlanix.Service.Monitor
{
  public interface IForesightServiceMonitor
  {
    void RegisterService(string host, string servicename,
      string category, string displayname,
      string description, string path, string starttype,
      string notes);

    void RegisterService1(string host, string servicename,
      string category, string displayname,
      string description, string path, string starttype,
      string notes, string version);

    void ReportProcessState(string host, string servicename,
      ProcessState process);
  }
}
