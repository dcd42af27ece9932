/*
 * Describes one column of an RDataTable: its name, caption, data type given as a string, free-form
 * string attributes and a WPF background color.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace FI.FIC.Export
{
    public class RDataColumn
    {
        public RDataColumn(string columnName, string dataType)
        {
            this._ColumnName = columnName;
            this._DataType = dataType;
        }

        /// <summary>
        /// This constructor leaves every string field null, and the two-argument one leaves Caption
        /// null.
        /// </summary>
        public RDataColumn()
        {
        }
        private string _Caption;
        private string _ColumnName;
        private string _DataType;
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; }
        }

        public string ColumnName
        {
            get { return _ColumnName; }
            set { _ColumnName = value; }
        }

        public string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        /// <summary>
        /// Neither constructor creates this dictionary, so it stays null unless one is assigned.
        /// </summary>
        private Dictionary<string, string> _attributes;

        public Dictionary<string, string> Attributes
        {
            get { return _attributes; }
            set { _attributes = value; }
        }

        public Color ColumnBackColor { get; set; }
    }
}
