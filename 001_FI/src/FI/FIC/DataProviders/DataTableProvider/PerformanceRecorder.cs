using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Times the steps of one data table load for the performance log: created when the load
    /// starts, each RecordPerformanceLog notes a step with the time since the start, and
    /// GetPerformanceLog gives the text of all steps.
    /// </summary>
    public class PerformanceRecorder
    {
        private readonly string _name;
        private readonly Stopwatch _watch;
        private readonly List<string> _steps = new List<string>();
        private readonly object _lock = new object();

        public PerformanceRecorder(string name)
        {
            _name = name;
            _watch = Stopwatch.StartNew();
            RecordPerformanceLog("Start " + name);
        }

        /// <summary>Notes a step with the milliseconds elapsed since the recorder was made.</summary>
        public void RecordPerformanceLog(string step)
        {
            lock (_lock)
            {
                _steps.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1} ms] {2}", DateTime.Now, _watch.ElapsedMilliseconds, step));
            }
        }

        /// <summary>The steps noted so far, one a line.</summary>
        public string GetPerformanceLog()
        {
            lock (_lock)
            {
                var sb = new StringBuilder();
                foreach (string s in _steps)
                {
                    sb.AppendLine(s);
                }
                return sb.ToString();
            }
        }
    }
}
