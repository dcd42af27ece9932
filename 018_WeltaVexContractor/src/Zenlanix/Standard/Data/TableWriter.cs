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
            // WriteXml needs a table name; an unnamed table is written under a stand-in name
            // and keeps its own (empty) name afterwards.
            string name = _Table.TableName;
            if (string.IsNullOrEmpty(name))
                _Table.TableName = "Table";
            try
            {
                _Table.WriteXml(stream, XmlWriteMode.WriteSchema);
            }
            finally
            {
                _Table.TableName = name;
            }
        }
    }
}
