/*
 * Pairs a data-table column name with an object property name; both are set once in the
 * constructor and read-only afterwards.
 */
namespace Zenlanix.Data
{
    public sealed class ColumnMapping
    {
        public string DataTableColumnName { get; private set; }
        public string ObjectPropertyName { get; private set; }

        public ColumnMapping(string colname, string propertyname)
        {
            this.DataTableColumnName = colname;
            this.ObjectPropertyName = propertyname;
        }
    }
}
