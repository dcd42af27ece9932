using System.Data;
using System.IO;

namespace Zenlanix.Standard.Data
{
    /// <summary>
    /// Writes a DataTable (schema and rows) to a stream, for WeltaVexHost.SetCacheDataTable;
    /// TableReader reads it back.
    /// </summary>
    public class TableWriter
    {
        private readonly DataTable _Table;

        private TableWriter(DataTable dt)
        {
            _Table = dt;
        }

        public static TableWriter Create(DataTable dt)
        {
            return new TableWriter(dt);
        }

        public void Write(Stream stream)
        {
            // WriteXml needs a table name; an unnamed table is written as a copy under a stand-in
            // name (a table of a DataSet can't take back an empty name).
            DataTable table = _Table;
            if (string.IsNullOrEmpty(table.TableName))
            {
                table = _Table.Copy();
                table.TableName = "Table";
            }
            table.WriteXml(stream, XmlWriteMode.WriteSchema);
        }
    }
}
