/*
 * A table built from RDataColumn definitions and RDataRow rows. The constructor creates both lists
 * empty, and DF holds a fixed file extension string.
 */
using System.Collections.Generic;

namespace FI.FIC.Export
{
    public class RDataTable
    {
        public RDataTable()
        {
            _Columns = new List<RDataColumn>();
            _Rows = new List<RDataRow>();
        }

        private List<RDataColumn> _Columns;
        public List<RDataColumn> Columns
        {
            get { return _Columns; }
            // The setter accepts any list, including null, and replaces the one made by the
            // constructor.
            set { _Columns = value; }
        }

        private List<RDataRow> _Rows;
        public List<RDataRow> Rows
        {
            get { return _Rows; }
            set { _Rows = value; }
        }

        private byte[] _data;

        public static readonly string DF = ".rdt";
    }
}
