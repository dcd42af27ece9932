/*
 * Connects a report data table to an external database and loads its rows or its column layout.
 * The constructor decrypts the connection and table definitions. Every fetch then builds a
 * RelationParameters from the connection string, the table SQL and the licence customer ID, and
 * hands it to FRPTDataBase. LoadDataTable merges filters, pivots, used fields and data-source
 * filters into one EmbedExtendParamter, fetches the table and trims it to MaxRecordsToLoad rows.
 * OtherArgs is the shared state between calls: the constructor clears it and LoadDataTable creates
 * it when it is still null.
 */
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FRPTDataTableProvider : ExtendedDataTableProvider
    {
        #region Constructor(s)
        protected internal FRPTDataTableProvider(DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            OtherArgs = null;
            // Decryption errors are caught and dropped, so construction goes on with the
            // structures as they are.
            try
            {
                DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch { }
            try
            {
                DataTableSecurity.DecryptDataTable(DTStructure);
            }
            catch { }
        }
        #endregion

        #region IDataTable Methods
        public override List<FICDataColumn> GetSchemaTable()
        {
            FDataConnection dc = DTStructure.DataConnection;
            // The cast to FDataTable throws InvalidCastException if DTStructure is any other
            // structure type.
            RelationParameters para = new RelationParameters() { DCParameters = dc.ConnectionString, DTParameters = ((FDataTable)DTStructure).DataTableSQL, LicenseID = StringProcessor.GetCustomerIDInLicense() };
            // Asks for the same external schema as GetDataTable, but returns it as a list of
            // FICDataColumn instead of a DataTable.
            return FICUtility.ColumnsConvertToFICDataColumns(new FRPTDataBase().GetExternalDataTableSchema(para));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the schema of the external DataTable.
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTable()
        {
            FDataConnection dc = DTStructure.DataConnection;
            RelationParameters para = new RelationParameters() { DCParameters = dc.ConnectionString, DTParameters = ((FDataTable)DTStructure).DataTableSQL, LicenseID = StringProcessor.GetCustomerIDInLicense() };
            // The table holds columns only. LoadDataTable falls back to it when the external fetch
            // returns null.
            return new FRPTDataBase().GetExternalDataTableSchema(para);
        }
        #endregion

        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            if (OtherArgs == null)
            {
                OtherArgs = new LoadDataOtherArgs();
            }
            // Preview loads skip user and global filters. If AnalyzeDTAndGlobalFilter returns
            // null, DTFilter keeps whatever value it already had.
            if (!OtherArgs.IsPreviewDT)
            {
                FiltersHelper fHelper = new FiltersHelper(this.UserID, this.DTStructure);
                if (fHelper.AnalyzeDTAndGlobalFilter() != null)
                {
                    OtherArgs.DTFilter = fHelper.UserDTAndGlobalFilter;
                }
            }

            // Filter conversion is keyed by the string form of the table's IID.
            var converter = new ChartFilterConvertor(((FDataTable)DTStructure).IID.ToString());
            var filter = new EmbedExtendParamter();
            try
            {
                // Null filter lists are passed on as null arrays rather than empty ones.
                filter.Filters = converter.ConvertArry(OtherArgs.FixedFilter != null ? OtherArgs.FixedFilter.ToArray() : null, true);
                filter.TableFilter = converter.ConvertArry(OtherArgs.DTFilter != null ? OtherArgs.DTFilter.ToArray() : null, true);
            }
            catch (Exception e)
            {
                // Any conversion failure for either filter set is wrapped in a single coded
                // table-filter exception.
                throw FIError.Exception(1694646293u, "Table filter is error.", e);
            }

            if (OtherArgs.Pivots != null)
            {
                filter.Pivots = new List<ExtentPiovt>();
                foreach (ChartPivotStructure p in OtherArgs.Pivots)
                {
                    // A pivot is dropped entirely if any of its custom values contains "@first" or
                    // "@last" in any case. For example, "@LAST(Date)" causes the whole pivot to be
                    // skipped.
                    bool needContinue = false;
                    foreach (var pivotData in p.PivotCustomDatas)
                    {
                        if (pivotData.ToLower().Contains("@first") || pivotData.ToLower().Contains("@last"))
                        {
                            // this is a historyColumn aggregateFunction Filter, so do not need handle
                            needContinue = true;
                            break;
                        }
                    }
                    if (needContinue)
                    {
                        continue;
                    }

                    ExtentPiovt pivot = new ExtentPiovt()
                    {
                        PivotName = p.FieldName,
                        PivotValue = p.PivotCustomDatas,
                    };
                    // Only master-detail pivots get a data source IID. The IID is resolved from
                    // the pivot's field name.
                    if (p.OptionMode == EOptionMode.MasterDetail)
                    {
                        pivot.DataSourceIID = GetDataSourceIID(pivot.PivotName);
                    }
                    filter.Pivots.Add(pivot);
                }
            }

            filter.UsingFields = OtherArgs.UsedFields;
            filter.DataSourceFilters = OtherArgs.DataSourceFilters;

            FDataConnection dc = DTStructure.DataConnection;
            RelationParameters para = new RelationParameters();
            // Without a connection, only the table name is sent to the external fetch.
            if (dc != null)
            {
                para.DCParameters = dc.ConnectionString;
                para.DTParameters = ((FDataTable)DTStructure).DataTableSQL;
                para.LicenseID = StringProcessor.GetCustomerIDInLicense();
                para.LoginUserID = OtherArgs.LoginUserID;
                para.DCName = dc.ConnectionName;
            }
            para.DTName = ((FDataTable)DTStructure).DataTableName;
            DataTable dt = new FRPTDataBase().GetExternalDataTable(filter, para);

            // if error, then return schemaTable
            if (dt == null)
            {
                // A null result from the external source is the failure signal, and callers then
                // get an empty table instead of null, with the correct columns when a connection is set.
                return dc != null ? GetDataTable() : new DataTable();
            }

            // if no record, return immediately
            if (dt.Rows.Count == 0)
            {
                return dt;
            }
            else
            {
                // set max value
                int maxValue = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;
                // MaxRecordsToLoad of zero or less means no limit. With a limit of 100 and 250
                // fetched rows, the check after each add stops the loop at exactly 100 rows.
                int i = 0;
                // Clone copies the schema without rows, and BeginLoadData pauses notifications and
                // constraint checks while rows are copied in.
                DataTable loadedTable = dt.Clone();
                loadedTable.BeginLoadData();
                foreach (DataRow dr in dt.Rows)
                {
                    loadedTable.Rows.Add(dr.ItemArray);
                    i++;
                    if (i >= maxValue)
                    {
                        break;
                    }
                }
                loadedTable.EndLoadData();

                return loadedTable;
            }
        }

        #region Private Method.
        /// <summary>
        /// Gets the data source IID.
        /// </summary>
        /// <param name="fieldName">The name of the field.</param>
        /// <returns></returns>
        private Guid GetDataSourceIID(string fieldName)
        {
            // Guid.Empty is returned when no field matches or the matched field has no PluginIID.
            Guid recordId = Guid.Empty;
            string matchName = fieldName;

            // The four department-related names all resolve to the "department" field. For
            // example, "DepartmentTypeName" is looked up as "department".
            if (string.Equals(fieldName, "departmentname", StringComparison.OrdinalIgnoreCase))
            {
                matchName = "department";
            }

            if (string.Equals(fieldName, "departmenttype", StringComparison.OrdinalIgnoreCase))
            {
                matchName = "department";
            }

            if (string.Equals(fieldName, "departmenttypeid", StringComparison.OrdinalIgnoreCase))
            {
                matchName = "department";
            }

            if (string.Equals(fieldName, "departmenttypename", StringComparison.OrdinalIgnoreCase))
            {
                matchName = "department";
            }

            if (string.Equals(fieldName, "locationname", StringComparison.OrdinalIgnoreCase))
            {
                matchName = "location";
            }

            foreach (TableField f in this.DTStructure.Fields)
            {
                // The first field whose name matches, ignoring case, decides the result.
                if (string.Equals(f.FieldName, matchName, StringComparison.OrdinalIgnoreCase))
                {
                    // A PluginIID that is not a valid GUID string makes the Guid constructor throw
                    // FormatException.
                    recordId = f.PluginIID == null ? Guid.Empty : new Guid(f.PluginIID);
    
                    break;
                }
            }

            return recordId;
        }
        #endregion
    }
}
