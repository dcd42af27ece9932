/*
 * Connects report data tables to an external data service. ExtendExceptionHelper turns fixed
 * message codes into FIError exceptions. FIFRSDataTableProvider decrypts its settings on
 * construction, packs the connection string, table SQL and license customer ID into
 * RelationParameters, and asks FIRSData for the schema or the data. Loading also converts fixed
 * and table filters, pivot selections and used fields into an EmbedExtendParamter, then trims the
 * returned rows to MaxRecordsToLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Zenlanix.ServiceModel;
using System.ServiceModel;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Maps string message codes to exceptions built from FIError ids. The constants are protected
    /// so derived classes can pass them to CreateException.
    /// </summary>
    public class ExtendExceptionHelper
    {
        protected const string M_FRPTServerError = "M_FRPTServerError";
        protected const string M_DTObjectError = "M_DTObjectError";
        protected const string M_FRPTCellValueError = "M_FRPTCellValueError";
        protected const string M_FRPTGetDeptLocaError = "M_FRPTGetDeptLocaError";

        protected const string M_FRPTGetYearsError = "M_FRPTGetYearsError";

        protected const string M_FRPTComputerValueError = "M_FRPTComputerValueError";

        protected const string M_FRPTGetDataError = "M_FRPTGetDataError";


        //用户没有查看权限
        protected const string M_UserNotRight = "M_UserNotRight";

        protected const string M_NotSupportMutilDept = "M_NotSupportMutilDept";

        protected const string M_NotSupportMutilLoca = "M_NotSupportMutilLoca";

        //报表不存在
        protected const string M_ReportNotExists = "M_ReportNotExists";

        //计算异常
        protected const string M_ComputerError = "M_ComputerError";

        protected const string M_ParamsError = "M_ParamsError"; //参数不对

        /// <summary>
        /// An unrecognised code falls to default and returns null; throwing that result would raise
        /// a NullReferenceException instead.
        /// </summary>
        protected static Zenlanix.FIException CreateException(string code, Exception innterException = null)
        {
            Zenlanix.FIException fe = null;
            switch (code)
            {
                case M_FRPTServerError:
                    fe = FIError.Exception(1696595961u);
                    break;
                case M_DTObjectError:
                    fe = FIError.Exception(1696595962u);
                    break;
                case M_FRPTCellValueError:
                    fe = FIError.Exception(1696595963u);
                    break;
                case M_FRPTGetDeptLocaError:
                    fe = FIError.Exception(1696595964u);
                    break;
                case M_FRPTGetYearsError:
                    fe = FIError.Exception(1696595965u);
                    break;
                case M_FRPTComputerValueError:
                    fe = FIError.Exception(1696595966u);
                    break;
                case M_FRPTGetDataError:
                    fe = FIError.Exception(1696595967u);
                    break;
                case M_UserNotRight:
                    fe = FIError.Exception(1696595968u);
                    break;
                case M_NotSupportMutilDept:
                    fe = FIError.Exception(1696595969u);
                    break;
                case M_NotSupportMutilLoca:
                    fe = FIError.Exception(1696595970u);
                    break;
                case M_ReportNotExists:
                    fe = FIError.Exception(1696595971u);
                    break;
                case M_ComputerError:
                    fe = FIError.Exception(1696595972u);
                    break;
                case M_ParamsError:
                    fe = FIError.Exception(1696595973u);
                    break;
                default:
                    break;
            }

            return fe;
        }
    }

    public class FIFRSDataTableProvider : ExtendedDataTableProvider
    {
        protected internal FIFRSDataTableProvider(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dt, Guid userid)
            : base(dt, userid)
        {
            // OtherArgs is cleared so that LoadDataTable creates fresh defaults.
            OtherArgs = null;
            try
            {
                // Both decrypt calls sit inside empty catches, so a failure in either is ignored
                // and construction goes on.
                FI.FIC.Models.DataTableSecurity.DecryptDataConnection(dt.DataConnection);
            }
            catch { }
            try
            {
                FI.FIC.Models.DataTableSecurity.DecryptDataTable(this.DTStructure);
            }
            catch { }

        }

        public override List<FICDataColumn> GetSchemaTable()
        {
            FI.FIC.Contracts.DataObjects.BaseObject.FDataConnection dataConn = this.DTStructure.DataConnection;
            FI.FIC.DataProviders.DataTableProvider.Extended.RelationParameters rp = new Extended.RelationParameters();
            rp.DCParameters = dataConn.ConnectionString;
            rp.DTParameters = this.DTStructure.DataTableSQL;
            // The external call receives the connection string, the table's SQL text and the
            // customer ID from the license.
            rp.LicenseID = StringProcessor.GetCustomerIDInLicense();

            var dt = new FIRSData().GetExternalDataTableSchema(rp);
            // Turns the returned table's columns into FICDataColumn entries.
            return FICUtility.ColumnsConvertToFICDataColumns(dt);
        }

        public DataTable GetDataTable()
        {
            FI.FIC.Contracts.DataObjects.BaseObject.FDataConnection dataConn = this.DTStructure.DataConnection;
            FI.FIC.DataProviders.DataTableProvider.Extended.RelationParameters rp = new Extended.RelationParameters();
            rp.DCParameters = dataConn.ConnectionString;
            rp.DTParameters = this.DTStructure.DataTableSQL;
            rp.LicenseID = StringProcessor.GetCustomerIDInLicense();

            // Sends the same parameters as GetSchemaTable but returns FIRSData's schema table
            // unconverted. LoadDataTable falls back to this when the data call returns null.
            return new FIRSData().GetExternalDataTableSchema(rp);
        }

        protected override System.Data.DataTable LoadDataTable(bool forceRefresh, bool preview)
        {
            // Creates default arguments when none were set.
            OtherArgs = OtherArgs ?? new LoadDataOtherArgs();
            // Outside preview, the user's table and global filters from FiltersHelper replace
            // DTFilter, but only when AnalyzeDTAndGlobalFilter returns non-null.
            if (!OtherArgs.IsPreviewDT)
            {
                FiltersHelper filterHelper = new FiltersHelper(this.UserID, this.DTStructure);
                if (filterHelper.AnalyzeDTAndGlobalFilter() != null)
            {
                OtherArgs.DTFilter = filterHelper.UserDTAndGlobalFilter;
            }

            }
            //把数据表结构的筛选条件转化成扩展数据表需要的条件格式,并且是计算最后使用的内容
            FI.FIC.DataProviders.DataTableProvider.Extended.ChartFilterConvertor cfc = new Extended.ChartFilterConvertor(DTStructure.IID.ToString());
            FI.FIC.DataProviders.DataTableProvider.Extended.EmbedExtendParamter eep = new Extended.EmbedExtendParamter();
            try
            {
                // Absent filter lists are passed as null; any conversion failure is wrapped as a
                // table filter error.
                eep.Filters = cfc.ConvertArry(OtherArgs.FixedFilter == null ? null : OtherArgs.FixedFilter.ToArray(),
                    true);
                eep.TableFilter = cfc.ConvertArry(OtherArgs.DTFilter == null ? null : OtherArgs.DTFilter.ToArray(),
                    true);
            }
            catch (Exception ex1)
            {
                throw FIError.Exception(1694646293u, "Table filter is error.", ex1);
            }
            if (OtherArgs.Pivots != null)
            {
                eep.Pivots =  new List<Extended.ExtentPiovt>();
                foreach (var item in OtherArgs.Pivots)
                {
                    // Pivots whose custom values contain "@first" or "@last", in any case, are
                    // left out of the request entirely.
                    bool isDyamicCustomData = false;
                    foreach (var customData in item.PivotCustomDatas)
                    {
                        if (customData.ToLower().Contains("@first") || customData.ToLower().Contains("@last"))
                        {
                            isDyamicCustomData = true;
                            break;
                        }
                    }
                    if (isDyamicCustomData)
                    {
                        continue;
                    }
                    Extended.ExtentPiovt ep = new Extended.ExtentPiovt()
                    {
                        PivotName = item.FieldName,
                        PivotValue = item.PivotCustomDatas
                    };
                    // Member-mode pivots carry the plugin id of the matching data source field.
                    if(item.OptionMode == FI.FIC.Contracts.DataObjects.BaseObject.EOptionMode.Member)
                    {
                        ep.DataSourceIID = GetDataSourceIID(ep.PivotName);
                    }
                    eep.Pivots.Add(ep);
                }
            }
            eep.UsingFields = OtherArgs.UsedFields;
            eep.DataSourceFilters = OtherArgs.DataSourceFilters;
            var dataConn = this.DTStructure.DataConnection;
            var rp = new Extended.RelationParameters();

            // Without a data connection, only the table name is sent.
            if (dataConn != null)
            {
                rp.DCParameters = dataConn.ConnectionString;
                rp.DTParameters = this.DTStructure.DataTableSQL;
                rp.LicenseID = StringProcessor.GetCustomerIDInLicense();
                rp.LoginUserID = OtherArgs.LoginUserID;
                rp.DCName = dataConn.ConnectionName;
            }
            rp.DTName = this.DTStructure.DataTableName;
            DataTable dt = new FIRSData().GetExternalDataTable(eep, rp);
            // A null result falls back to the schema table, and an empty result is returned as is.
            if (dt == null)
            {
                return this.GetDataTable(); 
            }
            if (dt.Rows.Count == 0)
            {
                return dt;
            }
            // A MaxRecordsToLoad of zero or less means no limit. For example, a limit of 100 on
            // 250 rows copies the first 100.
            int maxCount = this.MaxRecordsToLoad <= 0 ? int.MaxValue : this.MaxRecordsToLoad;

            int count = 0;
            // Clone copies the columns only; BeginLoadData suspends notifications, index upkeep
            // and constraint checks while rows are added.
            DataTable rdt = dt.Clone();
            rdt.BeginLoadData();
            foreach (DataRow dr in dt.Rows)
            {
              
                rdt.Rows.Add(dr.ItemArray);
                if ((++count) >= maxCount) break;
                
            }
            rdt.EndLoadData();
            return rdt;
        }

        private Guid GetDataSourceIID(string fieldName)
        {
            Guid result = Guid.Empty;
            string dataSourceFieldName = fieldName;
            // Department name, type, type id and type name fields all resolve through the
            // Department field, and LocationName resolves through Location. All comparisons ignore
            // case.
            if(string.Equals(fieldName, "DepartmentName", StringComparison.OrdinalIgnoreCase))
            {
                dataSourceFieldName = "Department";
            }
            if (string.Equals(fieldName, "DepartmentType", StringComparison.OrdinalIgnoreCase))
            {
                dataSourceFieldName = "Department";
            }
            if (string.Equals(fieldName, "DepartmentTypeId", StringComparison.OrdinalIgnoreCase))
            {
                dataSourceFieldName = "Department";
            }
            if (string.Equals(fieldName, "DepartmentTypeName", StringComparison.OrdinalIgnoreCase))
            {
                dataSourceFieldName = "Department";
            }
            if (string.Equals(fieldName, "LocationName", StringComparison.OrdinalIgnoreCase))
            {
                dataSourceFieldName = "Location";
            }
            // The first field with that name supplies its PluginIID parsed as a Guid. A null
            // PluginIID, or no matching field, gives Guid.Empty.
            foreach(var field in this.DTStructure.Fields)
            {
                if (string.Equals(field.FieldName, dataSourceFieldName, StringComparison.OrdinalIgnoreCase))
                {
                    result = field.PluginIID == null ? Guid.Empty : new Guid(field.PluginIID);
                    break;
                }
            }
            return result;
        }
    }
}
