/*
 * Reads Windows service details from the service controller and the registry, and samples the
 * current process's runtime figures. GetCurrentServiceInfo finds the service whose registered
 * image path matches this executable. GetServiceInfo finds a service by name, ignoring case.
 */
using System.ServiceProcess;
using System.Diagnostics;
using Microsoft.Win32;

namespace Zenlanix.Service.Monitor
{
  public static partial class WinServiceHelper
  {
    /// <summary>
    /// Walks all installed services and returns the first one whose image path, with surrounding
    /// quotes trimmed, equals this process's main module path, ignoring case. It returns null when
    /// none matches, for example when the program runs from a console.
    /// </summary>
    public static WinServiceInfo GetCurrentServiceInfo()
    {
      using (var p = Process.GetCurrentProcess())
      {
        var currentpath = p.MainModule.FileName;
        foreach (var svc in ServiceController.GetServices())
        {
          var ret = ConvertToWinServiceInfo(svc);
          // The version is read from this executable's file, whichever service is being checked.
          ret.Version = GetFileVersion(currentpath);
          if (string.Compare(ret.ImagePath.Trim('"'), currentpath, true) == 0)
          {
            return ret;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Any failure while reading version data yields an empty string instead of an exception.
    /// </summary>
    private static string GetFileVersion(string path)
    {
      try
      {
        var info = FileVersionInfo.GetVersionInfo(path);
        return info == null ? string.Empty : info.FileVersion;
      }
      catch
      {
        return string.Empty;
      }
    }

    public static WinServiceInfo GetServiceInfo(string svcname)
    {
      foreach (var svc in ServiceController.GetServices())
      {
        if (string.Compare(svc.ServiceName, svcname, true) == 0)
        {
          return ConvertToWinServiceInfo(svc);
        }
      }
      return null;
    }

    private static WinServiceInfo ConvertToWinServiceInfo(ServiceController svc)
    {
      var ret = new WinServiceInfo
      {
        ServiceName = svc.ServiceName,
        DisplayName = svc.DisplayName,
        StartType = svc.StartType.ToString()
      };
      // The image path and description come from the service's registry key, not from the
      // controller. An absent description leaves the field null.
      using (var subkey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\" + svc.ServiceName))
      {
        ret.ImagePath = subkey.GetValue("ImagePath").ToString();
        var desc = subkey.GetValue("Description");
        if (desc != null)
        {
          ret.Description = desc.ToString();
        }
      }
      return ret;
    }

    public static ProcessState GetCurrentProcessState()
    {
      using (var p = Process.GetCurrentProcess())
      {
        var ret = new ProcessState
        {
          ProcessId = p.Id,
          StartTime = p.StartTime,
          ThreadCount = p.Threads.Count,
          TotalProcessorTime = p.TotalProcessorTime,
          UserProcessorTime = p.UserProcessorTime,
          PrivilegedProcessorTime = p.PrivilegedProcessorTime,
          VirtualMemorySize = p.VirtualMemorySize64,
          PeakVirtualMemorySize = p.PeakVirtualMemorySize64,
          WorkingSet = p.WorkingSet64,
          PeakWorkingSet = p.PeakWorkingSet64,
          PrivateMemorySize = p.PrivateMemorySize64
        };
        ret.PercentProcessorTime = GetPercentProcessorTime(ret.ProcessId);
        return ret;
      }
    }
  }
}
