// SQL Server stand-in: a result sink that discards everything (inside scalar functions).
using System.Collections.Generic;

namespace SqlServerStub.Engine
{
    public sealed class NullSink : IResultSink
    {
        public void ResultSet(IList<ColumnInfo> columns, IEnumerable<object[]> rows) { }
        public void RowCount(int count) { }
        public void Message(string text) { }
    }
}
