/*
 * Loads rows for a data table structure through FRPTAccount. The constructor decrypts the
 * connection and table definitions, and GetSchemaTable and GetDataTable ask the service for the
 * result schema. LoadDataTable packs fixed, table and global filters and pivot selections into an
 * EmbedExtendParamter, fetches the rows and trims them to MaxRecordsToLoad. Tree-option pivots are
 * tied to a plugin data source through GetDataSourceIID, which first maps department and location
 * display fields to their ID fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FI.FIC.Contracts.DataObjects.BLObject;
using System.Data;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FIC_Chart = FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Models;

namespace FI.FIC.DataProviders.DataTableProvider.DailySales
{
    public class DailySalesDataTableProvider : ExtendedDataTableProvider
    {
        #region ctor
        protected internal DailySalesDataTableProvider(DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            // OtherArgs starts null and is created with defaults by LoadDataTable if unset.
            // Exceptions from either decryption call are ignored, so the provider is still built
            // with the structure as it stands.
            OtherArgs = null;
            try
            {
                FI.FIC.Models.DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch
            {
            }
            try
            {
                FI.FIC.Models.DataTableSecurity.DecryptDataTable(this.DTStructure);
            }
            catch
            {
            }
        }
        #endregion ctor
        public override List<FICDataColumn> GetSchemaTable()
        {
            //Get result set columns
            FDataConnection dc = this.DTStructure.DataConnection;
            // Connection string, table SQL and the licensed customer ID describe the query to the
            // service, and the returned schema is converted to FICDataColumn entries.
            RelationParameters relp = new RelationParameters()
            {
                DCParameters = dc.ConnectionString,
                DTParameters = this.DTStructure.DataTableSQL,
                LicenseID = StringProcessor.GetCustomerIDInLicense()
            };
            return FICUtility.ColumnsConvertToFICDataColumns(new FRPTAccount.FRPTAccount().GetExternalDataTableSchema(relp));
        }

        /// <summary>
        /// Returns the same schema table that GetSchemaTable converts, unconverted; LoadDataTable
        /// falls back to it when the service returns no table.
        /// </summary>
        public DataTable GetDataTable()
        {
            FDataConnection dc = this.DTStructure.DataConnection;

            RelationParameters relp = new RelationParameters()
            {
                DCParameters = dc.ConnectionString,
                DTParameters = this.DTStructure.DataTableSQL,
                LicenseID = StringProcessor.GetCustomerIDInLicense()
            };
            return new FRPTAccount.FRPTAccount().GetExternalDataTableSchema(relp);
        }

        protected override DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            if (OtherArgs == null)
            {
                OtherArgs = new LoadDataOtherArgs();
            }
            // Outside table preview, the user's table and global filter from FiltersHelper
            // replaces DTFilter, but only when AnalyzeDTAndGlobalFilter returns non-null.
            if (OtherArgs != null && !OtherArgs.IsPreviewDT)
            {
                var fh = new FiltersHelper(this.UserID, this.DTStructure);
                if (fh.AnalyzeDTAndGlobalFilter() != null)
                {
                    OtherArgs.DTFilter = fh.UserDTAndGlobalFilter;
                }
            }
            ChartFilterConvertor convertor = new ChartFilterConvertor(DTStructure.IID.ToString());
            EmbedExtendParamter parame = new EmbedExtendParamter();
            // Any failure converting the fixed or table filters is rethrown as one FIError
            // carrying the original exception; null filter lists are handed to the convertor as
            // null.
            try
            {
                parame.Filters = convertor.ConvertArry(this.OtherArgs.FixedFilter != null ? this.OtherArgs.FixedFilter.ToArray() : null, true);
                parame.TableFilter = convertor.ConvertArry(this.OtherArgs.DTFilter != null ? this.OtherArgs.DTFilter.ToArray() : null, true);
            }
            catch (Exception ex)
            {
                throw FIError.Exception(1694646293u, "Table filter is error.", ex);
            }
            if (this.OtherArgs.Pivots != null)
            {
                parame.Pivots = new List<ExtentPiovt>();
                foreach (var p in this.OtherArgs.Pivots)
                {
                    // A pivot with any custom value containing @first or @last, ignoring case, is
                    // left out of the request entirely. Example: ["A","@Last"] drops the pivot,
                    // while ["A","B"] sends it.
                    bool hasMacro = false;
                    foreach (string str in p.PivotCustomDatas)
                    {
                        if (str.ToLower().Contains("@first") || str.ToLower().Contains("@last"))
                        {
                            hasMacro = true;
                            break;
                        }
                    }
                    if (!hasMacro)
                    {
                        ExtentPiovt pivot = new ExtentPiovt()
                        {
                            PivotName = p.FieldName,
                            PivotValue = p.PivotCustomDatas
                        };
                        // Only tree-option pivots get a data-source IID, looked up by field name;
                        // it stays Guid.Empty when no field matches.
                        if (p.OptionMode == EOptionMode.TreeOption)
                        {
                            pivot.DataSourceIID = this.GetDataSourceIID(pivot.PivotName);
                        }
                        parame.Pivots.Add(pivot);
                    }
                }
            }
            parame.UsingFields = this.OtherArgs.UsedFields;
            parame.DataSourceFilters = this.OtherArgs.DataSourceFilters;
            FDataConnection dc = this.DTStructure.DataConnection;
            RelationParameters relp = new RelationParameters();
            // Without a connection, all connection-related parameters stay unset, but the table
            // name is sent either way.
            if (dc != null)
            {
                relp.DCParameters = dc.ConnectionString;
                relp.DTParameters = this.DTStructure.DataTableSQL;
                relp.LicenseID = StringProcessor.GetCustomerIDInLicense();
                relp.LoginUserID = OtherArgs.LoginUserID;
                relp.DCName = dc.ConnectionName;
            }
            relp.DTName = this.DTStructure.DataTableName;
            DataTable dt = new FRPTAccount.FRPTAccount().GetExternalDataTable(parame, relp);
            // A null result falls back to the schema table, and an empty result is returned
            // unchanged, skipping the copy below.
            if (dt == null)
            {
                return GetDataTable();
            }
            if (dt.Rows.Count == 0)
            {
                return dt;
            }
            // A MaxRecordsToLoad of zero or less means no limit. The check after each add stops at
            // exactly maxRows: with a limit of 100 and 250 rows, 100 are copied into a clone with
            // the same columns.
            int maxRows = MaxRecordsToLoad <= 0 ? int.MaxValue : MaxRecordsToLoad;
            int rows = 0;
            DataTable ndt = dt.Clone();
            ndt.BeginLoadData();
            foreach (DataRow dr in dt.Rows)
            {
                ndt.Rows.Add(dr.ItemArray);
                if (++rows >= maxRows)
                {
                    break;
                }
            }
            ndt.EndLoadData();

            return ndt;
        }

        /// <summary>
        /// Department name, type, type ID and type name, in any case, map to field "department",
        /// and location name maps to "location"; other names pass through. The first table field
        /// with the resulting name, ignoring case, supplies its PluginIID as a GUID, or Guid.Empty
        /// when that is null or nothing matches. Example: "DepartmentType" returns the PluginIID of
        /// field "department".
        /// </summary>
        private Guid GetDataSourceIID(string fieldName)
        {
            Guid iid = Guid.Empty;
            string newfieldName = fieldName;
            if (string.Equals(fieldName, "departmentname", StringComparison.OrdinalIgnoreCase))
            {
                //Convert the department name to the plugin guid field.
                newfieldName = "department";
            }
            if (string.Equals(fieldName, "departmenttype", StringComparison.OrdinalIgnoreCase))
            {
                newfieldName = "department";
            }
            if (string.Equals(fieldName, "departmenttypeid", StringComparison.OrdinalIgnoreCase))
            {
                newfieldName = "department";
            }
            if (string.Equals(fieldName, "departmenttypename", StringComparison.OrdinalIgnoreCase))
            {
                newfieldName = "department";
            }

            if (string.Equals(fieldName, "locationname", StringComparison.OrdinalIgnoreCase))
            {
                //Convert the location name to the plugin guid field.
                newfieldName = "location";
            }

            foreach (TableField tf in this.DTStructure.Fields)
            {
                if (string.Equals(tf.FieldName, newfieldName, StringComparison.OrdinalIgnoreCase))
                {
                    iid = tf.PluginIID == null ? Guid.Empty : new Guid(tf.PluginIID);
                    break;
                }
            }
            return iid;
        }
    }

}
