/*
 * Registers the running Windows service with a remote monitor, then reports its process state at a
 * fixed interval. The constructor looks up the current service's details once. Start queues a pool
 * work item that retries registration and starts a separate thread for reporting. Both loops run
 * only while IsRunning stays true, and Stop just clears that flag, so each loop ends after its
 * current wait.
 */
using System;
using System.Threading;
using System.ServiceProcess;

namespace Zenlanix.Service.Monitor
{
  public class ForesightMonitorServiceBase
  {
    private readonly string[] Endpoints;
    private int _ReportInterval = 60;

    public string Category { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool IsRunning { get; private set; }
    public WinServiceInfo ServiceInfo { get; private set; }
    public int ReportInterval
    {
      get => _ReportInterval;
      set
      {
        // Zero or negative values are ignored, which keeps the last valid interval in seconds.
        if (value > 0)
        {
          _ReportInterval = value;
        }
      }
    }

    public ForesightMonitorServiceBase(string[] endpoints)
    {
      Endpoints = endpoints;
      ServiceInfo = WinServiceHelper.GetCurrentServiceInfo();
    }

    public void Start()
    {
      // Null means this process is not the image of any installed service, so nothing starts.
      if (ServiceInfo == null)
      {
        return;
      }

      IsRunning = true;

      ThreadPool.QueueUserWorkItem(e =>
      {
        Register();
      });

      var ts = new Thread(ReportState);
      ts.Start();
    }

    public void Stop()
    {
      IsRunning = false;
    }

    private void Register()
    {
      while (IsRunning)
      {
        try
        {
          var client = new ServiceMonitorClient(Endpoints);
          client.RegisterService1(ServiceInfo.ServiceName, Category,
            ServiceInfo.DisplayName, ServiceInfo.Description,
            ServiceInfo.ImagePath, ServiceInfo.StartType, Notes, ServiceInfo.Version);

          break;
        }
        catch { }
        Thread.Sleep(1000);
      }
    }

    private void ReportState()
    {
      while (IsRunning)
      {
        try
        {
          var state = WinServiceHelper.GetCurrentProcessState();
          var client = new ServiceMonitorClient(Endpoints);
          client.ReportProcessState(ServiceInfo.ServiceName, state);
        }
        catch { }

        Thread.Sleep(_ReportInterval * 1000);
      }
    }
  }
}
