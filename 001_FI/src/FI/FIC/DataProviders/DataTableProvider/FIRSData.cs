/*
 * Builds extended data tables from the values of report cells computed by a report service, and
 * provides lookups that translate and check single cells. The public entry points write the table
 * and connection names into FIError.Properties. They then pass serialized FRPTCell or FRPTColumns
 * text to private helpers that call one shared ReportService. Building data runs in stages: load
 * each referenced report's departments and locations, derive the fiscal periods, query every used
 * formula column on its own background thread, merge the per-column tables on fiscal year, month,
 * department and location, pad with every pivot combination, and filter. lockObj guards view
 * filters that the threads share, and nCount counts down running workers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Zenlanix.Data;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using System.ServiceModel;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using Zenlanix;
using System.Threading;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.FrsCalculator;


namespace FI.FIC.DataProviders.DataTableProvider
{
    public partial class FIRSData : ExtendExceptionHelper
    {

        /// <summary>
        /// Countdown of formula-column worker threads still running in GetFRPTReportData. It is set
        /// to the number of queried columns before any thread starts, and each worker decrements it
        /// with Interlocked.
        /// </summary>
        private int nCount;
        /// <summary>
        /// Created once per instance. CreateFRPTService returns this same object, so every service
        /// call made through this instance uses it.
        /// </summary>
        private readonly ReportService _ReportService = new ReportService();
        /// <summary>
        /// Guards GetDepartmentType and every step that sets DefaultView.RowFilter on department,
        /// location or year-month tables that the column worker threads read at the same time.
        /// </summary>
        private object lockObj = new object();

        /// <summary>
        /// 仅初始化一次
        /// </summary>
        private readonly bool _enableDepartmentType = FICParams.EnableDepartmentType;
        /// <summary>
        /// 获取外部数据
        /// </summary>
        public DataTable GetExternalDataTable(EmbedExtendParamter ExtendParamter, RelationParameters parameters)
        {
            DataTable dt = null;
            // A name is written only when it is non-null. A null name leaves whatever entry
            // FIError.Properties already held.
            if (parameters.DTName != null)
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            if (parameters.DCName != null)
                FIError.Properties[FICProperty.DCName] = parameters.DCName;

            // DTParameters is expected to hold the serialized FRPTColumns definition. LoginUserID
            // limits the departments and locations the service returns to those of that user.
            dt = GetFRPTReportData(ExtendParamter, parameters.DTParameters, parameters.LoginUserID);
            return dt;
        }
        /// <summary>
        /// 获取表结构
        /// </summary>
        public DataTable GetExternalDataTableSchema(RelationParameters parameters)
        {
            // Only the column layout is built here from the definition. No service call is made,
            // so this works even when the report service cannot be reached.
            DataTable dt = null;
            if (parameters.DTName != null)
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            if (parameters.DCName != null)
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            //获取schema
            dt = GetFRPTReportSchema(parameters.DTParameters);
            return dt;
        }
        /// <summary>
        /// 获取列值
        /// </summary>
        public string GetExpectResult(RelationParameters parameters, string cmdType)
        {
            if (parameters.DTName != null)
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            if (parameters.DCName != null)
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            // Starts empty, so an unrecognised cmdType returns "" rather than null.
            string result = "";
            // Matching is case-insensitive. A null cmdType throws NullReferenceException before
            // any branch runs.
            switch (cmdType.ToLower())
            {
                // Returns a serialized ReportList. Each report's InnerID becomes the IID and its
                // name becomes ReportName.
                case "report": result = GetFRPTReportList(parameters.LanguageCode); break;
                // Each cell command reads CmdParameters as serialized text. "celliid" and "cellno"
                // use it as one FRPTCell, and "allcellno" uses it as an FRPTColumns list.
                case "celliid": result = GetFRPTCellIID(parameters.CmdParameters, parameters.LanguageCode); break;
                case "cellno": result = GetFRPTCellNumber(parameters.CmdParameters, parameters.LanguageCode); break;
                case "allcellno": result = GetFRPTAllCellNumber(parameters.CmdParameters); break;
                // Both check commands answer with the text "1" for a numeric value cell and "0"
                // otherwise. "checkiid" looks the cell up by its inner GUIDs, and "checkno" by
                // visible row and column.
                case "checkiid": result = CheckFRPTCellIID(parameters.CmdParameters); break;
                case "checkno": result = CheckFRPTCellNumber(parameters.CmdParameters); break;
                case "getdcinfo":
                    // The connection parameters are echoed back unchanged, with "" in place of
                    // null.
                    if (parameters.DCParameters != null)
                        return parameters.DCParameters;
                    else
                        return "";
                // Callers get the text "True" here.
                case "disablecomposition":
                    return true.ToString();
                default:
                    break;

            }
            return result;
        }

        /// <summary>
        /// 用保存数据来更新引用单元格
        /// </summary>
        public void SetValue(RelationParameters parameters, EMSetValue type)
        {
            // Maps a save event to cell reference maintenance in the service. Add registers the
            // new definition's cells, Modify replaces the old references with the new ones, and
            // Delete removes each cell reference by CellIID. Any other value does nothing.
            switch (type)
            {
                case EMSetValue.Add:
                    // A null old definition means only the new references are sent, with an empty
                    // old list.
                    this.SetFRPTUseredIID(null, parameters.DTParameters);
                    break;
                case EMSetValue.Delete:
                    // Delete receives only the saved column definition, which is wrapped as a
                    // single-item list.
                    List<string> lst = new List<string>() { parameters.DTParameters };
                    this.DeleteFRTPUseredIID(lst);
                    break;
                case EMSetValue.Modify:
                    // For Modify, CmdParameters carries the previously saved definition and
                    // DTParameters the new one.
                    this.SetFRPTUseredIID(parameters.CmdParameters, parameters.DTParameters);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 根据本地化信息，返回相应的错误信息
        /// </summary>
        /// <param name="rType">区域信息</param>
        /// <param name="code">错误消息KEY值</param>
        /// <returns>对应的错误消息</returns>
        private static string GetMessage(EMResouceType rType, string code)
        {
            // Looks up a user message by locale and key. Only the English and Chinese locales are
            // handled. An unknown locale, or a key missing from that locale's list, falls through
            // to the final return null.
            switch (rType)
            {
                case EMResouceType.En_us:
                    switch (code)
                    {
                        case M_FRPTServerError: return "Unable to connect to the FIFRS service.";
                        case M_DTObjectError: return "Unable to retrieve extended data table structure.";
                        case M_FRPTCellValueError: return "The source cell on the report can not be used by the extended table.";
                        case M_FRPTGetDeptLocaError: return "Unable to retrieve department or location structure.";
                        case M_FRPTGetYearsError: return "Unable to retrieve the number of years to display in FIFRS.";
                        case M_FRPTComputerValueError: return "The FIFRS service encountered an error in calculation.";
                        case M_FRPTGetDataError: return "Unable to retrieve results from FIFRS.";
                        case M_UserNotRight: return "The logged in user does not have access rights to the report(s) in FIFRS.";
                        case M_NotSupportMutilDept: return "The report in FIFRS does not support multi-department selection.";
                        case M_NotSupportMutilLoca: return "The report in FIFRS does not support multi-location selection.";
                        case M_ReportNotExists: return "The source report does not exist in FIFRS.";
                        case M_ComputerError: return "Calculation error in the extended table.";
                        case M_ParamsError: return "At least one parameter passed to FIFRS is incorrect.";
                    }
                    break;
                case EMResouceType.Zh_cn:
                    switch (code)
                    {
                        case M_FRPTServerError: return "连接FIFRS服务失败.";
                        case M_DTObjectError: return "扩展数据集对象错误.";
                        case M_FRPTCellValueError: return "报表中的单元格不适用于该扩展.";
                        case M_FRPTGetDeptLocaError: return "获取部门和分支的结构失败.";
                        case M_FRPTGetYearsError: return "获取FIFRS有效年份值失败.";
                        case M_FRPTComputerValueError: return "FIFRS服务数据计算错误.";
                        case M_FRPTGetDataError: return "获取FIFRS服务数据错误.";
                        case M_UserNotRight: return "该用户没有访问FIFRS报表的权限.";
                        case M_NotSupportMutilDept: return "该FIFRS报表不支持多个部门值.";
                        case M_NotSupportMutilLoca: return "该FIFRS报表不支持多个分支值.";
                        case M_ReportNotExists: return "该报表在FIFRS服务不存在.";
                        case M_ComputerError: return "扩展计算数据错误.";
                        case M_ParamsError: return "获取FIFRS报表数据时，至少有一个参数不合法.";
                    }
                    break;
                default:
                    break;
            }
            return null;
        }

        #region "外部数据获取表服务"
        /// <summary>
        /// 创建FRPT服务
        /// </summary>
        private FrsCalculator.ReportService CreateFRPTService()
        {
            // The same field instance is handed out on every call. No new ReportService is built
            // per request.
            return _ReportService;

        }
        /// <summary>
        /// 获取报表列表XML
        /// </summary>
        private string GetFRPTReportList(string languageCode)
        {
            var server = this.CreateFRPTService();

            ReportList lst = new ReportList();
            // A null array from the service is treated like an empty one.
            EReportData[] reports = server.GetFRPTReportList(languageCode);
            if (reports != null)
            {
                foreach (EReportData obj in reports)
                {
                    ReportInfo rp = new ReportInfo() { IID = obj.InnerID.ToString(), ReportName = obj.ReportName };
                    lst.Reports.Add(rp);
                }
            }
            // Even with no reports, an empty ReportList is serialized, so callers never receive
            // null from this path.
            string result = SerializerHelper.Serialize<ReportList>(lst);

            return result;

        }
        /// <summary>
        /// 获取Cell的InnerId
        /// </summary>
        /// <param name="languageCode">当前语言</param>
        private string GetFRPTCellIID(string strFRPTCell, string languageCode)
        {
            // Forward lookup from visible row number and column letter or number to inner GUIDs.
            // The cell must be a numeric value cell. The column and row inner IDs are then
            // fetched, and the description is read with those IDs.
            var server = this.CreateFRPTService();
            FRPTCell cell = null;
            if (string.IsNullOrEmpty(strFRPTCell))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            // ReportNO must parse as a GUID and Row as an int. Otherwise FormatException
            // propagates as it is, not as one of the mapped messages.
            if (!server.IsNumericValueCell(new Guid(cell.ReportNO), int.Parse(cell.Row), GetLetterIndex(cell.Column)))
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError, null);

            // GetLetterIndex accepts both forms, so Column "C" and Column "3" both give index 3.
            cell.ColumnNO = server.GetReportColInnerID(new Guid(cell.ReportNO), GetLetterIndex(cell.Column)).ToString();
            cell.RowNO = server.GetReportRowInnerID(new Guid(cell.ReportNO), int.Parse(cell.Row)).ToString();
            // Uses the RowNO and ColumnNO written just above, so those two assignments must run
            // first.
            cell.Description = server.GetCellContent(new Guid(cell.ReportNO), new Guid(cell.RowNO), new Guid(cell.ColumnNO), languageCode);
            // The same deserialized object is returned with Row and Column unchanged and ColumnNO,
            // RowNO and Description filled in.
            string result = SerializerHelper.Serialize<FRPTCell>(cell);

            return result;
        }
        /// <summary>
        /// 获取单行Cell排序号
        /// </summary>
        private string GetFRPTCellNumber(string strFRPTCell,string 	laguageCode)
        {
            // Reverse of GetFRPTCellIID: it starts from inner GUIDs and fills in the visible
            // Column letter, Row number and Description.
            FRPTCell cell = null;
            if (string.IsNullOrEmpty(strFRPTCell))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            var server = CreateFRPTService();
            // This is the reverse lookup: inner IDs to the visible row number and column letter.
            if (!server.IsNumericValueCell(new Guid(cell.ReportNO), new Guid(cell.RowNO), new Guid(cell.ColumnNO)))
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError, null);
            // The service's column order index becomes a letter run. For example, 3 gives "C" and
            // 28 gives "BB".
            cell.Column = IndexToLetter(server.GetReportColID(new Guid(cell.ReportNO), new Guid(cell.ColumnNO)));
            cell.Row = server.GetReportRowID(new Guid(cell.ReportNO), new Guid(cell.RowNO)).ToString();

            cell.Description = server.GetCellContent(new Guid(cell.ReportNO), new Guid(cell.RowNO), new Guid(cell.ColumnNO), laguageCode);

            string result = SerializerHelper.Serialize<FRPTCell>(cell);

            return result;

        }
        /// <summary>
        /// 获取多个单元格的行序号、列序号（高级查询使用）
        /// </summary>
        private string GetFRPTAllCellNumber(string strFRPTColumns)
        {
            // Batch form of GetFRPTCellNumber for every cell of every column. All valid cells go
            // to the service in one GetCellData request, and the queued updates then write results
            // back into the deserialized objects.
            if (string.IsNullOrEmpty(strFRPTColumns))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            FrsCalculator.ReportService server = this.CreateFRPTService();

            // The FRPTCell objects inside cols are updated in place by the closures, and cols
            // itself is serialized at the end.
            FRPTColumns cols = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);
            List<EQueryCellParam> lstCellParam = new List<EQueryCellParam>();
            ECellData[] CellData = null;
            Action act = null;
            foreach (FRPTColumn col in cols.Columns)
            {
                foreach (FRPTCell cell in col.Cells)
                {
                    try
                    {
                        var item = new EQueryCellParam();
                        item.ReportInnerID = new Guid(cell.ReportNO);
                        item.ColInnerID = new Guid(cell.ColumnNO);
                        item.RowInnerID = new Guid(cell.RowNO);

                        // idx is taken before Add, so it equals the item's position in the request
                        // array. The closure reads CellData[idx], relying on the service returning
                        // results in request order.
                        int idx = lstCellParam.Count;
                        lstCellParam.Add(item);

                        // Each update is queued with its own index and cell so the service is
                        // called once for all cells. The closures then run after CellData has been
                        // filled.
                        act += () =>
                        {
                            // Cells whose data is missing or not numeric keep their previous
                            // fields. Cells with bad GUIDs were skipped when building the list.
                            if (CellData != null && CellData[idx] != null)
                            {
                                if (CellData[idx].IsNumericValueCell)
                                {
                                    cell.Column = IndexToLetter(CellData[idx].ColOrderID);
                                    cell.Row = CellData[idx].RowOrderID.ToString();
                                    cell.Description = CellData[idx].Description;
                                    if (string.IsNullOrEmpty(cell.PeriodFrom))
                                    {
                                        cell.PeriodFrom = "0";
                                    }
                                    if (string.IsNullOrEmpty(cell.PeriodTo))
                                    {
                                        cell.PeriodTo = "0";
                                    }
                                }
                            }
                        };

                    }
                    catch
                    {
                    }
                }
            }
            // act is null only when no cell produced a valid request. In that case the service is
            // not called and cols is serialized unchanged.
            if (act != null)
            {
                // CellData is assigned before act runs. The closures captured the variable itself,
                // so they see the returned array.
                CellData = server.GetCellData(lstCellParam.ToArray());
                act();
            }
            string result = SerializerHelper.Serialize<FRPTColumns>(cols);

            return result;

        }
        /// <summary>
        /// 判断是否为有效的Cell
        /// </summary>
        private string CheckFRPTCellNumber(string strFRPTCell)
        {
            if (string.IsNullOrEmpty(strFRPTCell))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            var server = this.CreateFRPTService();

            FRPTCell cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            // Same test as the cell IID lookup, but without writing anything back. Only "1" or "0"
            // is returned.
            if (server.IsNumericValueCell(new Guid(cell.ReportNO), int.Parse(cell.Row), GetLetterIndex(cell.Column)))
                return "1";
            else
                return "0";


        }
        /// <summary>
        /// 判断是否为有效的Cell
        /// </summary>
        private string CheckFRPTCellIID(string strFRPTCell)
        {
            if (string.IsNullOrEmpty(strFRPTCell))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            var server = this.CreateFRPTService();

            // This check is never reached; an empty string already threw above.
            if (strFRPTCell == "")
                return "0";

            FRPTCell cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            // Same check by inner GUIDs. Malformed GUID text throws FormatException to the caller.
            if (server.IsNumericValueCell(new Guid(cell.ReportNO), new Guid(cell.RowNO), new Guid(cell.ColumnNO)))
                return "1";
            else
                return "0";


        }
        /// <summary>
        /// 获取Schema
        /// </summary>
        private DataTable GetFRPTReportSchema(string strFRPTColumns)
        {
            // Builds the same column layout as GetFRPTReportData but without rows or a primary
            // key, so the two must be changed together to keep schema and data in step.
            if (string.IsNullOrEmpty(strFRPTColumns))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            FRPTColumns cols = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);

            DataTable dt = new DataTable();
            dt.Columns.Add("FiscalYear", typeof(int));
            dt.Columns.Add("FiscalMonth", typeof(int));
            dt.Columns.Add("Department", typeof(string));
            dt.Columns.Add("Location", typeof(string));
            dt.Columns.Add("Year", typeof(int));
            dt.Columns.Add("Month", typeof(int));
            dt.Columns.Add("Period", typeof(string));
            dt.Columns.Add("FiscalPeriod", typeof(string));
            dt.Columns.Add("DepartmentName", typeof(string));
            dt.Columns.Add("LocationName", typeof(string));
            // The three department type columns appear only when the flag read at construction is
            // on. The data path tests the same field.
            if (_enableDepartmentType)
            {
                dt.Columns.Add("DepartmentTypeID", typeof(string));
                dt.Columns.Add("DepartmentTypeName", typeof(string));
                dt.Columns.Add("DeptTypeOrder", typeof(int));
            }
            // Marker column whose default is 0. The data path never sets any other value, so every
            // row carries 0.
            dt.Columns.Add(new DataColumn("Is_FIRSData_Identify", typeof(int))
            {
                DefaultValue = 0
            });

            foreach (var col in cols.Columns)
            {
                // The table columns follow FRPTColumns order: constant columns are strings,
                // computed columns are decimals.
                dt.Columns.Add(col.ColumnName, col.IsConst ? typeof(string) : typeof(decimal));
            }
            return dt;
        }
        /// <summary>
        /// 根据数据源过滤器获取参数值
        /// </summary>
        private string GetDataSourceFilter(Dictionary<string, string> sourcefilters, string field)
        {
            // Finds the first source filter whose key contains the field name and rewrites it for
            // the ID column. For example, value "Department = 'D1'" with field "department"
            // becomes "ID = 'd1'", because the whole value, literals included, is lowercased
            // first. It returns "" when there are no filters or no key matches.
            string sourceFilter = "";
            if (sourcefilters != null)
            {
                foreach (var source in sourcefilters)
                {
                    // Key and field are both lowercased, and Contains is used, so any key holding
                    // the word matches, not only an exact name.
                    if (source.Key.ToLower().Contains(field.ToLower()))
                    {
                        // Only the first source filter whose key contains the field name is used.
                        // Its value is lowercased before the exact-case Replace, so a mixed-case
                        // field name in the value would not be replaced.
                        sourceFilter = source.Value.ToLower().Replace(field, "ID");
                        break;
                    }
                }
            }
            return sourceFilter;
        }
        /// <summary>
        ///  获取项目下所有使用report的列表
        /// </summary>
        private List<Guid> GetAllUseReportList(FRPTColumns cols)
        {
            // Collects distinct report GUIDs in first-seen order across all cells. A ReportNO that
            // is not a GUID throws FormatException.
            List<Guid> lst = new List<Guid>();
            foreach (var col in cols.Columns)
            {
                foreach (var cell in col.Cells)
                {
                    Guid id = new Guid(cell.ReportNO);
                    if (!lst.Contains(id))
                        lst.Add(id);
                }
            }
            return lst;
        }

        /// <summary>
        /// Builds the finished table in stages. Each stage wraps its failures in its own message:
        /// service connection, department and location loading, year range, per-column query, and
        /// merge calculation. Formula columns are queried in parallel. Constant columns are added
        /// with defaults and recomputed afterwards only when they have conditions.
        /// </summary>
        private DataTable GetFRPTReportData(EmbedExtendParamter ExtendParamter, string strFRPTColumns, string UserID)
        {
            FRPTColumns cols = null;

            // The service object is only obtained here. No call is made until the department loop,
            // so the empty-input check below still throws first.
            FrsCalculator.ReportService server = this.CreateFRPTService();
            if (string.IsNullOrEmpty(strFRPTColumns))
                throw ExtendExceptionHelper.CreateException(M_DTObjectError, null);

            cols = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);

            DataTable dt = new DataTable();
            // The first four columns must stay FiscalYear, FiscalMonth, Department and Location in
            // this order. The primary key is built from Columns[0] to Columns[3] by position.
            dt.Columns.Add("FiscalYear", typeof(int));
            dt.Columns.Add("FiscalMonth", typeof(int));
            dt.Columns.Add("Department", typeof(string));
            dt.Columns.Add("Location", typeof(string));
            dt.Columns.Add("Year", typeof(int));
            dt.Columns.Add("Month", typeof(int));
            dt.Columns.Add("Period", typeof(string));
            dt.Columns.Add("FiscalPeriod", typeof(string));
            dt.Columns.Add("DepartmentName", typeof(string));
            dt.Columns.Add("LocationName", typeof(string));
            // Copied into a local once and read by the merge and by the final row removal.
            var enableDepartmentType = _enableDepartmentType;
            if (enableDepartmentType)
            {
                dt.Columns.Add("DepartmentTypeID", typeof(string));
                dt.Columns.Add("DepartmentTypeName", typeof(string));
                dt.Columns.Add("DeptTypeOrder", typeof(int));
            }
            dt.Columns.Add(new DataColumn("Is_FIRSData_Identify", typeof(int))
            {
                DefaultValue = 0
            });
            // The key is FiscalYear, FiscalMonth, Department, Location, so Rows.Find uses the
            // fiscal period and not the shifted calendar one.
            dt.PrimaryKey = new DataColumn[4] { dt.Columns[0], dt.Columns[1], dt.Columns[2], dt.Columns[3] };

            // Holds each queried formula column's result table by column name. Worker threads add
            // to it under a lock, and the merge reads it after all of them signal.
            Dictionary<string, DataTable> ListDT = new Dictionary<string, DataTable>();
            // Per-report department and location tables, keyed by report GUID. GetFRPTColumnData
            // picks the table for each cell's own report from these.
            Dictionary<Guid, DataTable> DepartDTs = new Dictionary<Guid, DataTable>();
            Dictionary<Guid, DataTable> LocationDTs = new Dictionary<Guid, DataTable>();

            // The union tables start column-less. If no report is referenced they stay empty, and
            // the later steps run over no rows.
            DataTable combineDepartDT = new DataTable();
            DataTable combineLocationDT = new DataTable();
            var GuidLst = GetAllUseReportList(cols);

            // i and j only record whether the department or location union has had its schema
            // cloned yet.
            int i = 0, j = 0;
            try
            {
                string sourceFilter = "";
                foreach (var guid in GuidLst)
                {
                    // Department and location lists are fetched per report with that report's
                    // hidden flag. Each report's own lists are kept for its column queries, while
                    // the union across reports drives the pivot and the display names.
                    var hiddenFlag = server.IsHiddenReport(new List<Guid> { guid }, "en-us");

                    // The user ID and the report's hidden flag both limit which departments the
                    // service returns for this report.
                    DataTable dep = server.GetUserDepartments(UserID, hiddenFlag, guid.ToString());

                    // The source filter does not depend on the report, so every report gets the
                    // same department restriction.
                    sourceFilter = GetDataSourceFilter(ExtendParamter.DataSourceFilters, "department");
                    if (!string.IsNullOrEmpty(sourceFilter))
                    {
                        dep.DefaultView.RowFilter = sourceFilter;
                        // The filtered copy replaces dep, so both the per-report dictionary and
                        // the union hold only the filtered rows.
                        dep = dep.DefaultView.ToTable();
                    }
                    // GuidLst holds distinct GUIDs, so each report is added exactly once.
                    if (!DepartDTs.ContainsKey(guid))
                    {
                        DepartDTs.Add(guid, dep);
                        if (i == 0)
                        {
                            // The schema of the union is cloned from the first report's table, and
                            // later reports are assumed to share its column layout.
                            combineDepartDT = dep.Clone();
                            i++;
                        }
                        foreach (DataRow dr in dep.Rows)
                        {
                            try
                            {
                                // Rows that fail to add to the union (for example, a type
                                // mismatch) are dropped without error.
                                combineDepartDT.Rows.Add(dr.ItemArray);
                            }
                            catch { }
                        }
                    }

                    // Locations follow the same steps as departments: per-report fetch, source
                    // filter, store, and union.
                    DataTable loc = server.GetUserLocations(UserID, hiddenFlag, guid.ToString());

                    sourceFilter = GetDataSourceFilter(ExtendParamter.DataSourceFilters, "location");
                    if (!string.IsNullOrEmpty(sourceFilter))
                    {
                        loc.DefaultView.RowFilter = sourceFilter;
                        loc = loc.DefaultView.ToTable();
                    }

                    if (!LocationDTs.ContainsKey(guid))
                    {
                        LocationDTs.Add(guid, loc);
                        if (j == 0)
                        {
                            combineLocationDT = loc.Clone();
                            j++;
                        }
                        foreach (DataRow dr in loc.Rows)
                        {
                            try
                            {
                                combineLocationDT.Rows.Add(dr.ItemArray);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (EndpointNotFoundException e)
            {
                // Endpoint-not-found and server-too-busy both become the connection message. Any
                // other failure in this stage is reported as a department or location loading
                // error.
                throw ExtendExceptionHelper.CreateException(M_FRPTServerError, e);
            }
            catch (ServerTooBusyException err)
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTServerError, err);
            }
            catch (Exception e)
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTGetDeptLocaError, e);
            }


            int offset = 0;
            string yearstr = "";
            try
            {
                // yearstr is passed as it is to GetALLYearMonthData, which builds the period rows
                // from it.
                yearstr = server.GetMinAndMaxYear();
                // The offset shifts the first displayed value, so fiscal periods are later
                // converted to calendar Year/Month with GetYearMonth.
                offset = server.GetFiscalPeriodOffset();     //员工要求，第一个显示的值应该考虑Offtset的影响
            }
            catch (Exception e)
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTGetYearsError, e);
            }
            // Order of the formula columns that will be queried. Index 0 is the seed column in the
            // merge, and the rest are matched against it.
            List<string> ltsCols = new List<string>();

            // DicColFilters holds constant columns that have conditions. DicColDatas holds formula
            // columns to query, keyed by column name.
            Dictionary<string, FRPTColumn> DicColFilters = new Dictionary<string, FRPTColumn>();
            Dictionary<string, FRPTColumn> DicColDatas = new Dictionary<string, FRPTColumn>();

            foreach (var frptCol in cols.Columns)
            {
                if (frptCol.IsConst)
                {

                    // Constant columns get their plain value as DefaultValue. Only those with
                    // conditions are recomputed per row further down.
                    dt.Columns.Add(new DataColumn(frptCol.ColumnName, typeof(string))
                    {
                        DefaultValue = frptCol.Const
                    });
                    // A constant column without conditions is never touched again and keeps its
                    // DefaultValue in every row.
                    if (frptCol.ConstFilters != null && frptCol.ConstFilters.Count > 0)
                        DicColFilters.Add(frptCol.ColumnName, frptCol);
                    continue;
                }
                else
                {
                    // Every formula column gets a decimal slot in dt, even when it is not queried.
                    // An unqueried column keeps DBNull, except in rows created by the merge, which
                    // write 0 only into queried columns.
                    dt.Columns.Add(frptCol.ColumnName, typeof(decimal));
                    bool isCanAdd = true;
                    if (ExtendParamter.UsingFields != null && ExtendParamter.UsingFields.Count > 0)
                    {
                        // When the caller lists the fields it uses, only those formula columns are
                        // queried. The others stay in the schema but are filled with nothing.
                        var findCol = (from s in ExtendParamter.UsingFields
                                       where s.Trim().ToLower() == frptCol.ColumnName.ToLower().Trim()
                                       select s).Where(s => s != null);
                        if (!findCol.Any())
                        {
                            isCanAdd = false;
                        }
                    }
                    if (isCanAdd)
                    {
                        // A repeated column name fails earlier at dt.Columns.Add with
                        // DuplicateNameException, so the Add here cannot hit a duplicate key.
                        DicColDatas.Add(frptCol.ColumnName, frptCol);
                        ltsCols.Add(frptCol.ColumnName);
                    }
                }
            }

            // nCount is an instance field used as the thread countdown. Two concurrent calls on
            // the same instance would share it.
            this.nCount = DicColDatas.Count;

            #region"""并行处理"""
            var commontable = new FRPTExtendedCommon();
            // The union tables are passed to the helper before GetFilterSQL, which receives the
            // same tables.
            commontable.GetDepartMentDT(combineDepartDT);
            commontable.GetLocationDT(combineLocationDT);
            // Returns filter text by key. "Filter" is for the finished table, and "year", "dept"
            // and "loca" are for the period and pivot views. Pivots are passed as null here but
            // are given in the per-column query path.
            Dictionary<string, string> lstStrings = commontable.GetFilterSQL(ExtendParamter.Filters, ExtendParamter.TableFilter, null, combineDepartDT, combineLocationDT);

            string allReportFilter = lstStrings["Filter"];

            // The year-month table carries FiscalYear, FiscalMonth, Year, Month and FiscalPeriod,
            // which the pivot and query builders read by name.
            DataTable YearMonthDT = commontable.GetALLYearMonthData(yearstr, offset);
            // The pivot list is built before any worker starts. It sets view filters on the union
            // tables, which the worker threads do not use.
            List<ReportQueryParam> lstQueryPareams = GetPivotAllData(combineDepartDT, combineLocationDT, YearMonthDT, lstStrings);

            // With no formula column to query, no thread starts and ListDT stays empty.
            if (this.nCount > 0)
            {
                Exception Error = null;
                // Starts unset. It is set either by the first failing worker or by the last worker
                // to finish.
                ManualResetEvent eve = new ManualResetEvent(false);

                foreach (KeyValuePair<string, FRPTColumn> FRPTColKey in DicColDatas)
                {
                    FRPTColumn FRPTCol = FRPTColKey.Value;
                    // FRPTCol is declared inside the loop body, so each thread captures its own
                    // column.
                    Thread ImportThread = new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            string strTime;
                            // A null service is passed. GetFRPTColumnData fetches values through
                            // FifrsDTHelper instead.
                            DataTable dt1 = this.GetFRPTColumnData(null, ExtendParamter, FRPTCol, UserID, out strTime, DepartDTs, LocationDTs, YearMonthDT);
                            // ListDT is a plain Dictionary shared by the worker threads, so adds
                            // must be locked. Column names are unique keys here because
                            // DicColDatas was keyed by them.
                            lock (ListDT)
                            {
                                ListDT.Add(FRPTCol.ColumnName, dt1);
                            }
                        }
                        catch (Exception err1)
                        {
                            FICHostEnvironment.WriteLog("Debug", "Debug", "Here", err1.Message, err1.ToString());
                            // Only the first failure is kept, and it signals at once, so the
                            // caller stops waiting without joining the other threads. Those
                            // threads are background threads and may still be running and adding
                            // to ListDT.
                            if (Interlocked.CompareExchange<Exception>(ref Error, err1, null) == null)
                                eve.Set();
                        }

                        finally
                        {
                            // Every worker thread decrements the count in finally, so the last one
                            // to finish always wakes the waiting thread even after an error.
                            if (Interlocked.Decrement(ref this.nCount) == 0)
                                eve.Set();

                        }
                    }));
                    // Background threads do not keep the process alive if the caller has already
                    // returned.
                    ImportThread.IsBackground = true;
                    ImportThread.Start();
                }
                // Waits with no timeout. The count of workers plus the finally block ensures a
                // signal as long as every thread starts.
                eve.WaitOne();
                if (Error != null)
                {
                    // An FIException is rethrown as it is, so its mapped message reaches the
                    // caller. Other errors are wrapped as a data retrieval failure.
                    if (Error is FIException)
                        throw Error;
                    else
                        throw ExtendExceptionHelper.CreateException(M_FRPTGetDataError, Error);
                }
            }
            #endregion

            try
            {
                // ToDictionary throws on duplicate IDs after trim and lowercasing. Such an error
                // surfaces as a calculation error through the catch below.
                var depDict = combineDepartDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString().Trim().ToLower());
                var locDict = combineLocationDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString().Trim().ToLower());
                // Computed once from the department union and used for every row's department type
                // test.
                var deptTypeIDLst = GetDepartmentType(combineDepartDT);

                // With no queried columns, both merge passes do nothing, and dt gets only pivot
                // rows.
                if (ltsCols.Count > 0)
                {
                    // The first column's rows seed the result. Matching rows of the other columns
                    // are deleted once merged, so the loop below only sees keys missing from the
                    // first column.
                    foreach (DataRow dr1 in ListDT[ltsCols[0]].Rows)
                    {
                        DataRow dr2 = dt.NewRow();
                        // The column tables carry fiscal values in their Year and Month columns.
                        // These go to FiscalYear and FiscalMonth, and Year and Month are shifted
                        // to calendar values below.
                        dr2["FiscalYear"] = dr1["Year"];
                        dr2["FiscalMonth"] = dr1["Month"];
                        // The month is zero-padded to two digits: year 2021, month 3 gives
                        // "202103".
                        dr2["FiscalPeriod"] = dr1["Year"] + ("00".Substring(dr1["Month"].ToString().Length)) + dr1["Month"];
                        dr2["Department"] = dr1["Department"];
                        dr2["Location"] = dr1["Location"];
                        DataRow tmpDepart;
                        if (depDict.TryGetValue(dr1["Department"].ToString().Trim().ToLower(), out tmpDepart))
                        {
                            dr2["DepartmentName"] = tmpDepart[1];   //第二列（新加列：全名）
                            if (enableDepartmentType)
                            {
                                dr2["DepartmentTypeID"] = "";
                                dr2["DepartmentTypeName"] = "";
                                DataRow departmentRow;
                                // The department type is the parent department, and only when that
                                // parent is in deptTypeIDLst. Otherwise the type fields stay
                                // empty, and such rows are removed at the end.
                                if ((tmpDepart["PID"] != null) && (tmpDepart["PID"].ToString() != "") &&
                                    (depDict.TryGetValue(tmpDepart["PID"].ToString().Trim().ToLower(), out departmentRow)) &&
                                    deptTypeIDLst.Contains(departmentRow["ID"].ToString().ToLower()))
                                {
                                    dr2["DepartmentTypeID"] = departmentRow[0];
                                    dr2["DepartmentTypeName"] = departmentRow[1];
                                    dr2["DeptTypeOrder"] = departmentRow["OrderIndex"];
                                }
                            }
                        }
                        DataRow tmpLocation;
                        if (locDict.TryGetValue(dr1["Location"].ToString().Trim().ToLower(), out tmpLocation))
                            dr2["LocationName"] = tmpLocation[1];

                        FRPTYearMonth frptYearMonth = GetYearMonth(int.Parse(dr1["Year"].ToString()), int.Parse(dr1["Month"].ToString()), offset);
                        dr2["Year"] = frptYearMonth.FromYear;
                        dr2["Month"] = frptYearMonth.FromMonth;
                        dr2["Period"] = frptYearMonth.FromYear + ("00".Substring(frptYearMonth.FromMonth.ToString().Length)) + frptYearMonth.FromMonth;
                        // DBNull from the service becomes 0 so the decimal column never holds null
                        // for merged rows.
                        dr2[ltsCols[0]] = dr1[ltsCols[0]] is DBNull ? 0 : dr1[ltsCols[0]];

                        for (int t = 1; t < ltsCols.Count; t++)
                        {
                            DataRow dr3;
                            // Key order matches the column tables' primary key: Year, Month,
                            // Department, Location.
                            object[] key3 = new object[] { dr1["Year"], dr1["Month"], dr1["Department"], dr1["Location"] };
                            dr3 = ListDT[ltsCols[t]].Rows.Find(key3);
                            if (dr3 != null)
                            {
                                dr2[ltsCols[t]] = dr3[ltsCols[t]] is DBNull ? 0 : dr3[ltsCols[t]];
                                dr3.Delete();
                            }
                            else
                            {
                                // dr2 is a fresh row here, so the test always holds and the column
                                // gets 0.
                                if (dr2[ltsCols[t]] is DBNull) dr2[ltsCols[t]] = 0;
                            }

                        }
                        dt.Rows.Add(dr2);
                    }
                    foreach (string col in ltsCols)
                    {
                        // AcceptChanges makes the deletions final, so the second pass does not see
                        // the already merged rows.
                        ListDT[col].AcceptChanges();
                    }
                }
                // Starts at index 1, since the seed column's rows were all consumed in the first
                // pass.
                for (int t = 1; t < ltsCols.Count; t++)
                {
                    string strCol = ltsCols[t];
                    foreach (DataRow dr1 in ListDT[strCol].Rows)
                    {
                        DataRow dr2;

                        object[] key2 = new object[] { dr1["Year"], dr1["Month"], dr1["Department"], dr1["Location"] };

                        // This merges columns whose key exists in dt, typically a row created from
                        // an earlier non-first column.
                        dr2 = dt.Rows.Find(key2);
                        if (dr2 != null)
                        {
                            // Updates a row that an earlier column in this pass already created,
                            // or one from the first pass whose value was missing.
                            dr2[strCol] = dr1[strCol] is DBNull ? 0 : dr1[strCol];
                        }
                        else
                        {
                            dr2 = dt.NewRow();
                            // The first column has no value here, so it is set to 0 rather than
                            // left null.
                            dr2[ltsCols[0]] = 0;
                            dr2["FiscalYear"] = dr1["Year"];
                            dr2["FiscalMonth"] = dr1["Month"];
                            dr2["FiscalPeriod"] = dr1["Year"] + ("00".Substring(dr1["Month"].ToString().Length)) + dr1["Month"];
                            dr2["Department"] = dr1["Department"];
                            dr2["Location"] = dr1["Location"];
                            DataRow tmpDepart;
                            if (depDict.TryGetValue(dr1["Department"].ToString().Trim().ToLower(), out tmpDepart))
                            {
                                dr2["DepartmentName"] = tmpDepart[1];
                                if (enableDepartmentType)
                                {
                                    dr2["DepartmentTypeID"] = "";
                                    dr2["DepartmentTypeName"] = "";
                                    DataRow departmentRow;
                                    if ((tmpDepart["PID"] != null) && (tmpDepart["PID"].ToString() != "") &&
                                        (depDict.TryGetValue(tmpDepart["PID"].ToString().Trim().ToLower(), out departmentRow)) &&
                                        deptTypeIDLst.Contains(departmentRow["ID"].ToString().ToLower()))
                                    {
                                        dr2["DepartmentTypeID"] = departmentRow[0];
                                        dr2["DepartmentTypeName"] = departmentRow[1];
                                        dr2["DeptTypeOrder"] = departmentRow["OrderIndex"];
                                    }
                                }
                            }
                            DataRow tmpLocation;
                            if (locDict.TryGetValue(dr1["Location"].ToString().Trim().ToLower(), out tmpLocation))
                                dr2["LocationName"] = tmpLocation[1];
                            FRPTYearMonth frptYearMonth = GetYearMonth(int.Parse(dr1["Year"].ToString()), int.Parse(dr1["Month"].ToString()), offset);
                            dr2["Year"] = frptYearMonth.FromYear;
                            dr2["Month"] = frptYearMonth.FromMonth;
                            dr2["Period"] = frptYearMonth.FromYear + ("00".Substring(frptYearMonth.FromMonth.ToString().Length)) + frptYearMonth.FromMonth;
                            dr2[strCol] = dr1[strCol] is DBNull ? 0 : dr1[strCol];
                            dt.Rows.Add(dr2);
                        }
                    }
                }

                // Commits all added rows. The primary key is then set again on the same four
                // columns before the pivot lookups.
                dt.AcceptChanges();

                dt.PrimaryKey = new DataColumn[4] { dt.Columns[0], dt.Columns[1], dt.Columns[2], dt.Columns[3] };

                // Every pivot combination of period, department and location gets a row even when
                // no column returned data. Those rows have null value columns, and
                // Is_FIRSData_Identify is 0.
                if (lstQueryPareams != null && lstQueryPareams.Count > 0)
                {
                    foreach (ReportQueryParam paras in lstQueryPareams)
                    {

                        // Pivot keys use fiscal year and month, matching the first two key
                        // columns.
                        object[] keys = new object[] {  paras.FromYear,paras.FromMonth,paras.Department, paras.Location };
                        DataRow find = dt.Rows.Find(keys);
                        if (find == null)
                        {
                            find = dt.NewRow();
                            find["FiscalYear"] = paras.FromYear;
                            find["FiscalMonth"] = paras.FromMonth;
                            // The same two-digit padding as before. For example, fiscal 2021 and
                            // month 11 give "202111".
                            find["FiscalPeriod"] = paras.FromYear + ("00".Substring(paras.FromMonth.ToString().Length)) + paras.FromMonth;
                            find["Department"] = paras.Department;
                            find["Location"] = paras.Location;
                            DataRow tmpDepart;
                            if (depDict.TryGetValue(paras.Department.Trim().ToLower(), out tmpDepart))
                            {
                                find["DepartmentName"] = tmpDepart[1];
                                if (enableDepartmentType)
                                {
                                    find["DepartmentTypeID"] = "";
                                    find["DepartmentTypeName"] = "";
                                    DataRow departmentRow;
                                    if ((tmpDepart["PID"] != null) && (tmpDepart["PID"].ToString() != "") &&
                                        (depDict.TryGetValue(tmpDepart["PID"].ToString().ToLower().Trim(),
                                            out departmentRow)) && deptTypeIDLst.Contains(departmentRow["ID"].ToString().ToLower()))
                                    {
                                        find["DepartmentTypeID"] = departmentRow[0];
                                        find["DepartmentTypeName"] = departmentRow[1];
                                        find["DeptTypeOrder"] = departmentRow["OrderIndex"];
                                    }
                                }
                            }
                            DataRow tmpLocation;
                            if (locDict.TryGetValue(paras.Location.Trim().ToLower(), out tmpLocation))
                                find["LocationName"] = tmpLocation[1];

                            // Year and Month are shifted by the offset, exactly as in the merged
                            // rows, so pivot rows and data rows line up.
                            FRPTYearMonth frptYearMonth = GetYearMonth(paras.FromYear, paras.FromMonth, offset);
                            find["Year"] = frptYearMonth.FromYear;
                            find["Month"] = frptYearMonth.FromMonth;
                            find["Period"] = frptYearMonth.FromYear + ("00".Substring(frptYearMonth.FromMonth.ToString().Length)) + frptYearMonth.FromMonth;
                            find["Is_FIRSData_Identify"] = 0;
                            dt.Rows.Add(find);
                        }
                    }
                }

                /***常量列赋值***/
                if (DicColFilters.Count > 0)
                {
                    // Each row is evaluated against its own values, so conditions on Department or
                    // Month can give different constants per row.
                    foreach (DataRow dr in dt.Rows)
                    {
                        foreach (var constCol in DicColFilters)
                        {
                            string newConstValue = GetColumnConstValue(dt, dr, constCol.Value);
                            dr[constCol.Value.ColumnName] = newConstValue;
                        }
                    }
                }
                dt.AcceptChanges();
            }
            catch (Exception err)
            {
                // Any failure in merging, padding or constant evaluation, including duplicate
                // dictionary keys, is reported as a calculation error.
                throw ExtendExceptionHelper.CreateException(M_FRPTComputerValueError, err);
            }


            // The table filter is applied only after all rows exist, and ToTable gives a new table
            // without the primary key.
            dt.DefaultView.RowFilter = allReportFilter;
            // allReportFilter comes from GetFilterSQL. An empty filter keeps every row.
            dt = dt.DefaultView.ToTable();

            //增加刷新时间的属性
            dt.ExtendedProperties["RefreshTime"] = server.GetAsOfDatetime();

            if (enableDepartmentType)
            {
                // The search ignores case and looks for the substring "departmenttypeid" in each
                // column name.
                int index = -1;

                // If no column matches, index ends on the last column instead of staying -1.
                foreach (DataColumn m in dt.Columns)
                {
                    index++;
                    if (m.ColumnName.ToLower().Contains("departmenttypeid"))
                        break;
                }
                if (index >= 0)
                {
                    // Rows are walked backwards so RemoveAt does not shift rows not yet checked.
                    // Rows without a department type are dropped.
                    for (int rowIndex = dt.Rows.Count - 1; rowIndex >= 0; rowIndex--)
                    {
                        // Null and blank both count as missing. A row whose department was not
                        // found, or whose parent is not a type, is dropped.
                        if (dt.Rows[rowIndex][index] == null || string.IsNullOrEmpty(dt.Rows[rowIndex][index].ToString().Trim()))
                        {
                            dt.Rows.RemoveAt(rowIndex);
                        }
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Joins a RowFilter condition for every filter whose column is not one of the fixed
        /// period, department or location fields. For example, Amount "&gt;" "5" and Code "in"
        /// "'a','b'" give "Amount &gt; 5 and Code in  ('a','b')". Values are inserted as text
        /// without quoting, so callers must supply literals already formed.
        /// </summary>
        private string GetOtherFilter(ExtendFilter[] filters)
        {
            string result = "";
            if (filters == null)
                return result;

            string[] dateTemp = null;
            foreach (ExtendFilter ex in filters)
            {
                if (!IsTheFIFRSSpecialField(ex.ColumnName))
                {
                    if (string.Equals(ex.OperatorString, "is null", StringComparison.OrdinalIgnoreCase))
                    {
                        result = CombineTempFiltr(result, ex.ColumnName + " is null ");
                    }
                    else if (string.Equals(ex.OperatorString, "is not null", StringComparison.OrdinalIgnoreCase))
                    {
                        result = CombineTempFiltr(result, ex.ColumnName + "  is not null ");
                    }
                    else if (string.Equals(ex.OperatorString, "between", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(ex.FilterValue))
                        {
                            // An empty "between" compares against a new random GUID text.
                            result = CombineTempFiltr(result, ex.ColumnName + " = " + Guid.NewGuid().ToString());
                        }
                        else
                        {
                            // Appending "," ensures a second element exists for a single-value
                            // "between".
                            dateTemp = (ex.FilterValue + ",").Split(',');
                            // For example, FilterValue "1,5" gives "(Amount >= 1 and Amount <=
                            // 5)".
                            string tempStr = "(" + ex.ColumnName + " >= " + dateTemp[0] + " and " + ex.ColumnName + " <= " + dateTemp[1] + ")";
                            result = CombineTempFiltr(result, tempStr);
                        }
                    }
                    else
                    {
                        result = CombineTempFiltr(result, ex.ColumnName + " " + ex.OperatorString + " " + (string.Equals(ex.OperatorString, "in", StringComparison.OrdinalIgnoreCase) ? " (" + ex.FilterValue + ")" : ex.FilterValue));
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true for thirteen names: the period fields, the department and location fields,
        /// their name and type fields, and "branch". The comparison is trimmed and
        /// case-insensitive. Null or empty gives false.
        /// </summary>
        private bool IsTheFIFRSSpecialField(string column)
        {
            bool result = false;
            if (string.IsNullOrEmpty(column))
                return result;
            switch (column.Trim().ToLower())
            {
                case "year":
                    result = true;
                    break;
                case "fiscalyear":
                    result = true;
                    break;
                case "department":
                    result = true;
                    break;
                case "month":
                    result = true;
                    break;
                case "fiscalmonth":
                    result = true;
                    break;
                case "departmentname":
                    result = true;
                    break;
                case "departmenttypeid":
                    result = true;
                    break;
                case "departmenttypename":
                    result = true;
                    break;
                case "period":
                    result = true;
                    break;
                case "branch":
                    result = true;
                    break;
                case "fiscalperiod":
                    result = true;
                    break;
                case "locationname":
                    result = true;
                    break;
                case "location":
                    result = true;
                    break;
            }
            return result;

        }
        /// <summary>
        /// Joins conditions with " and ". The first condition is taken without a prefix, so "" plus
        /// "A &gt; 1" gives "A &gt; 1".
        /// </summary>
        private string CombineTempFiltr(string result, string tmp)
        {
            if (string.IsNullOrEmpty(result))
            {
                result = tmp;
            }
            else
            {
                result = result + " and " + tmp;
            }
            return result;
        }

        /// <summary>
        /// Returns the lowercased IDs of departments that can act as a type. These are rows with an
        /// empty PID, which includes DBNull, and rows whose IsLinkedID converts to false. For
        /// example, A (no PID), B (PID A, not linked) and C (PID A, linked) give ["a","b"]. Without
        /// ID or PID columns the list is empty, so with types enabled no row gets a type and all
        /// rows are removed later.
        /// </summary>
        private List<string> GetDepartmentType(DataTable depDT)
        {
            lock (lockObj)
            {
                List<string> lstDepType = new List<string>();
                if ((depDT == null) || (!depDT.Columns.Contains("ID") || !depDT.Columns.Contains("PID")))
                {
                    return lstDepType;
                }

                lstDepType = depDT
                    .AsEnumerable()
                    .Select(dr =>
                    {
                        // IsLinkedID is read only when PID is non-empty. Its column must then
                        // exist and convert to bool, or the call throws.
                        return ((dr["PID"] == null) || string.IsNullOrEmpty(dr["PID"].ToString().Trim()) ||
                                !Convert.ToBoolean(dr["IsLinkedID"]))
                            ? dr["ID"].ToString().ToLower()
                            : null;
                    }).Where(it => it != null).ToList();
                return lstDepType;
            }
        }
        /// <summary>
        /// Builds one column's data keyed by Year, Month, Department and Location. It holds one
        /// decimal column per source cell and a string column for the formula result. For each cell
        /// it filters that cell's report lists under lockObj, shifts the periods, queries the
        /// helper, and maps error codes to exceptions. It then evaluates the formula per row.
        /// strTime is always returned empty.
        /// </summary>
        private DataTable GetFRPTColumnData(FrsCalculator.ReportService _Server, EmbedExtendParamter ExtendParamter, FRPTColumn Fcol, string UserID, out string strTime, Dictionary<Guid, DataTable> deps, Dictionary<Guid, DataTable> locs, DataTable YearMonthDT)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Year", typeof(int));
            dt.Columns.Add("Month", typeof(int));
            dt.Columns.Add("Department", typeof(string));
            dt.Columns.Add("Location", typeof(string));
            // The formula result is kept as text. The merge copies it into the decimal column of
            // the same name in the final table.
            dt.Columns.Add(Fcol.ColumnName, typeof(string));
            foreach (FRPTCell cell in Fcol.Cells)
            {
                // Each source cell gets its own decimal column, named "FRPTCell" plus the cell
                // name, which the formula step reads back.
                dt.Columns.Add("FRPTCell" + cell.CellName, typeof(decimal));
            }
            dt.PrimaryKey = new DataColumn[4] { dt.Columns[0], dt.Columns[1], dt.Columns[2], dt.Columns[3] };
            foreach (FRPTCell cel in Fcol.Cells)
            {
                List<ReportQueryParam> lstQueryPareams = null;
                // Receives at most one entry per cell, since only one query is made for each.
                List<FRPTYearMonthParam> lstEnvDatas = new List<FRPTYearMonthParam>();

                // Every cell's report must be among the GuidLst reports loaded earlier, or the
                // dictionary lookup throws.
                var dp = deps[new Guid(cel.ReportNO)];
                var lo = locs[new Guid(cel.ReportNO)];
                // A new helper per cell. Its department and location setup runs under the lock
                // together with the filter step.
                var commontable = new FRPTExtendedCommon();

                #region "getParamlst"

                List<ReportQueryParam> lstReportParm = null;
                // The department and location tables are shared across column threads, and this
                // step sets their DefaultView filters. Holding the lock keeps one thread's filter
                // from changing under another thread while it reads the view.
                lock (lockObj)
                {
                    commontable.GetDepartMentDT(dp);
                    commontable.GetLocationDT(lo);
                    // GetFilterDatatable takes lockObj again inside this block. Monitor locks are
                    // re-entrant on the same thread, so this nesting does not block.
                    lstReportParm = GetFRPTReportQueryParams(ExtendParamter, UserID, dp, lo, YearMonthDT);
                }
                #endregion
                if (lstReportParm != null && lstReportParm.Count > 0)
                {
                    // Each period gets the cell's own PeriodFrom and PeriodTo shifts applied.
                    lstQueryPareams = GetPireidQueryParam(cel, lstReportParm);

                    FifrsDTHelper helper = new FifrsDTHelper();
                    FRPTReportCellData rpeortdata = helper.GetReportDataNew(new Guid(cel.ReportNO), new Guid(cel.RowNO), new Guid(cel.ColumnNO), lstQueryPareams, UserID);

                    FRPTYearMonthParam evnDatas = new FRPTYearMonthParam();

                    // Service error codes map to user messages: 1 and 2 mean no access rights, 3
                    // and 4 mean multiple departments or locations are not supported, 5 means a
                    // missing report, 6 a calculation error, 7 a bad parameter. Any other non-zero
                    // code is a generic data error.
                    switch (rpeortdata.ErrorCode)
                    {

                        case 0:
                            evnDatas.FRPTDT = rpeortdata.CellData;
                            break;
                        case 1:
                            throw ExtendExceptionHelper.CreateException(M_UserNotRight, null);
                        case 2:
                            throw ExtendExceptionHelper.CreateException(M_UserNotRight, null);
                        case 3:
                            throw ExtendExceptionHelper.CreateException(M_NotSupportMutilDept, null);
                        case 4:
                            throw ExtendExceptionHelper.CreateException(M_NotSupportMutilLoca, null);
                        case 5:
                            throw ExtendExceptionHelper.CreateException(M_ReportNotExists, null);
                        case 6:
                            throw ExtendExceptionHelper.CreateException(M_ComputerError, null);
                        case 7:
                            throw ExtendExceptionHelper.CreateException(M_ParamsError, null);
                        default:
                            throw ExtendExceptionHelper.CreateException(M_FRPTGetDataError, null);

                    }
                    // The query list is stored with the data. The merge below does not read it.
                    evnDatas.QueryParam = lstQueryPareams;


                    lstEnvDatas.Add(evnDatas);
                }

                #region"combin datatable"
                foreach (FRPTYearMonthParam evnDatas in lstEnvDatas)
                {
                    DataTable dt1 = evnDatas.FRPTDT;
                    if (dt1 != null)
                    {
                        // Clearing the filter makes the view expose every row of the returned
                        // table.
                        dt1.DefaultView.RowFilter = "";
                        for (int i = 0; i < dt1.DefaultView.Count; i++)
                        {

                            DataRow dr1 = dt1.DefaultView[i].Row;
                            // A later cell of the same column overwrites or adds at the same
                            // Year/Month/Department/Location key, which merges cells into one row.
                            DataRow dr2; object[] key = new object[] { dr1["Year"], dr1["Month"], dr1["Department"], dr1["Location"] };
                            dr2 = dt.Rows.Find(key);
                            if (dr2 != null)
                            {
                                // FVALUE is the service's value column. Writing it into the cell's
                                // own column lets several cells share one row per key.
                                dr2["FRPTCell" + cel.CellName] = dr1["FVALUE"];
                            }
                            else
                            {
                                dr2 = dt.NewRow();
                                dr2["Year"] = dr1["Year"];
                                dr2["Month"] = dr1["Month"];
                                dr2["Department"] = dr1["Department"];
                                dr2["Location"] = dr1["Location"];
                                dr2["FRPTCell" + cel.CellName] = dr1["FVALUE"];
                                dt.Rows.Add(dr2);
                            }
                        }
                    }
                }
                #endregion
            }
            // Formula must not be null. A blank formula leaves the result column as DBNull, and
            // the final merge turns it into 0.
            if (Fcol.Formula.Trim() != "")
            {
                // The token list is built once per column and copied for each row below.
                List<string> lstFormula = GetFormulaList(Fcol.Formula);

                foreach (DataRow dr1 in dt.Rows)
                {
                    // Each row works on a copy of the token list, so the values put in for one row
                    // never leak into the next.
                    List<string> lstChar = lstFormula.ToList();
                    foreach (FRPTCell cell1 in Fcol.Cells)
                    {
                        // Cells with no value for this key count as 0 in the formula.
                        string value = "0";
                        if (dr1["FRPTCell" + cell1.CellName] != null && dr1["FRPTCell" + cell1.CellName].ToString() != "")
                            value = dr1["FRPTCell" + cell1.CellName].ToString();

                        ReplaceFormulaList(lstChar, cell1.CellName, value);
                    }
                    try
                    {
                        // DataTable.Compute evaluates the joined "+"/"-" string as an expression.
                        // A row whose expression fails to evaluate keeps an empty formula column,
                        // because the exception is swallowed.
                        decimal value = GetExpressionValue(string.Join("", lstChar.ToArray()));

                        // Stored as text in the string formula column. The merge later copies it
                        // into the decimal column.
                        dr1[Fcol.ColumnName] = value.ToString();

                    }
                    catch { }
                }
            }


            strTime = "";
            return dt;
        }
        //替换公式单个字符
        static void ReplaceFormulaList(List<string> lstFormula, string strChar, string strValue)
        {
            string value = "0";
            if (!string.IsNullOrEmpty(strValue))
            {
                value = strValue;
            }
            for (int i = 0; i < lstFormula.Count; i++)
            {
                // Operands are matched to cell names ignoring case. An unmatched operand stays as
                // text in the expression.
                if (string.Compare(lstFormula[i], strChar, true) == 0)
                {
                    lstFormula[i] = value;
                }
            }
        }

        /// <summary>
        /// Only "+" and "-" are treated as operators. Other characters such as "*" or parentheses
        /// stay inside a token. A leading minus gives an empty first token: "-A" becomes ["", "-",
        /// "A"], which joins back to "-A" once A is replaced.
        /// </summary>
        static List<string> GetFormulaList(string strFormula)
        {
            List<string> lstResult = new List<string>();
            if (!string.IsNullOrEmpty(strFormula))
            {
                List<string> lstTemp = new List<string>();
                // The formula is split into operands and the operators "+" and "-". "A+B-C"
                // becomes ["A","+","B","-","C"]. Operands are not trimmed, so "A + B" leaves " B"
                // and will not match cell name "B".
                lstTemp = strFormula.Split(new char[] { '+' }).ToList();
                for (int i = 0; i < lstTemp.Count; i++)
                {
                    List<string> lstSplit = lstTemp[i].Split('-').ToList();
                    if (lstSplit.Count > 0)
                    {
                        for (int j = 0; j < lstSplit.Count; j++)
                        {
                            lstResult.Add(lstSplit[j]);
                            if (j < lstSplit.Count - 1)
                            {
                                lstResult.Add("-");
                            }
                        }

                    }
                    if (i < lstTemp.Count - 1)
                    {
                        lstResult.Add("+");
                    }
                }

            }
            return lstResult;
        }

        //获取当前时间的年和月
        private FRPTYearMonth GetYearMonth(int Y, int M, int Offset)
        {
            // Converts a fiscal year/month to a calendar year/month by moving back Offset months.
            // For example, with offset 3, fiscal 2020/2 becomes calendar 2019/11. Month must be
            // 1-12, or DateTime throws.
            DateTime currTime = new DateTime(Y, M, 1);
            // A negative offset moves forward instead. With offset -2, fiscal 2020/11 becomes
            // calendar 2021/1.
            currTime = currTime.AddMonths(-Offset);
            var result = new FRPTYearMonth()
            {
                FromYear = currTime.Year,
                FromMonth = currTime.Month
            };
            return result;
        }
        //“常量列”根据数据源表行的某列来判断值的变化
        private string GetColumnConstValue(DataTable dt, DataRow dr, FRPTColumn Col)
        {
            // The plain constant is the result whenever no condition matches, parsing fails, or
            // the condition name is not one of the four handled.
            string rtConst = Col.Const;

            // Only the first filter group and its first column condition are used. When there are
            // no conditions, the column keeps its plain default.
            if (Col.ConstFilters == null || Col.ConstFilters.Count == 0 || Col.ConstFilters[0].ColumnFilter == null || Col.ConstFilters[0].ColumnFilter.Count == 0)
            {
                return rtConst;
            }
            // The value used when the first condition matches.
            string newConstValue = Col.ConstFilters[0].ConstValue;
            FRPTColumnFilter tmpFilter = Col.ConstFilters[0].ColumnFilter[0];
            // The filter column must exist in dt. An unknown name throws, and the caller reports
            // that as a calculation error.
            if (dr[tmpFilter.ColumnName] != null)
            {
                // Only int columns compare numerically. Every other type, decimal included, is
                // compared as text ignoring case.
                Type FType = dt.Columns[tmpFilter.ColumnName].DataType;
                string strF = dr[tmpFilter.ColumnName].ToString();
                // A null condition value is treated as "", which fails int parsing and then keeps
                // the default.
                string strCond = string.IsNullOrEmpty(tmpFilter.Value) ? "" : tmpFilter.Value;
                switch (tmpFilter.Condition)
                {
                    case "=":
                        try
                        {
                            if (FType == typeof(int))
                            {
                                // For int columns, a parse failure on either side is swallowed and
                                // the row keeps the default constant.
                                if (int.Parse(strF) == int.Parse(strCond))
                                {
                                    return newConstValue;
                                }
                            }
                            else
                            {
                                // Non-int columns are compared as strings ignoring case, so ranges
                                // are lexical: "10" sorts before "9".
                                if (string.Compare(strF, strCond, true) == 0)
                                {
                                    return newConstValue;
                                }
                            }
                        }
                        catch
                        {
                        }
                        break;

                    // For example, Value "3,6" on an int Month column equal to 5 gives 3 <= 5 and
                    // 6 >= 5, so the conditional value is used. The "<,>" case below is the same
                    // but exclusive, so 6 would not match there.
                    case "<=,>=":

                        // The condition "lo,hi" is inclusive on both ends. Appending ",," makes
                        // sure index 1 exists even when the value has no comma, and a missing
                        // bound then fails parsing or compares as an empty string.
                        string[] strNam1 = (strCond + ",,").Split(',');
                        try
                        {
                            if (FType == typeof(int))
                            {
                                if (int.Parse(strNam1[0]) <= int.Parse(strF) && int.Parse(strNam1[1]) >= int.Parse(strF))
                                {
                                    return newConstValue;
                                }
                            }
                            else
                            {
                                if (string.Compare(strNam1[0], strF, true) <= 0 && string.Compare(strNam1[1], strF, true) >= 0)
                                {
                                    return newConstValue;
                                }
                            }

                        }
                        catch
                        {
                        }
                        break;

                    case "<,>":
                        string[] strNam2 = (strCond + ",,").Split(',');
                        try
                        {
                            if (FType == typeof(int))
                            {
                                if (int.Parse(strNam2[0]) < int.Parse(strF) && int.Parse(strNam2[1]) > int.Parse(strF))
                                {
                                    return newConstValue;
                                }
                            }
                            else
                            {
                                if (string.Compare(strNam2[0], strF, true) < 0 && string.Compare(strNam2[1], strF, true) > 0)
                                {
                                    return newConstValue;
                                }
                            }
                        }
                        catch
                        {
                        }
                        break;

                    case "in":
                        // This returns the conditional value if any comma-separated entry equals
                        // the row value.
                        if ((strCond.Split(',').ToList()).Select(s =>
                        {
                            try
                            {
                                if (FType == typeof(int))
                                {
                                    if (int.Parse(s) == int.Parse(strF))
                                    {
                                        return s;
                                    }
                                }
                                else
                                {
                                    if (string.Compare(s, strF, true) == 0)
                                    {
                                        return s;
                                    }
                                }
                            }
                            catch
                            {
                            }
                            return null;

                        }).Where(s => s != null).ToList().Count > 0)
                        {
                            return newConstValue;
                        }

                        break;

                }
            }
            return rtConst;
        }

        #region"Report  Method"
      
        /// <summary>
        /// Builds one query per current period. Each copies the department, location, user, key and
        /// current year and month. From and To are shifted by the cell's PeriodFrom and PeriodTo
        /// month counts. For example, current 2020/12 with PeriodFrom "-11" and PeriodTo "0" asks
        /// for 2020/1 through 2020/12. Non-numeric period text throws FormatException in the
        /// worker, which is reported as a data error.
        /// </summary>
        private List<ReportQueryParam> GetPireidQueryParam(FRPTCell cel, List<ReportQueryParam> lstRQP)
        {
            // This writes defaults back into the shared cell object. The value is the same "0"
            // either way.
            if (string.IsNullOrEmpty(cel.PeriodFrom))
            {
                cel.PeriodFrom = "0";
            }
            if (string.IsNullOrEmpty(cel.PeriodTo))
            {
                cel.PeriodTo = "0";
            }
            List<ReportQueryParam> lstRQPTemp = new List<ReportQueryParam>();
            foreach (var lst in lstRQP)
            {
                ReportQueryParam reportParam = new ReportQueryParam()
                {
                    CurMonth = lst.CurMonth,
                    CurYear = lst.CurYear,
                    key = lst.key,
                    Department = lst.Department,
                    Location = lst.Location,
                    UserID = lst.UserID
                };

                if (cel.PeriodFrom != "0")
                {
                    // PeriodFrom and PeriodTo are month shifts relative to the current period.
                    // With current 2020/1 and PeriodFrom "-2", the result is 2019/11. "0" (or
                    // empty, normalised just above) means the current month itself.
                    DateTime currTime = new DateTime(lst.CurYear, lst.CurMonth, 1);
                    currTime = currTime.AddMonths(int.Parse(cel.PeriodFrom));
                    reportParam.FromYear = currTime.Year;
                    reportParam.FromMonth = currTime.Month;

                }
                else
                {
                    reportParam.FromYear = lst.CurYear;
                    reportParam.FromMonth = lst.CurMonth;
                }

                if (cel.PeriodTo != "0")
                {
                    DateTime currTime = new DateTime(lst.CurYear, lst.CurMonth, 1);
                    currTime = currTime.AddMonths(int.Parse(cel.PeriodTo));
                    reportParam.ToYear = currTime.Year;
                    reportParam.ToMonth = currTime.Month;
                }
                else
                {
                    reportParam.ToYear = lst.CurYear;
                    reportParam.ToMonth = lst.CurMonth;
                }


                lstRQPTemp.Add(reportParam);
            }
            return lstRQPTemp;
        }

        /// <summary>
        /// Evaluates the joined expression with DataTable.Compute and no row filter. For example,
        /// "12.5+3-4" gives 11.5. A result that Convert.ToDecimal cannot handle throws to the
        /// caller's catch.
        /// </summary>
        static decimal GetExpressionValue(string strExp)
        {
            DataTable dt = new DataTable();
            return Convert.ToDecimal(dt.Compute(strExp, string.Empty));
        }


        /// <summary>
        /// Tests whether the periods form a contiguous block. With more than one year, the years
        /// must be consecutive and exactly 12 distinct months must appear: 2019 and 2020 with
        /// months 1-12 give true, and 2019 and 2021 give false. With one year, the distinct months
        /// must be consecutive: 3,4,5 gives true and 3,5 gives false. Null or empty gives true.
        /// </summary>
        private bool GetIsYearMont(DataTable YearMonthD)
        {
            if (YearMonthD == null || YearMonthD.Rows.Count == 0) return true;

            List<int> YearDT = YearMonthD.Rows.Cast<DataRow>().Select(r => int.Parse(r["FiscalYear"].ToString())).
                Distinct().OrderBy(k => k).ToList();
            List<int> MonthDT = YearMonthD.Rows.Cast<DataRow>().Select(r => int.Parse(r["FiscalMonth"].ToString())).
                Distinct().OrderBy(k => k).ToList();

            if (YearDT.Count > 1)
            {
                int iBegin = YearDT[0];
                for (int i = 0; i < YearDT.Count; i++)
                {
                    if (YearDT[i] != iBegin + i)
                        return false;
                }
                if (MonthDT.Count != 12)
                {
                    return false;
                }
            }
            else if (MonthDT.Count > 0)
            {
                int iBegin = MonthDT[0];
                for (int i = 0; i < MonthDT.Count; i++)
                {
                    if (MonthDT[i] != iBegin + i)
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// The same test on separate year and month tables, reading column 0 as int. It relies on
        /// row order, with no Distinct or sorting, so rows must arrive ascending.
        /// </summary>
        private bool GetIsYearMont(DataTable YearD, DataTable MonthD)
        {
            if (YearD.Rows.Count > 1)
            {
                int iBegin = (int)YearD.Rows[0][0];
                for (int i = 0; i < YearD.Rows.Count; i++)
                {
                    DataRow yr = YearD.Rows[i];
                    if (((int)yr[0]) != iBegin + i)
                        return false;
                }
                if (MonthD.Rows.Count != 12)
                {
                    return false;
                }
            }
            else
            {
                // With one year or fewer, MonthD must have at least one row, or this index throws.
                int iBegin = (int)MonthD.Rows[0][0];
                for (int i = 0; i < MonthD.Rows.Count; i++)
                {
                    DataRow mr = MonthD.Rows[i];
                    if (((int)mr[0]) != iBegin + i)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Cross product of years and months, each item a single-month range. For example, 2 years
        /// and 3 months give 6 items, ordered year first.
        /// </summary>
        private List<FRPTYearMonth> GetFRPTYearMonths(DataTable YearD, DataTable MonthD)
        {
            List<FRPTYearMonth> QueryParams = new List<FRPTYearMonth>();
            foreach (DataRow yr in YearD.Rows)
            {
                foreach (DataRow mr in MonthD.Rows)
                {
                    FRPTYearMonth item = new FRPTYearMonth();
                    item.FromMonth = (int)mr[0];
                    item.ToMonth = item.FromMonth;
                    item.FromYear = (int)yr[0];
                    item.ToYear = item.FromYear;
                    QueryParams.Add(item);
                }
            }
            return QueryParams;
        }

        /// <summary>
        /// Fills only CurrentYear and CurrentMonth, in the row order of the given table.
        /// Convert.ToInt16 limits values to the short range.
        /// </summary>
        private List<FRPTYearMonth> GetFRPTYearMonths(DataTable YearMonthD)
        {
            List<FRPTYearMonth> QueryParams = new List<FRPTYearMonth>();

            if (YearMonthD != null && YearMonthD.Rows.Count > 0)
            {
                FRPTYearMonth item;
                foreach (DataRow yr in YearMonthD.Rows)
                {
                    item = new FRPTYearMonth();
                    try
                    {
                        // Rows whose year or month cannot be converted are skipped without error.
                        item.CurrentYear = Convert.ToInt16(yr["FiscalYear"]);
                        item.CurrentMonth = Convert.ToInt16(yr["FiscalMonth"]);
                        QueryParams.Add(item);
                    }
                    catch
                    {
                    }
                }
            }
            return QueryParams;
        }

        /// <summary>
        /// intYM selects the query shape. Any value other than 0, 1 or 2 gives an empty list. For
        /// example, years 2018 to 2020 give one item, 2018/1 to 2020/12, in case 0, and three
        /// whole-year items in case 1. Case 0 reads the first and last rows, so YearD must not be
        /// empty.
        /// </summary>
        private List<FRPTYearMonth> GetFRPTYearMonths(DataTable YearD, DataTable MonthD, int intYM)
        {
            List<FRPTYearMonth> QueryParams = new List<FRPTYearMonth>();
            FRPTYearMonth item;
            switch (intYM)
            {
                case 0:
                    item = new FRPTYearMonth();
                    item.FromMonth = 1;
                    item.ToMonth = 12;
                    // Case 0 is one range from January of the first year to December of the last.
                    // Case 1 is one range per whole year. Case 2 is one query per year-month pair.
                    item.FromYear = (int)YearD.Rows[0][0];
                    item.ToYear = (int)YearD.Rows[YearD.Rows.Count - 1][0];
                    QueryParams.Add(item);
                    break;
                case 1:
                    foreach (DataRow yr in YearD.Rows)
                    {
                        item = new FRPTYearMonth();
                        item.FromMonth = 1;
                        item.ToMonth = 12;
                        item.FromYear = (int)yr[0];
                        item.ToYear = item.FromYear;
                        QueryParams.Add(item);
                    }
                    break;
                case 2:
                    foreach (DataRow yr in YearD.Rows)
                    {
                        foreach (DataRow mr in MonthD.Rows)
                        {
                            item = new FRPTYearMonth();
                            item.FromMonth = (int)mr[0];
                            item.ToMonth = item.FromMonth;
                            item.FromYear = (int)yr[0];
                            item.ToYear = item.FromYear;
                            QueryParams.Add(item);
                        }
                    }
                    break;
            }
            return QueryParams;
        }
        /// <summary>
        /// Builds department and location pairs. Both selected gives the cross product, so 2
        /// departments and 3 locations give 6 pairs. One side selected gives one pair per row with
        /// "" for the other side, and neither gives a single ("", "") pair.
        /// </summary>
        private List<FRPTDeptLoca> GetFRPTDeptLocas(DataTable DeptD, DataTable LocaD, bool blnDept, bool blnLoca)
        {
            List<FRPTDeptLoca> QueryParams = new List<FRPTDeptLoca>();
            // When a side is not selected, its value is the empty string, and the combination list
            // is never empty.
            if (blnDept && blnLoca)
            {
                foreach (DataRow dr in DeptD.Rows)
                {
                    string Dept = dr[0].ToString();
                    foreach (DataRow lr in LocaD.Rows)
                    {
                        string Loca = lr[0].ToString();
                        FRPTDeptLoca item = new FRPTDeptLoca();
                        item.Department = Dept;
                        item.Location = Loca;
                        QueryParams.Add(item);
                    }
                }
            }
            else if (blnDept)
            {
                foreach (DataRow dr in DeptD.Rows)
                {
                    string Dept = dr[0].ToString();
                    FRPTDeptLoca item = new FRPTDeptLoca();
                    item.Department = Dept;
                    item.Location = "";
                    QueryParams.Add(item);
                }
            }
            else if (blnLoca)
            {
                foreach (DataRow lr in LocaD.Rows)
                {
                    string Loca = lr[0].ToString();
                    FRPTDeptLoca item = new FRPTDeptLoca();
                    item.Department = "";
                    item.Location = Loca;
                    QueryParams.Add(item);
                }
            }
            else
            {
                FRPTDeptLoca item = new FRPTDeptLoca();
                item.Department = "";
                item.Location = "";
                QueryParams.Add(item);
            }
            return QueryParams;
        }
        /// <summary>
        /// Builds the service queries for one cell's report. Filters from GetFilterSQL, with
        /// pivots, are applied to the location view and the year-month view, which is sorted by
        /// FiscalPeriod. Departments go through GetFilterDatatable, so only leaf departments count,
        /// while locations use the "loca" filter alone. Each selected period gives one query
        /// carrying every selected department and location.
        /// </summary>
        private List<ReportQueryParam> GetFRPTReportQueryParams(EmbedExtendParamter ExtendParam, string UserID, DataTable DeptDT, DataTable LocaDT, DataTable YearMonthDT)
        {
            List<ReportQueryParam> lstRtParam = new List<ReportQueryParam>();
            // A null parameter is replaced by a default instance, so the filter builder always
            // receives an object.
            if (ExtendParam == null)
            {
                ExtendParam = new EmbedExtendParamter();
            }
            Dictionary<string, string> sqlWhere = new FRPTExtendedCommon().GetFilterSQL(ExtendParam.Filters, ExtendParam.TableFilter, ExtendParam.Pivots, DeptDT, LocaDT);
            string paramLocaFilter = sqlWhere["loca"];
            LocaDT.DefaultView.RowFilter = paramLocaFilter;
            YearMonthDT.DefaultView.RowFilter = sqlWhere["year"];
            YearMonthDT.DefaultView.Sort = "FiscalPeriod asc";
            GetFilterDatatable(DeptDT, sqlWhere["dept"]);
            // The periods come from a snapshot of the filtered, sorted view, so their order
            // follows FiscalPeriod.
            List<FRPTYearMonth> YMs = GetFRPTYearMonths(YearMonthDT.DefaultView.ToTable());

            string Depts = null;
            string Locas = null;
            if (DeptDT.DefaultView.Count > 0 && LocaDT.DefaultView.Count > 0)
            {
                // All selected departments and all selected locations are sent as one comma-joined
                // list per period. If either list is empty, no query parameters are produced and
                // the column gets no data.
                Depts = string.Join(",", DeptDT.DefaultView.Cast<DataRowView>().Select(rv => rv.Row).Select(r => r[0].ToString()).ToArray());
                if (string.IsNullOrEmpty(Depts)) Depts = null;
                Locas = string.Join(",", LocaDT.DefaultView.Cast<DataRowView>().Select(rv => rv.Row).Select(r => r[0].ToString()).ToArray());
                if (string.IsNullOrEmpty(Locas)) Locas = null;
            }

            if (Depts != null && Locas != null)
            {
                foreach (FRPTYearMonth item in YMs)
                {
                    ReportQueryParam li = new ReportQueryParam();
                    li.Department = Depts;
                    li.Location = Locas;
                    li.UserID = UserID;
                    li.CurYear = item.CurrentYear;
                    li.CurMonth = item.CurrentMonth;
                    // Each query gets a fresh GUID key, which GetPireidQueryParam copies onto the
                    // shifted query.
                    li.key = Guid.NewGuid();
                    lstRtParam.Add(li);
                }
            }
            return lstRtParam;
        }
        //获取所有的年月 数据矩阵
        private List<FRPTYearMonth> GetPivotAllYearMonth(DataTable YearMonthD)
        {
            List<FRPTYearMonth> lstFYear = new List<FRPTYearMonth>();

            foreach (DataRow dr in YearMonthD.Rows)
            {
                var yearmonth = new FRPTYearMonth()
                {
                    FromYear = int.Parse(dr["FiscalYear"].ToString()),
                    FromMonth = int.Parse(dr["FiscalMonth"].ToString()),
                    ToYear = int.Parse(dr["Year"].ToString()),
                    ToMonth = int.Parse(dr["Month"].ToString())
                };
                lstFYear.Add(yearmonth);
            }
            return lstFYear;
        }
        //由于过滤器中部门、分支使用IsEnd 作为过滤，所有mark，在过滤前。
        private void GetFilterDatatable(DataTable dt, string strFilter)
        {
            // RowFilter on a shared DataTable view is not thread-safe. The lock serialises resets
            // with the other lockObj sections.
            lock (lockObj)
            {
                // A null table is ignored, and its view keeps whatever filter it had.
                if (dt != null)
                {
                    //Clear filter
                    dt.DefaultView.RowFilter = "";
                    // ProcessEndLevel runs on every call, after the old filter is cleared and
                    // before the new one is set.
                    new FRPTExtendedCommon().ProcessEndLevel(dt);
                    if (!string.IsNullOrEmpty(strFilter))
                    {
                        // Only leaf rows (IsEnd) are queried. ProcessEndLevel marks them before
                        // the filter is applied, because the filter expression depends on that
                        // column.
                        dt.DefaultView.RowFilter = strFilter + " and (IsEnd =true)";
                    }
                    else
                    {
                        dt.DefaultView.RowFilter = "IsEnd =true";
                    }
                }
            }

        }
        /// <summary>
        /// 获取支点所有的FRPTDeptLoca数据矩阵
        /// </summary>
        private List<FRPTDeptLoca> GetPivotAllDeptLoca(DataTable DDT, DataTable LDT, string strDeptFilter, string strLocFilter)
        {
            // Returns every leaf department and location pair that passes the filters. An empty
            // side simply gives no pairs.
            List<FRPTDeptLoca> lstFDL = new List<FRPTDeptLoca>();
            GetFilterDatatable(DDT, strDeptFilter);
            DataTable dep = DDT.DefaultView.ToTable();
            GetFilterDatatable(LDT, strLocFilter);
            // This is the cross product of filtered leaf locations and departments, ordered by
            // location first.
            foreach (DataRow locD in LDT.DefaultView.ToTable().Rows)
            {
                foreach (DataRow d in dep.Rows)
                {
                    FRPTDeptLoca item = new FRPTDeptLoca() { Department = d[0].ToString(), Location = locD[0].ToString() };
                    lstFDL.Add(item);
                }
            }
            return lstFDL;
        }
        /// <summary>
        /// 获取支点部门分支组合集合
        /// </summary>
        private List<FRPTDeptLoca> GetPivotDeptLoca(DataTable DDT, DataTable LDT, string strDeptFilter, string strLocFilter)
        {
            // Same filtering as GetPivotAllDeptLoca, but the pairs are ordered by department
            // first.
            List<FRPTDeptLoca> lstFDL = new List<FRPTDeptLoca>();
            GetFilterDatatable(DDT, strDeptFilter);
            DataTable dep = DDT.DefaultView.ToTable();
            GetFilterDatatable(LDT, strLocFilter);
            DataTable loc = LDT.DefaultView.ToTable();
            // Either side being empty gives no combinations.
            if (dep.Rows.Count > 0 && (loc.Rows != null && loc.Rows.Count > 0))
            {
                foreach (DataRow d in dep.Rows)
                {
                    foreach (DataRow locD in loc.Rows)
                    {
                        FRPTDeptLoca item = new FRPTDeptLoca()
                        {
                            Department = d[0] == null ? "" : d[0].ToString(),
                            Location = locD[0] == null ? "" : locD[0].ToString()
                        };
                        lstFDL.Add(item);

                    }
                }
            }
            return lstFDL;

        }
        /// <summary>
        /// 获取所有的矩阵信息
        /// </summary>
        private List<ReportQueryParam> GetPivotAllData(DataTable DeptDT, DataTable LocaDT, DataTable YearMonthDT, Dictionary<string, string> lstFilter)
        {
            // Every filtered period is combined with every leaf department and location pair. For
            // example, 12 periods, 2 departments and 3 locations give 72 entries, each of which
            // becomes a row of the final table if it is not already there.
            YearMonthDT.DefaultView.RowFilter = lstFilter["year"];
            YearMonthDT.DefaultView.Sort = "FiscalPeriod asc";
            List<FRPTYearMonth> lstYearMonth = GetPivotAllYearMonth(YearMonthDT.DefaultView.ToTable());
            List<FRPTDeptLoca> lstDeptLoca = GetPivotAllDeptLoca
                (DeptDT, LocaDT, lstFilter["dept"], lstFilter["loca"]);

            // Entries are ordered by period first, then in the department and location order of
            // GetPivotAllDeptLoca.
            List<ReportQueryParam> lstQueryParam = new List<ReportQueryParam>();
            foreach (FRPTYearMonth itemYM in lstYearMonth)
            {
                foreach (FRPTDeptLoca itemDL in lstDeptLoca)
                {
                    ReportQueryParam li = new ReportQueryParam();
                    li.FromYear = itemYM.FromYear;
                    li.FromMonth = itemYM.FromMonth;
                    li.ToYear = itemYM.ToYear;
                    li.ToMonth = itemYM.ToMonth;
                    li.Location = itemDL.Location;
                    li.Department = itemDL.Department;
                    lstQueryParam.Add(li);
                }
            }
            return lstQueryParam;
        }
        #endregion
        /// <summary>
        /// Sends the old and new cell references of a saved definition to the service in one call.
        /// An empty new definition returns at once, even when an old one is given. Every cell's
        /// ReportNO, ColumnNO and RowNO must be GUID text, or FormatException propagates.
        /// </summary>
        private void SetFRPTUseredIID(string strOld, string strNew)
        {
            if (string.IsNullOrEmpty(strNew)) return;
            FrsCalculator.ReportService server = this.CreateFRPTService();

            List<EReferencedCellData> OldList = new List<EReferencedCellData>();
            List<EReferencedCellData> NewList = new List<EReferencedCellData>();
            if (!string.IsNullOrEmpty(strOld))
            {

                FRPTColumns cols = SerializerHelper.Deserialize<FRPTColumns>(strOld);
                foreach (FRPTColumn col in cols.Columns)
                {
                    foreach (FRPTCell cell in col.Cells)
                    {
                        EReferencedCellData item1 = new EReferencedCellData();
                        item1.ReportInnerID = new Guid(cell.ReportNO);
                        item1.ColInnerID = new Guid(cell.ColumnNO); ;
                        item1.RowInnerID = new Guid(cell.RowNO);
                        item1.InnerID = cell.CellIID;
                        // Both old and new entries are sent with CalcCache false.
                        item1.CalcCache = false;
                        OldList.Add(item1);
                    }
                }
            }
            FRPTColumns cols1 = SerializerHelper.Deserialize<FRPTColumns>(strNew);

            foreach (FRPTColumn col in cols1.Columns)
            {
                foreach (FRPTCell cell in col.Cells)
                {
                    EReferencedCellData item = new EReferencedCellData();
                    item.ReportInnerID = new Guid(cell.ReportNO);
                    item.ColInnerID = new Guid(cell.ColumnNO); ;
                    item.RowInnerID = new Guid(cell.RowNO);
                    item.InnerID = cell.CellIID;
                    item.CalcCache = false;

                    NewList.Add(item);
                }
            }

            // Old and new references go in one call so the service can replace them together.
            if (OldList.Count > 0 || NewList.Count > 0)
                server.SetCellReference(OldList.ToArray(), NewList.ToArray());
        }
        /// <summary>
        /// 删除单元格的CID
        /// </summary>
        private void DeleteFRTPUseredIID(List<string> ListOld)
        {
            // A null or empty list does nothing. Each entry is a full serialized FRPTColumns
            // definition.
            if (ListOld == null || ListOld.Count == 0) return;
            var Server = CreateFRPTService();
            foreach (string Old in ListOld)
            {

                // Every cell of every column is removed by its CellIID, one service call per cell.
                FRPTColumns cols = SerializerHelper.Deserialize<FRPTColumns>(Old);
                foreach (FRPTColumn col in cols.Columns)
                {
                    foreach (FRPTCell cell in col.Cells)
                    {
                        // Each cell's reference is removed by its CellIID, one call per cell.
                        Server.RemoveRefrence(cell.CellIID);
                    }
                }
            }
        }
        /// <summary>
        /// Accepts a column given either as a number or as a letter run. For example, "3" and "C"
        /// both give 3, "CC" gives 29, and "AB" gives -1.
        /// </summary>
        private int GetLetterIndex(string c)
        {
            try
            {
                // Plain numbers are taken as the column index as they stand. Anything that fails
                // int.Parse is read as a repeated-letter column.
                return int.Parse(c);
            }
            catch
            {
                return LetterToIndex(c);
            }
        }
        /// <summary>
        /// An idx of 0 or below gives zero copies and so returns the empty string.
        /// </summary>
        private string IndexToLetter(int idx)
        {

            // Column letters repeat one letter rather than carrying over: index 1 gives "A", 26
            // gives "Z", 27 gives "AA", 28 gives "BB", 53 gives "AAA". Here (27-1)%26+65 = 65 is
            // 'A' and Ceiling(27/26) = 2 copies.
            string t1 = Convert.ToChar(Convert.ToByte((idx - 1) % 26 + 65)).ToString();//如果idx大于26 返回当前小于26的匹配值
            int t2 = (int)Math.Ceiling(Convert.ToDecimal(idx) / 26);//重复几次
            return ReplicateStr(t2, t1);
        }
        /// <summary>
        /// Maps a single repeated letter back to a column index. For example, "CC" gives 67 - 64 +
        /// (2 - 1) * 26 = 29.
        /// </summary>
        private int LetterToIndex(string c)
        {
            // Only a run of one repeated letter is accepted, such as "C" or "CCC". Mixed runs like
            // "AB" give -1.
            if (!IsValidColLetterDefine(c)) return -1;
            // Only the first character matters once the run is checked. The length supplies the
            // multiple of 26.
            string tmp = c.ToUpper().Substring(0, 1);
            for (int i = 65; i < 91; i++)
            {
                if (tmp == Convert.ToChar(i).ToString())
                {
                    // This is the inverse of IndexToLetter: "BB" gives 2 + (2-1)*26 = 28. Letters
                    // that are not A-Z return -1.
                    return i - 64 + (c.Length - 1) * 26;
                }
            }
            return -1;

        }
        /// <summary>
        /// True when every character equals the first, ignoring case, so "aA" passes and "A1"
        /// fails. Null, empty or whitespace-only input fails. A digit run such as "11" passes here,
        /// but LetterToIndex then finds no A-Z match and returns -1.
        /// </summary>
        private bool IsValidColLetterDefine(string c)
        {
            if (string.IsNullOrEmpty(c) || c.Trim() == "") return false;
            string up = c.ToUpper();
            string up1 = up.Substring(0, 1);
            for (int i = 1; i < up.Length; i++)
            {

                if (up1 != up.Substring(i, 1))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Concatenates s n times. An n of zero or below gives "".
        /// </summary>
        private string ReplicateStr(int n, string s)
        {
            string tmp = "";
            for (int i = 0; i < n; i++)
            {
                tmp += s;
            }
            return tmp;
        }
        #endregion
    }
}
