using System;
using System.Diagnostics;
using System.Threading;

namespace Zenlanix.Service.Monitor
{
  public static partial class WinServiceHelper
  {
    private const int PROCESSORSAMPLEMS = 500;

    /// <summary>
    /// Processor time the process used over a short sample, as a percentage of that span, like the
    /// "% Processor Time" counter of a process (so it may pass 100 on several processors).
    /// Returns null when the process cannot be found or read.
    /// </summary>
    private static long? GetPercentProcessorTime(int processId)
    {
      try
      {
        using (var p = Process.GetProcessById(processId))
        {
          var start = p.TotalProcessorTime;
          var sw = Stopwatch.StartNew();
          Thread.Sleep(PROCESSORSAMPLEMS);
          p.Refresh();
          var used = p.TotalProcessorTime - start;
          return (long)Math.Round(used.TotalMilliseconds * 100 / sw.Elapsed.TotalMilliseconds);
        }
      }
      catch
      {
        return null;
      }
    }
  }
}
