/*
 * Holds tables of option rows, each with ID, Name, PID, IsEnd and HasData columns. OptionInfo
 * builds its table lazily with ID as the primary key. It fills that table by copying rows from any
 * source that has at least ID, Name and PID. PivotValueResult carries two tables with the same
 * columns but no key, plus a flag and a plugin id, all marked for JSON serialization.
 */
using System;
using System.Data;
using Newtonsoft.Json;

namespace FI.FIC.DataProviders.ChartItems
{
    public class OptionInfo
    {
        private DataTable _dt;
        public object DefVal { get; set; }
        public DataTable Table
        {
            get
            {
                // The table is built on first access so every caller sees the same schema; the key
                // on ID makes adding a second row with an existing ID throw.
                if (_dt == null)
                {
                    _dt = new DataTable();
                    _dt.Columns.Add("ID", typeof(string));
                    _dt.Columns.Add("Name", typeof(string));
                    _dt.Columns.Add("PID", typeof(string));
                    _dt.Columns.Add("IsEnd", typeof(bool));
                    _dt.Columns.Add("HasData", typeof(bool));

                    _dt.PrimaryKey = new DataColumn[] { _dt.Columns["ID"] };
                    _dt.Columns["HasData"].DefaultValue = false;
                }
                return _dt;
            }
        }
        public void SetData(DataTable dt)
        {
            // A null source leaves the current rows untouched, whereas any other source replaces
            // all of them.
            if (dt == null)
            {
                return;
            }
            this.Table.Clear();
            foreach (DataRow row in dt.Rows)
            {
                DataRow newRow = this.Table.NewRow();
                newRow["ID"] = row["ID"];
                newRow["Name"] = row["Name"];
                newRow["PID"] = row["PID"];
                // IsEnd and HasData are optional in the source; when absent, IsEnd stays DBNull
                // and HasData takes its default of false.
                if (dt.Columns["IsEnd"] != null)
                {
                    newRow["IsEnd"] = row["IsEnd"];
                }
                if (dt.Columns["HasData"] != null)
                {
                    newRow["HasData"] = row["HasData"];
                }
                this.Table.Rows.Add(newRow);
            }

        }

    }

    [JsonObject]
    public class PivotValueResult
    {
        [JsonProperty]
        public bool AllData { get; set; }
        /// <summary>
        /// JsonProperty lets Json.NET assign this private setter when reading.
        /// </summary>
        [JsonProperty]
        public DataTable Table { get; private set; }
        [JsonProperty]
        public DataTable AllValueTable { get; set; }
        [JsonProperty]
        public Guid PluginIID { get; set; }
        public PivotValueResult()
        {
            // Unlike OptionInfo.Table, these tables get no primary key, so rows with the same ID
            // can coexist.
            Table = new DataTable();
            Table.Columns.Add("ID", typeof(string));
            Table.Columns.Add("Name", typeof(string));
            Table.Columns.Add("PID", typeof(string));
            Table.Columns.Add("IsEnd", typeof(bool));
            Table.Columns.Add("HasData", typeof(bool)).DefaultValue = false;
            Table.Columns["HasData"].DefaultValue = false;
            AllValueTable = new DataTable();
            AllValueTable.Columns.Add("ID", typeof(string));
            AllValueTable.Columns.Add("Name", typeof(string));
            AllValueTable.Columns.Add("PID", typeof(string));
            AllValueTable.Columns.Add("IsEnd", typeof(bool));
            AllValueTable.Columns.Add("HasData", typeof(bool)).DefaultValue = false;
            AllValueTable.Columns["HasData"].DefaultValue = false;
        }
    }
}
