using System.Data;
using System.IO;

namespace Zenlanix.Standard.Data
{
    /// <summary>
    /// Reads back a DataTable written by TableWriter, for WeltaVexHost.GetCacheDataTable.
    /// </summary>
    public class TableReader
    {
        private readonly Stream _Stream;

        public TableReader(Stream stream)
        {
            _Stream = stream;
        }

        public DataTable Read()
        {
            DataTable dt = new DataTable();
            dt.ReadXml(_Stream);
            return dt;
        }
    }
}
