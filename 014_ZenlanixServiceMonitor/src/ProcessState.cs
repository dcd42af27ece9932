/*
 * Snapshot of one process's runtime and memory figures that converts to and from a single line of
 * text, with fields joined by a separator character.
 */
using System;
using System.Text;
using Zenlanix.Standard;

namespace Zenlanix.Service.Monitor
{
  public class ProcessState : TextableDTO
  {
    private const char SPLITCHAR = 'ª';

    public int ProcessId { get; set; }
    public DateTime StartTime { get; set; }
    public int ThreadCount { get; set; }
    public TimeSpan TotalProcessorTime { get; set; }
    public TimeSpan UserProcessorTime { get; set; }
    public TimeSpan PrivilegedProcessorTime { get; set; }
    public long VirtualMemorySize { get; set; }
    public long PeakVirtualMemorySize { get; set; }
    public long WorkingSet { get; set; }
    public long PeakWorkingSet { get; set; }
    public long PrivateMemorySize { get; set; }
    public long? PercentProcessorTime { get; set; }

    /// <summary>
    /// Fields are read by position, so the order must match ToString: percent processor time sits
    /// at index 10 and private memory at 11, unlike their declaration order. A missing field
    /// throws, and so does a start time that parses to null, because of .Value.
    /// </summary>
    public override void LoadText(string txt)
    {
      var ary = txt.Split(SPLITCHAR);
      ProcessId = ParseInt32(ary[0]);
      StartTime = ParseDateTime(ary[1]).Value;
      ThreadCount = ParseInt32(ary[2]);
      // Processor times travel as tick counts, so 1.5 seconds is sent as 15000000 ticks.
      TotalProcessorTime = new TimeSpan(ParseInt64(ary[3]));
      UserProcessorTime = new TimeSpan(ParseInt64(ary[4]));
      PrivilegedProcessorTime = new TimeSpan(ParseInt64(ary[5]));
      VirtualMemorySize = ParseInt64(ary[6]);
      PeakVirtualMemorySize = ParseInt64(ary[7]);
      WorkingSet = ParseInt64(ary[8]);
      PeakWorkingSet = ParseInt64(ary[9]);
      PercentProcessorTime = ParseNullableInt64(ary[10]);
      PrivateMemorySize = ParseInt64(ary[11]);
    }

    /// <summary>
    /// Writes the fields in the exact order that LoadText expects.
    /// </summary>
    public override void ToString(StringBuilder sb)
    {
      Append(sb, ProcessId);
      Append(sb, SPLITCHAR, StartTime);
      Append(sb, SPLITCHAR, ThreadCount);
      Append(sb, SPLITCHAR, TotalProcessorTime.Ticks);
      Append(sb, SPLITCHAR, UserProcessorTime.Ticks);
      Append(sb, SPLITCHAR, PrivilegedProcessorTime.Ticks);
      Append(sb, SPLITCHAR, VirtualMemorySize);
      Append(sb, SPLITCHAR, PeakVirtualMemorySize);
      Append(sb, SPLITCHAR, WorkingSet);
      Append(sb, SPLITCHAR, PeakWorkingSet);
      Append(sb, SPLITCHAR, PercentProcessorTime);
      Append(sb, SPLITCHAR, PrivateMemorySize);
    }
  }
}
