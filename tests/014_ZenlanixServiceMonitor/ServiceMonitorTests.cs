/*
 * Checks the Monitor library's process reporting: the text form of ProcessState, a live snapshot
 * of the test process, and the calls ServiceMonitorClient builds. The ProcessState tests write a
 * sample to text, inspect the separated fields and load them back. The client tests override
 * PostToServer, so each request is deserialized and answered in memory.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zenlanix.Service.Monitor;
using Zenlanix.Standard;

namespace Tests.ServiceMonitor
{
  public class ProcessStateTests
  {
    /// <summary>
    /// Every field gets a distinct value, so a field written to or read from the wrong position
    /// shows up in the round trip.
    /// </summary>
    static ProcessState Sample(long? percent) => new ProcessState
    {
      ProcessId = 42, StartTime = new DateTime(2024, 5, 6, 7, 8, 9), ThreadCount = 7,
      TotalProcessorTime = TimeSpan.FromSeconds(3), UserProcessorTime = TimeSpan.FromSeconds(2),
      PrivilegedProcessorTime = TimeSpan.FromSeconds(1), VirtualMemorySize = 1000, PeakVirtualMemorySize = 2000,
      WorkingSet = 300, PeakWorkingSet = 400, PrivateMemorySize = 555, PercentProcessorTime = percent
    };

    [Fact]
    public void TextRoundTripKeepsEveryField()
    {
      var text = Sample(17).ToString();
      var f = text.Split('ª');
      Assert.Equal(12, f.Length);
      // Only TotalProcessorTime is three seconds, and 3 × 10,000,000 ticks gives 30000000, so that
      // field sits at index 3.
      Assert.Equal("30000000", f[3]);            // processor times travel as ticks
      Assert.Equal("17", f[10]);                 // percent before private memory
      Assert.Equal("555", f[11]);

      var back = new ProcessState();
      back.LoadText(text);
      // Comparing the re-serialised text covers every field at once. The asserts after it check
      // the fields whose types parse differently.
      Assert.Equal(Sample(17).ToString(), back.ToString());
      Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), back.StartTime);
      Assert.Equal(TimeSpan.FromSeconds(1), back.PrivilegedProcessorTime);
      Assert.Equal(17L, back.PercentProcessorTime);
      Assert.Equal(555L, back.PrivateMemorySize);
    }

    [Fact]
    public void MissingPercentTravelsAsEmptyFieldAndReadsBackNull()
    {
      var text = Sample(null).ToString();
      // A null percent is written as an empty field, and reading it back gives null rather than
      // zero or an exception, while the field after it still parses.
      Assert.Equal(string.Empty, text.Split('ª')[10]);
      var back = new ProcessState();
      back.LoadText(text);
      Assert.Null(back.PercentProcessorTime);
      Assert.Equal(555L, back.PrivateMemorySize);
    }

    [Theory]
    [InlineData("1ª2ª3", typeof(IndexOutOfRangeException))]                   // fewer than 12 fields
    [InlineData("1ªª3ª0ª0ª0ª0ª0ª0ª0ªª0", typeof(InvalidOperationException))]  // no start time
    [InlineData("xª0ª3ª0ª0ª0ª0ª0ª0ª0ªª0", typeof(FormatException))]           // process id not a number
    public void BadTextThrows(string text, Type expected)
    {
      // Assert.Throws with a Type requires that exact type, not a derived one, so each row pins
      // down how LoadText fails.
      Assert.Throws(expected, () => new ProcessState().LoadText(text));
    }
  }

  public class WinServiceHelperTests
  {
    [Fact]
    public void CurrentProcessStateDescribesThisProcess()
    {
      var state = WinServiceHelper.GetCurrentProcessState();
      using (var p = Process.GetCurrentProcess())
      {
        Assert.Equal(p.Id, state.ProcessId);
        // The snapshot must report the same id and start time that Process gives for this process.
        Assert.Equal(p.StartTime, state.StartTime);
      }
      Assert.True(state.ThreadCount > 0);
      Assert.True(state.WorkingSet > 0);
      Assert.True(state.TotalProcessorTime >= state.UserProcessorTime);
      Assert.NotNull(state.PercentProcessorTime);
      // The upper bound allows 100 for each logical processor plus a margin of 10, so a reading
      // summed over cores still passes.
      Assert.InRange(state.PercentProcessorTime.Value, 0L, 100L * Environment.ProcessorCount + 10);
    }
  }

  public class ServiceMonitorClientTests
  {
    /// <summary>Client whose post goes to an in-memory server that records the request.</summary>
    class RecordingClient : ServiceMonitorClient
    {
      public NetRequest Sent;
      public int ErrorCode;
      public RecordingClient() : base(new[] { "http://127.0.0.1:1/monitor" }) { }
      /// <summary>
      /// Replaces the post. The data is read as the serialized NetRequest, and dest receives a
      /// serialized NetResponse rewound to its start for the caller to read.
      /// </summary>
      protected override void PostToServer(byte[] data, Stream dest)
      {
        Sent = new NetRequest();
        Sent.Deserialize(data);
        // A non-zero ErrorCode sends the message "refused"; zero sends no message.
        var reply = new NetResponse { ErrorCode = ErrorCode, ErrorMessage = ErrorCode == 0 ? null : "refused" }.Serialize();
        dest.Write(reply, 0, reply.Length);
        dest.Position = 0;
      }
    }

    [Fact]
    public void RegisterServiceSendsRegisterService1WithHostAndEmptyVersion()
    {
      var c = new RecordingClient();
      c.RegisterService("svc", "cat", "Svc", "desc", @"C:\svc.exe", "Automatic", "notes");
      Assert.Equal(typeof(IForesightServiceMonitor).FullName, c.Sent.ServiceClassName);
      Assert.Equal("RegisterService1", c.Sent.MethodName);
      // RegisterService goes out as RegisterService1 with the local host name first and an empty
      // string as the ninth parameter.
      Assert.Equal(new object[] { RemoteClientBase.LocalHostName, "svc", "cat", "Svc", "desc", @"C:\svc.exe", "Automatic", "notes", "" },
        c.Sent.Parameters);
    }

    [Fact]
    public void ReportProcessStateCarriesTheState()
    {
      var c = new RecordingClient();
      var state = new ProcessState { ProcessId = 9, StartTime = new DateTime(2020, 1, 1), PercentProcessorTime = 5, PrivateMemorySize = 6 };
      c.ReportProcessState("svc", state);
      Assert.Equal("ReportProcessState", c.Sent.MethodName);
      Assert.Equal(RemoteClientBase.LocalHostName, c.Sent.Parameters[0]);
      Assert.Equal("svc", c.Sent.Parameters[1]);
      var sent = Assert.IsType<ProcessState>(c.Sent.Parameters[2]);
      Assert.Equal(state.ToString(), sent.ToString());
    }

    [Fact]
    public void ServerRefusalReachesTheCaller()
    {
      var c = new RecordingClient { ErrorCode = 3 };
      // Error code 3 from the server surfaces as BusinessException, yet the request was still
      // recorded with all nine parameters.
      Assert.Throws<BusinessException>(() => c.RegisterService1("h", "svc", "cat", "Svc", "d", "p", "Manual", "n", "1.0"));
      Assert.Equal(9, c.Sent.Parameters.Length);
      Assert.Equal("1.0", c.Sent.Parameters[8]);
    }
  }
}
