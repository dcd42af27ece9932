/*
 * Loads a data table from an embedded extended data table. The embedded definition is resolved
 * from DTTypeIID on each call, and the class named in its DLL supplies the schema or the rows.
 * LoadDataTable passes the parameters by name, then keeps only rows accepted by IsValid, up to the
 * record limit. FRPTYearParam pairs a DataTable with a report query parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FRPTYearParam
    {
        public DataTable FRPTDT { get; set; }
        public FrsCalculator.ReportQueryParam QueryParam { get; set; }
    }

    public class InnerDataTableProvider : FDataTableProvider
    {
        private string _userIID;
        /// <summary>
        /// Failures in either decryption step are ignored and construction continues.
        /// </summary>
        protected internal InnerDataTableProvider(DataTableStructure dt, System.Guid userid)
            : base(dt, userid)
        {
            _userIID = userid.ToString();
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);

            }
            catch { }

            try
            {
                DataTableSecurity.DecryptDataTable(this.DTStructure);
            }
            catch { }
        }

        public override List<FICDataColumn> GetSchemaTable()
        {
            DTStructure.EmbedDataTable = DataConnectionManager.GetEmbedExtendedDataTable(this.DTStructure.DTTypeIID);
            return FICUtility.ColumnsConvertToFICDataColumns(ExtendedDllManager.CreateInstanceNew(DTStructure.EmbedDataTable.RunDLL ,DTStructure.EmbedDataTable.RunDLLClassFullName).GetSchemaTable());
        }

        /// <summary>
        /// Returns the embedded class's schema DataTable without conversion; LoadDataTable returns
        /// it when GetData yields null.
        /// </summary>
        public DataTable GetDataTable()
        {

            DTStructure.EmbedDataTable = DataConnectionManager.GetEmbedExtendedDataTable(this.DTStructure.DTTypeIID);
            return ExtendedDllManager.CreateInstanceNew(DTStructure.EmbedDataTable.RunDLL, DTStructure.EmbedDataTable.RunDLLClassFullName).GetSchemaTable();
        }
        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            DTStructure.EmbedDataTable = DataConnectionManager.GetEmbedExtendedDataTable(this.DTStructure.DTTypeIID);
            List<KeyValuePair<string, object>> lp = new List<KeyValuePair<string, object>>();
            if (this.Parameters.Count > 0)
            {
                foreach (var parm in this.Parameters)
                {
                    var p = new KeyValuePair<string, object>(parm.Name, parm.Value);
                        lp.Add(p);
                }
            }

            // A limit of zero or less means no limit.
            int maxRecordsToLoad = this.MaxRecordsToLoad <= 0 ? int.MaxValue : this.MaxRecordsToLoad;
            var dt = ExtendedDTWrapper.GetData(DTStructure.EmbedDataTable.RunDLL, DTStructure.EmbedDataTable.RunDLLClassFullName, maxRecordsToLoad, lp.ToArray(), _userIID);
            if (dt == null)
            {
                return GetDataTable();
            }

            if (dt.Rows.Count == 0)
            {
                return dt;
            }

            // Rows accepted by IsValid are copied into a clone with the same columns and no rows,
            // stopping at the limit. With a limit of 100 and 250 rows of which 150 pass, copying
            // stops at the 100th passing row. BeginLoadData and EndLoadData suspend notifications
            // and constraint checks during the copy.
            int loadedRecord = 0;
            DataTable resultTable = dt.Clone();
            resultTable.BeginLoadData();
            foreach (DataRow r in dt.Rows)
            {
                if (IsValid(r))
                {
                    resultTable.Rows.Add(r.ItemArray);
                    if (++loadedRecord >= maxRecordsToLoad)
                    {
                        break;
                    }
                }
            }
            resultTable.EndLoadData();
            return resultTable;

        }



    }
}
