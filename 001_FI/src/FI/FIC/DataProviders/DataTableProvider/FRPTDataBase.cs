/*
 * Serves report-cell data from a ReportService as DataTables and serialized strings.
 * GetExpectResult dispatches text commands that list reports, map cells between row and column
 * positions and inner GUIDs, and check whether a cell is numeric. SetValue adds, replaces or
 * removes cell references. GetExternalDataTable deserializes a column set and gathers the user's
 * departments and locations per report. It then fetches each column on its own background thread
 * through GetFRPTColumnData and merges the per-column tables by year, month, department and
 * location into one table, while GetExternalDataTableSchema returns the same columns without rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using System.Threading;

using FI.FIC.DataProviders.ChartItems;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using FI.FIC.FrsCalculator;

using Zenlanix;

namespace FI.FIC.DataProviders.DataTableProvider
{
    public class FRPTDataBase : ExtendExceptionHelper
    {
        /// <summary>
        /// The single service instance every method reaches through CreateFRPTService; the column
        /// threads started by GetFRPTReportData all call this same object.
        /// </summary>
        private readonly ReportService _ReportService = new ReportService();

        /// <summary>
        /// Static, so it serializes GetFRPTColumnData and GetFilterDatatable across every instance
        /// and thread; GetFilterDatatable takes it again from inside GetFRPTColumnData, which works
        /// because Monitor locks are reentrant for the thread that holds them.
        /// </summary>
        private static readonly object lockObj = new object();

        #region dt methods
        /// <summary>
        /// Records the table and connection names in the error context when present, then builds
        /// the merged data table from the serialized columns in DTParameters for LoginUserID,
        /// applying the filters carried by ExtendParamter.
        /// </summary>
        public DataTable GetExternalDataTable(EmbedExtendParamter ExtendParamter,RelationParameters parameters)
        {
            // A null name leaves any earlier FIError entry untouched; the entries are written
            // before any service call, so a failure later in this call still finds them set.
            if (null != parameters.DTName)
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            }
            if (null != parameters.DCName)
            {
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            }
            // 读取FRTP数据
            return GetFRPTReportData(ExtendParamter, parameters.DTParameters, parameters.LoginUserID);
        }

        /// <summary>
        /// Returns an empty table whose columns follow the same layout GetExternalDataTable
        /// produces for the same DTParameters, without calling the service for data.
        /// </summary>
        public DataTable GetExternalDataTableSchema(RelationParameters parameters)
        {
            if (null != parameters.DTName)
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            }
            if (null != parameters.DCName)
            {
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            }
            // 从DataParameter中读取FRPTReport信息
            return GetFRPTReportSchema(parameters.DTParameters);
        }

        #endregion

        #region expect methods

        /// <summary>
        /// Routes a command name, lower-cased first, to one of the query helpers and returns its
        /// string result; cmdType must not be null, and an unknown command returns an empty string.
        /// </summary>
        public string GetExpectResult(RelationParameters parameters, string cmdType)
        {
            if (null != parameters.DTName)
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            }
            if (null != parameters.DCName)
            {
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            }
            switch (cmdType.ToLower())
            {
                case "report":
                    return GetFRPTReportList(parameters.DCParameters, parameters.LicenseID, parameters.LanguageCode);
                case "celliid":
                    return GetFRPTCellIID(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID, parameters.LanguageCode);
                case "cellno":
                    return GetFRPTCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID, parameters.LanguageCode);
                case "allcellno":
                    return GetFRPTAllCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID);
                case "checkiid":
                    return CheckFRPTCellIID(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID);
                case "checkno":
                    return CheckFRPTCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID);
                // getdcinfo echoes DCParameters back, turning null into an empty string.
                case "getdcinfo":
                    if (parameters.DCParameters != null)
                    {
                        return parameters.DCParameters;
                    }
                    else
                    {
                        return "";
                    }
            }
            return "";

        }

        /// <summary>
        /// Fetches the report list for the language and serializes it as a ReportList of inner ID
        /// and name pairs; a null array from the service yields an empty list.
        /// </summary>
        private string GetFRPTReportList(string strCon, string LicenseID, string languageCode)
        {
            // 1. 创建FRTP Server
            var _Server = CreateFRPTService();

            // 2. 读取Report信息
            ReportList _ReportList = new ReportList();
            EReportData[] ReportList = _Server.GetFRPTReportList(languageCode);
            if (null != ReportList)
            {
                foreach (EReportData Data in ReportList)
                {
                    ReportInfo Report = new ReportInfo();
                    Report.IID = Data.InnerID.ToString();
                    Report.ReportName = Data.ReportName;
                    _ReportList.Reports.Add(Report);
                }
            }
            // 3. 返回序列化后的数据
            return SerializerHelper.Serialize<ReportList>(_ReportList);
        }

        /// <summary>
        /// Takes a serialized cell addressed by report GUID, row number and column (letter or
        /// number), checks that it is a numeric cell, and fills in the row and column inner GUIDs
        /// and the cell's description before serializing the same object back. Empty input and
        /// non-numeric cells raise exceptions, and a malformed GUID or row string throws from Guid
        /// or Int32.Parse.
        /// </summary>
        private string GetFRPTCellIID(string strCon, string strFRPTCell, string LicenseID, string languageCode)
        {
            // 检测参数
            if (string.IsNullOrEmpty(strFRPTCell))
            {

                throw CreateException(M_DTObjectError);
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();
            // 2. 反序列化Cell
            var Cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            // 3. 检查是否为数值
            if (!_Server.IsNumericValueCell(new Guid(Cell.ReportNO), Int32.Parse(Cell.Row), GetLetterIndex(Cell.Column)))//是否为数值格
            {
                throw CreateException(M_FRPTCellValueError);
            }

            // 4. 获取Cell的InnerId,Row内部Id,Col内部Id
            Cell.ColumnNO = _Server.GetReportColInnerID(new Guid(Cell.ReportNO), GetLetterIndex(Cell.Column)).ToString();
            // The inner IDs are written back first because GetCellContent reads them again as
            // GUIDs to look up the description.
            Cell.RowNO = _Server.GetReportRowInnerID(new Guid(Cell.ReportNO), Int32.Parse(Cell.Row)).ToString();
            Cell.Description = _Server.GetCellContent(new Guid(Cell.ReportNO), new Guid(Cell.RowNO), new Guid(Cell.ColumnNO), languageCode);

            // 5. 返回Cell的InnerId,Report内部Id,Row内部Id,Col内部Id
            return SerializerHelper.Serialize(Cell);
        }

        /// <summary>
        /// Accepts a column given as a number or as letters: a string Int32.Parse accepts, such as
        /// "3", is returned as that number, and any other string, including one too large for
        /// Int32, goes to FormulaParser.LetterToIndex.
        /// </summary>
        private int GetLetterIndex(string c)
        {
            try
            {
                return Int32.Parse(c);
            }
            catch
            {
                return FormulaParser.LetterToIndex(c);
            }
        }

        /// <summary>
        /// Inverse of GetFRPTCellIID: starts from the report, row and column inner GUIDs, checks
        /// that the cell is numeric, and replaces Row with the row number and Column with its
        /// letter form from FormulaParser.IndexToLetter, plus the description.
        /// </summary>
        private string GetFRPTCellNumber(string strCon, string strFRPTCell, string LicenseID, string languageCode)
        {
            // 检测参数
            if (string.IsNullOrEmpty(strFRPTCell))
            {

                throw CreateException(M_DTObjectError);
            }

            // 1. 反序列化Cell
            var Cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            // 2. 创建FRTP Server
            ReportService _Server = CreateFRPTService();
            // 3. 检查是否为数值
            if (!_Server.IsNumericValueCell(new Guid(Cell.ReportNO), new Guid(Cell.RowNO), new Guid(Cell.ColumnNO)))//是否为数值格
            {
                throw CreateException(M_FRPTCellValueError);
            }

            // 4. 获取Cell的No,Row序号,Col序号
            Cell.Column = FormulaParser.IndexToLetter(_Server.GetReportColID(new Guid(Cell.ReportNO), new Guid(Cell.ColumnNO)));
            Cell.Row = _Server.GetReportRowID(new Guid(Cell.ReportNO), new Guid(Cell.RowNO)).ToString();
            Cell.Description = _Server.GetCellContent(new Guid(Cell.ReportNO), new Guid(Cell.RowNO), new Guid(Cell.ColumnNO), languageCode);

            // 5. 返回Cell的Name,Report内部Id,Row序号,Col序号
            return SerializerHelper.Serialize(Cell);
        }

        /// <summary>
        /// Batch form of GetFRPTCellNumber for every cell of every column in a serialized
        /// FRPTColumns. One GetCellData call covers all cells, and each cell that comes back
        /// numeric gets its column letter, row number and description updated in place before the
        /// whole structure is serialized back.
        /// </summary>
        private string GetFRPTAllCellNumber(string strCon, string strFRPTColumns, string LicenseID)
        {
            // 检测参数
            if (string.IsNullOrEmpty(strFRPTColumns))
            {
                throw CreateException(M_DTObjectError);
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();

            var FRPTColumns = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);

            #region 新接口获取

            // cparams collects one query per cell in visit order; getValue is a multicast delegate
            // holding one closure per queued cell, run once the results exist.
            var cparams = new List<EQueryCellParam>();
            // The closures capture this variable, not its current value, so when they run they see
            // the array assigned after the loop instead of this null.
            ECellData[] CellData = null;
            Action getValue = null;
            foreach (var column in FRPTColumns.Columns)
            {
                foreach (var Cell in column.Cells)
                {
                    try
                    {
                        // If any GUID fails to parse, the exception is raised before indx is taken
                        // and before anything is added, so that cell is skipped and left unchanged
                        // while the other cells' indexes stay aligned with cparams.
                        var queryParam = new EQueryCellParam()
                        {
                            ReportInnerID = new Guid(Cell.ReportNO),
                            ColInnerID = new Guid(Cell.ColumnNO),
                            RowInnerID = new Guid(Cell.RowNO)
                        };
                        // Position of this cell's query in cparams, which the closure uses to find
                        // its result in CellData; this relies on GetCellData returning results in
                        // the order of the array it receives. For example, the third cell queued
                        // reads CellData[2].
                        var indx = cparams.Count;
                        cparams.Add(queryParam);
                        var cell = Cell;
                        getValue += () =>
                        {
                            // A null result or a non-numeric cell leaves the cell's existing Row,
                            // Column and Description as they were.
                            if (CellData[indx] != null && CellData[indx].IsNumericValueCell)
                            {
                                cell.Column = FormulaParser.IndexToLetter(CellData[indx].ColOrderID);
                                cell.Row = CellData[indx].RowOrderID.ToString();
                                cell.Description = CellData[indx].Description;
                            }
                        };
                    }
                    catch
                    {

                    }


                }// end for Cell
            }//end for Column
            // getValue is null only when no cell queued a query; the service is then not called
            // and the input is returned re-serialized.
            if (getValue != null)
            {
                CellData = _Server.GetCellData(cparams.ToArray());
                getValue();
            }

            #endregion
            // 返回多个Cell的Name,Report内部Id,Row序号,Col序号
            return SerializerHelper.Serialize(FRPTColumns);
        }

        /// <summary>
        /// Returns "1" when the cell, addressed by report GUID, row number and column letter or
        /// number, is numeric and "0" otherwise; empty input throws instead of returning "0".
        /// </summary>
        private string CheckFRPTCellNumber(string strCon, string strFRPTCell, string LicenseID)
        {
            // 检测参数
            if (string.IsNullOrEmpty(strFRPTCell))
            {

                throw CreateException(M_DTObjectError);
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();
            // 2. 反序列化Cell
            var Cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            // 3. 检查是否为数值
            if (_Server.IsNumericValueCell(new Guid(Cell.ReportNO), Int32.Parse(Cell.Row), GetLetterIndex(Cell.Column)))//是否为数值格
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Same check as CheckFRPTCellNumber but addressed by the report, row and column inner
        /// GUIDs; returns "1" for a numeric cell and "0" otherwise.
        /// </summary>
        private string CheckFRPTCellIID(string strCon, string strFRPTCell, string LicenseID)
        {
            // 检测参数
            if (string.IsNullOrEmpty(strFRPTCell))
            {

                throw CreateException(M_DTObjectError);
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();

            if (strFRPTCell == "")
            {
                return "0";
            }

            // 2. 反序列化Cell
            var Cell = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            // 3. 检查是否为数值
            if (_Server.IsNumericValueCell(new Guid(Cell.ReportNO), new Guid(Cell.RowNO), new Guid(Cell.ColumnNO)))//是否为数值格
            {
                return "1";
            }

            return "0";
        }
        #endregion

        /// <summary>
        /// Maps the operation to reference updates: Add registers the cells in DTParameters with no
        /// old set, Modify replaces the references in CmdParameters with those in DTParameters, and
        /// Delete removes each reference in DTParameters; any other value does nothing.
        /// </summary>
        public void SetValue(RelationParameters parameters, EMSetValue type)
        {
            switch (type)
            {
                case EMSetValue.Add:
                    SetFRPTUseredIID(parameters.DCParameters, null, parameters.DTParameters, parameters.LicenseID);
                    break;
                case EMSetValue.Delete:
                    // Delete takes a single serialized column set, wrapped in a one-item list to
                    // fit DeleteFRTPUseredIID.
                    List<string> ListOld = new List<string>();
                    ListOld.Add(parameters.DTParameters);
                    DeleteFRTPUseredIID(parameters.DCParameters, ListOld, parameters.LicenseID);
                    break;
                case EMSetValue.Modify:
                    SetFRPTUseredIID(parameters.DCParameters, parameters.CmdParameters, parameters.DTParameters, parameters.LicenseID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Turns the old and new serialized column sets into EReferencedCellData lists and passes
        /// both to SetCellReference in one call. An empty new set returns "0" without touching the
        /// service, even when an old set is given; otherwise the result is "1".
        /// </summary>
        private string SetFRPTUseredIID(string strCon, string strOld, string strNew, string UserID)
        {
            if (string.IsNullOrEmpty(strNew))
            {
                return "0";
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();

            // 2. 构造两个列表，区分新增和删除
            List<EReferencedCellData> ListOld = new List<EReferencedCellData>();
            List<EReferencedCellData> ListNew = new List<EReferencedCellData>();

            // 3. 反序列化
            if (!string.IsNullOrEmpty(strOld))
            {
                FRPTColumns old = SerializerHelper.Deserialize<FRPTColumns>(strOld);
                foreach (FRPTColumn Column in old.Columns)
                {
                    foreach (FRPTCell Cell in Column.Cells)
                    {
                        // Each referenced cell is keyed by its report, column and row GUIDs plus
                        // the cell's own IID, with CalcCache set.
                        EReferencedCellData RC = new EReferencedCellData();
                        RC.ReportInnerID = new Guid(Cell.ReportNO);
                        RC.ColInnerID = new Guid(Cell.ColumnNO);
                        RC.RowInnerID = new Guid(Cell.RowNO);
                        RC.InnerID = Cell.CellIID;
                        RC.CalcCache = true;
                        ListOld.Add(RC);
                    }
                }
            }

            FRPTColumns New = SerializerHelper.Deserialize<FRPTColumns>(strNew);
            foreach (FRPTColumn Column in New.Columns)
            {
                foreach (FRPTCell Cell in Column.Cells)
                {
                    EReferencedCellData RC = new EReferencedCellData();
                    RC.ReportInnerID = new Guid(Cell.ReportNO);
                    RC.ColInnerID = new Guid(Cell.ColumnNO);
                    RC.RowInnerID = new Guid(Cell.RowNO);
                    RC.InnerID = Cell.CellIID;
                    RC.CalcCache = true;
                    ListNew.Add(RC);
                }
            }

            // 4. 设置引用关系
            if (ListOld.Count > 0 || ListNew.Count > 0)
            {
                _Server.SetCellReference(ListOld.ToArray(), ListNew.ToArray());
            }

            return "1";
        }

        /// <summary>
        /// Removes the reference of each cell IID found in every cell of every serialized set in
        /// the list, one service call per cell, so a failure part way leaves earlier removals in
        /// effect. Returns "0" for a null or empty list and "1" otherwise.
        /// </summary>
        private string DeleteFRTPUseredIID(string strCon, List<string> ListOld, string UserID)
        {
            if (ListOld == null || ListOld.Count == 0)
            {
                return "0";
            }

            // 1. 创建FRTP Server
            ReportService _Server = CreateFRPTService();

            // 2. 反序列化
            foreach (string strOld in ListOld)
            {
                FRPTColumns old = SerializerHelper.Deserialize<FRPTColumns>(strOld);
                foreach (FRPTColumn Column in old.Columns)
                {
                    foreach (FRPTCell Cell in Column.Cells)
                    {
                        _Server.RemoveRefrence(Cell.CellIID);
                    }
                }
            }
            return "1";
        }

        /// <summary>
        /// Hands out the instance field instead of building a new service, so all calls on this
        /// object go through one ReportService.
        /// </summary>
        private ReportService CreateFRPTService()
        {
            return _ReportService;
        }

        /// <summary>
        /// Builds the column layout of GetFRPTReportData without rows: the fixed period, department
        /// and location columns, the two department-type columns when that option is on, then one
        /// Decimal column per FRPT column in order. The two layouts are built separately, so they
        /// match only while both lists are kept the same.
        /// </summary>
        private DataTable GetFRPTReportSchema(string strFRPTColumns)
        {
            #region 参数检测
            if (string.IsNullOrEmpty(strFRPTColumns))
            {
                throw CreateException(M_DTObjectError);
            }
            #endregion

            FRPTColumns FRPTColumns = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);
            DataTable dt = new DataTable();
            dt.Columns.Add("FiscalYear", typeof(Int32));
            dt.Columns.Add("FiscalMonth", typeof(Int32));
            dt.Columns.Add("Department", typeof(string));
            dt.Columns.Add("Location", typeof(string));
            dt.Columns.Add("Year", typeof(Int32));
            dt.Columns.Add("Month", typeof(Int32));
            dt.Columns.Add("Period", typeof(String));

            dt.Columns.Add("FiscalPeriod", typeof(String));
            //matchup name
            dt.Columns.Add("DepartmentName", typeof(string));
            dt.Columns.Add("LocationName", typeof(string));
            if (_enableDepartmentType)
            {
                dt.Columns.Add("DepartmentTypeID", typeof(string));
                dt.Columns.Add("DepartmentTypeName", typeof(string));
            }

            foreach (var Column in FRPTColumns.Columns)
            {
                // A ColumnName repeated across columns, or equal to one of the fixed names, makes
                // Add throw a DuplicateNameException.
                dt.Columns.Add(Column.ColumnName, typeof(Decimal));
            }
            return dt;
        }

        /// <summary>
        /// Collects the distinct report GUIDs referenced by any cell, in first-seen order; cells in
        /// reports A, B, A give the list A, B.
        /// </summary>
        private List<Guid> GetAllUseReportList(FRPTColumns cols)
        {
            List<Guid> lstReport = new List<Guid>();
            foreach (FRPTColumn Column in cols.Columns)
            {
                foreach (FRPTCell Cell in Column.Cells)
                {
                    Guid ReportIID = new Guid(Cell.ReportNO);
                    if (!lstReport.Contains(ReportIID))
                    {
                        lstReport.Add(ReportIID);
                    }
                }
            }
            return lstReport;
        }

        /// <summary>
        /// Main data path: deserializes the columns, loads the user's department and location
        /// tables per report, reads the year range and fiscal offset, fetches each column's table
        /// on its own thread, then merges them into one table keyed by fiscal year, fiscal month,
        /// department and location. Finally it applies the row filter and, when department types
        /// are on, drops rows without a department type.
        /// </summary>
        private DataTable GetFRPTReportData(EmbedExtendParamter ExtendParamter, string strFRPTColumns, string UserID)
        {
            #region 参数检测
            if (string.IsNullOrEmpty(strFRPTColumns))
            {
                throw CreateException(M_DTObjectError);
            }
            #endregion

            // 1. 反序列化
            ReportService _FRTPServer = CreateFRPTService();
            FRPTColumns FRPTColumns = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);

            DataTable DT = new DataTable();
            DT.Columns.Add("FiscalYear", typeof(Int32));
            DT.Columns.Add("FiscalMonth", typeof(Int32));
            DT.Columns.Add("Department", typeof(string));
            DT.Columns.Add("Location", typeof(string));

            DT.Columns.Add("Year", typeof(Int32));
            DT.Columns.Add("Month", typeof(Int32));
            DT.Columns.Add("Period", typeof(String));
            DT.Columns.Add("FiscalPeriod", typeof(String));

            DT.Columns.Add("DepartmentName", typeof(string));
            DT.Columns.Add("LocationName", typeof(string));

            // Copied once so the whole build uses the same setting.
            bool enableDepartmentType = _enableDepartmentType;
            if (enableDepartmentType)
            {
                DT.Columns.Add("DepartmentTypeID", typeof(string));
                DT.Columns.Add("DepartmentTypeName", typeof(string));
            }
            // The first four columns form the primary key, so Rows.Find in the merge can look rows
            // up by year, month, department and location; the column tables use the same four-part
            // key in the same order.
            DataColumn[] DC = new DataColumn[4];
            DC[0] = DT.Columns[0];
            DC[1] = DT.Columns[1];
            DC[2] = DT.Columns[2];
            DC[3] = DT.Columns[3];
            DT.PrimaryKey = DC;

            #region 读取部门和地区
            //数据字典
            Dictionary<string, DataTable> ListDT = new Dictionary<string, DataTable>();
            // 读取TP报表中Cell对应的TP部门和TP地区
            Dictionary<Guid, DataTable> DepartDTs = new Dictionary<Guid, DataTable>();
            // DepartDTs and LocationDTs keep each report's own tables for the per-column queries,
            // while DepartDT and LocationDT gather the rows of all reports into one table for
            // filtering and name lookup.
            Dictionary<Guid, DataTable> LocationDTs = new Dictionary<Guid, DataTable>();

            DataTable DepartDT = new DataTable();
            DataTable LocationDT = new DataTable();

            List<Guid> ListUserReportList = GetAllUseReportList(FRPTColumns);

            try
            {
                Int32 I = 0, J = 0;
                foreach (Guid ReportID in ListUserReportList)
                {
                    List<Guid> ListID = new List<Guid>();
                    ListID.Add(ReportID);
                    // The hidden flag is read with a fixed culture string and passed on to the
                    // department and location queries for this report.
                    Int32 isHidden = _FRTPServer.IsHiddenReport(ListID, "en-us");
                    DataTable Dept = _FRTPServer.GetUserDepartments(UserID, isHidden, ReportID.ToString());//各部门权限
                    // Each report is stored once, and its rows are also appended to the combined
                    // department table.
                    if (!DepartDTs.ContainsKey(ReportID))
                    {
                        DepartDTs.Add(ReportID, Dept);
                        if (I == 0)
                        {
                            DepartDT = Dept.Clone();
                            I++;
                        }
                        foreach (DataRow d in Dept.Rows)
                        {
                            // A row that cannot be added, for example one breaking a constraint
                            // that Clone copied from the first report's table, is skipped
                            // silently, so the combined table keeps the first copy of such a row.
                            try
                            {
                                DepartDT.Rows.Add(d.ItemArray);
                            }
                            catch { }

                        }
                    }
                    //查询Cell所在Report地区权限保存进LocationDTs中
                    DataTable Location = _FRTPServer.GetUserLocations(UserID, isHidden, ReportID.ToString());//各地区权限
                    if (!LocationDTs.ContainsKey(ReportID))
                    {
                        LocationDTs.Add(ReportID, Location);
                        if (J == 0)
                        {
                            LocationDT = Location.Clone();
                            J++;
                        }
                        foreach (DataRow d in Location.Rows)
                        {
                            try
                            {
                                LocationDT.Rows.Add(d.ItemArray);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch (System.ServiceModel.EndpointNotFoundException x)
            {
                // Connection failures map to M_FRPTServerError, and any other failure while
                // loading departments or locations maps to M_FRPTGetDeptLocaError, each with the
                // original exception attached.
                throw CreateException(M_FRPTServerError, x);

            }
            catch (System.ServiceModel.ServerTooBusyException k)
            {

                throw CreateException(M_FRPTServerError, k);

            }
            catch (Exception x)
            {
                throw CreateException(M_FRPTGetDeptLocaError, x);
            }
            #endregion

            #region 获取年月偏移
            string strMaxMinYear = "";
            Int32 Offset = 0;
            try
            {
                // The year range comes back as a comma-separated minimum and maximum, and Offset
                // is the shift in months that GetYearMonth later applies to turn fiscal periods
                // into calendar ones.
                strMaxMinYear = _FRTPServer.GetMinAndMaxYear();//逗号分割
                Offset = _FRTPServer.GetFiscalPeriodOffset();
            }
            catch (Exception x)
            {

                throw CreateException(M_FRPTGetYearsError, x);
            }
            #endregion
            // Value columns are added after the key and name columns, in FRPTColumns order,
            // matching the schema built by GetFRPTReportSchema.
            foreach (var Column in FRPTColumns.Columns)
            {
                DT.Columns.Add(Column.ColumnName, typeof(Decimal));
            }

            // FRPTExtendedCommon builds the year-month table from the range and offset and is
            // given the combined department and location tables before GetFilterSQL; the resulting
            // dictionary supplies the Filter string applied at the end.
            FRPTExtendedCommon FCBLC = new FRPTExtendedCommon();
            // 根据Year,Month,Col,得到的查询DT
            DataTable YearMonthDT = FCBLC.GetALLYearMonthData(strMaxMinYear, Offset);
            FCBLC.GetDepartMentDT(DepartDT);
            FCBLC.GetLocationDT(LocationDT);
            Dictionary<string, string> Filter = FCBLC.GetFilterSQL(ExtendParamter.Filters, ExtendParamter.TableFilter
                , ExtendParamter.Pivots, DepartDT, LocationDT);
            // rest counts column threads still running and is decremented atomically as each one
            // ends.
            Int32 rest = FRPTColumns.Columns.Count;

            if (rest > 0)
            {
                Exception Error = null;
                // Signalled either by the first failing thread or by the last thread to finish,
                // whichever happens first.
                ManualResetEvent ResetEvent = new ManualResetEvent(false);

                foreach (var Column in FRPTColumns.Columns)
                {
                    FRPTColumn FRPTCol = Column;
                    // One background thread per column. Each calls GetFRPTColumnData, which holds
                    // the static lock for its whole body, so the column fetches run one after
                    // another even though they are on separate threads.
                    new Thread(delegate()
                    {
                        try
                        {
                            string strTime;
                            DataTable dt = GetFRPTColumnData(_FRTPServer, ExtendParamter, FRPTCol, UserID, out strTime, DepartDTs, LocationDTs, YearMonthDT);
                            // ListDT is shared by all column threads, so each add is made under
                            // its lock.
                            lock (ListDT)
                            {
                                ListDT.Add(FRPTCol.ColumnName, dt);
                            }
                        }
                        catch (Exception x)
                        {
                            // Only the first exception is kept and signals the wait; later ones
                            // are dropped, and the finally block still counts this thread down.
                            if (null == Interlocked.CompareExchange(ref Error, x, null))
                            {
                                ResetEvent.Set();
                            }
                        }
                        finally
                        {
                            // When the counter reaches zero the last thread signals, so the wait
                            // ends once all columns are in even when none failed.
                            if (0 == Interlocked.Decrement(ref rest)) //set signal when last thread done
                            {
                                ResetEvent.Set();
                            }
                        }

                    })
                    { IsBackground = true }.Start();
                }


                // After an early error the wait returns while other column threads may still be
                // running and adding to ListDT.
                ResetEvent.WaitOne(Timeout.Infinite, false);//main thread or pool thread is waiting other managed pool thread. a deadlock may occur when running.

                // An FIException is rethrown as it is; any other failure is replaced by
                // M_FRPTGetDataError without the inner exception.
                if (Error != null)
                {
                    if (Error is FIException)
                    {
                        throw Error;
                    }
                    else
                    {
                        throw CreateException(M_FRPTGetDataError);
                    }
                }
            }


            // Read before the merge; a dictionary without a Filter key throws KeyNotFoundException
            // here.
            String strFliter = Filter["Filter"];

            try
            {
                // The merge works in two passes. The first walks the first column's rows, builds
                // one output row for each, and for every other column looks up the row with the
                // same key, copies its value and deletes that row. The second pass, after
                // AcceptChanges has removed the deleted rows, handles the rows the first column
                // lacked.
                if (ListDT.Count > 0)
                {
                    // Lookups by first-column value, trimmed and lower-cased; a duplicate key
                    // makes ToDictionary throw, which the catch below wraps as
                    // M_FRPTComputerValueError.
                    Dictionary<string, DataRow> dictDepartDT = DepartDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString().Trim().ToLower());
                    Dictionary<string, DataRow> dictLocationDT = LocationDT.Rows.Cast<DataRow>().ToDictionary(r => r[0].ToString().Trim().ToLower());
                    // Department IDs that count as department types, used to decide whether a
                    // department's parent supplies DepartmentTypeID and DepartmentTypeName.
                    List<string> deptTypeList = GetDepartmentType(DepartDT);
                    foreach (DataRow OldDR in ListDT[FRPTColumns.Columns[0].ColumnName].Rows)
                    {
                        DataRow NewDR = DT.NewRow();
                        NewDR["FiscalYear"] = OldDR["Year"];
                        NewDR["FiscalMonth"] = OldDR["Month"];
                        // Pads the month to two digits: "00".Substring of the month's length gives
                        // "0" for month 3 and "" for month 11, so month 3 of year Y gives Y
                        // followed by "03".
                        NewDR["FiscalPeriod"] = OldDR["Year"]?.ToString() + "00".Substring(OldDR["Month"]?.ToString().Length??2) + OldDR["Month"];
                        NewDR["Department"] = OldDR["Department"];
                        NewDR["Location"] = OldDR["Location"];
                        DataRow departmentRecord;
                        // The name comes from the second column of the matching combined
                        // department row; an unmatched department keeps a null name.
                        if (dictDepartDT.TryGetValue(OldDR["Department"].ToString().Trim().ToLower(), out departmentRecord))
                        {
                            NewDR["DepartmentName"] = departmentRecord[1];
                            DataRow departmentTypeRecord;
                            // The department type is taken from the parent row named by PID, only
                            // when the option is on and that parent's ID is in deptTypeList.
                            if (enableDepartmentType && departmentRecord["PID"] != null && departmentRecord["PID"].ToString() != "" && dictDepartDT.TryGetValue(departmentRecord["PID"].ToString().Trim().ToLower(), out departmentTypeRecord)
                                && deptTypeList.Contains(departmentTypeRecord["ID"].ToString().ToLower()))
                            {
                                //部门类型 属性
                                NewDR["DepartmentTypeID"] = departmentTypeRecord[0];
                                NewDR["DepartmentTypeName"] = departmentTypeRecord[1];
                            }
                        }
                        DataRow locationRecord;
                        if (dictLocationDT.TryGetValue(OldDR["Location"].ToString().Trim().ToLower(), out locationRecord))
                        {
                            NewDR["LocationName"] = locationRecord[1];
                        }

                        #region 修改年、月
                        // FiscalYear and FiscalMonth keep the report's values while Year, Month
                        // and Period are shifted back by Offset months.
                        FRPTYearMonth YearMonth = GetYearMonth(int.Parse(OldDR["Year"].ToString()), int.Parse(OldDR["Month"].ToString()), Offset);
                        NewDR["Year"] = YearMonth.FromYear;
                        NewDR["Month"] = YearMonth.FromMonth;
                        NewDR["Period"] = YearMonth.FromYear + "00".Substring(YearMonth.FromMonth.ToString().Length) + YearMonth.FromMonth;
                        #endregion
                        // DBNull values become 0 so the first value column always holds a number
                        // in rows built here.
                        NewDR[FRPTColumns.Columns[0].ColumnName] = OldDR[FRPTColumns.Columns[0].ColumnName] is System.DBNull ? (object)0 : OldDR[FRPTColumns.Columns[0].ColumnName];

                        // 2. 读取其它累计规则信息
                        for (int i = 1; i < FRPTColumns.Columns.Count; i++)
                        {
                            object[] findTheseVals = new object[4];
                            findTheseVals[0] = OldDR["Year"];
                            findTheseVals[1] = OldDR["Month"];
                            findTheseVals[2] = OldDR["Department"];
                            findTheseVals[3] = OldDR["Location"];
                            #region 去除添加触发器对应DT中数据
                            // Find matches the column table's key Year, Month, Department,
                            // Location against the same values from the first column's row.
                            DataRow Tdr = ListDT[FRPTColumns.Columns[i].ColumnName].Rows.Find(findTheseVals);
                            if (Tdr != null)
                            {
                                NewDR[FRPTColumns.Columns[i].ColumnName] = Tdr[FRPTColumns.Columns[i].ColumnName] is System.DBNull ? (object)0 : Tdr[FRPTColumns.Columns[i].ColumnName];
                                // Deleting the matched row keeps it out of the second pass, which
                                // only deals with rows the first column lacked.
                                Tdr.Delete();
                            }
                            else
                            {
                                // With no matching row the value is set to 0.
                                if (NewDR[FRPTColumns.Columns[i].ColumnName] is System.DBNull)
                                {
                                    NewDR[FRPTColumns.Columns[i].ColumnName] = 0;
                                }

                            }
                            #endregion


                        }
                        DT.Rows.Add(NewDR);


                    }//Foreach (DataRow OldDR IN OldDT.Rows)
                    // Commits the new rows; in the column tables AcceptChanges then removes the
                    // rows marked deleted, leaving only the unmatched ones.
                    DT.AcceptChanges();

                    foreach (var Column in FRPTColumns.Columns)
                    {
                        ListDT[Column.ColumnName].AcceptChanges();//
                    }

                    for (int i = 1; i < FRPTColumns.Columns.Count; i++)
                    {

                        // Each remaining row either fills a row added earlier in this pass by
                        // another column or starts a new row.
                        foreach (DataRow OldDR in ListDT[FRPTColumns.Columns[i].ColumnName].Rows)
                        {
                            object[] findTheseVals = new object[4];
                            findTheseVals[0] = OldDR["Year"];
                            findTheseVals[1] = OldDR["Month"];
                            findTheseVals[2] = OldDR["Department"];
                            findTheseVals[3] = OldDR["Location"];
                            // DT's key is FiscalYear, FiscalMonth, Department, Location, and those
                            // hold the raw report year and month, so the same key values find rows
                            // across the tables.
                            DataRow dr = DT.Rows.Find(findTheseVals);
                            if (dr != null)
                            {
                                dr[FRPTColumns.Columns[i].ColumnName] = OldDR[FRPTColumns.Columns[i].ColumnName] is System.DBNull ? (object)0 : OldDR[FRPTColumns.Columns[i].ColumnName];
                            }
                            else
                            {
                                dr = DT.NewRow();
                                // The first column has no row for this key, so its value is 0;
                                // other value columns of a row created here stay DBNull unless a
                                // later column fills them.
                                dr[FRPTColumns.Columns[0].ColumnName] = 0;

                                dr["FiscalYear"] = OldDR["Year"];
                                dr["FiscalMonth"] = OldDR["Month"];
                                dr["FiscalPeriod"] = OldDR["Year"]?.ToString() + "00".Substring(OldDR["Month"]?.ToString().Length??2) + OldDR["Month"];
                                dr["Department"] = OldDR["Department"];
                                dr["Location"] = OldDR["Location"];
                                DataRow departmentRecord;
                                if (dictDepartDT.TryGetValue(OldDR["Department"].ToString().Trim().ToLower(), out departmentRecord))
                                {
                                    dr["DepartmentName"] = departmentRecord[1];
                                    DataRow departmentTypeRecord;
                                    if (enableDepartmentType && departmentRecord["PID"] != null && departmentRecord["PID"].ToString() != "" && dictDepartDT.TryGetValue(departmentRecord["PID"].ToString().Trim().ToLower(), out departmentTypeRecord)
                                        && deptTypeList.Contains(departmentTypeRecord["ID"].ToString().ToLower()))
                                    {
                                        //部门类型 属性
                                        dr["DepartmentTypeID"] = departmentTypeRecord[0];
                                        dr["DepartmentTypeName"] = departmentTypeRecord[1];
                                    }
                                }
                                DataRow locationRecord;
                                if (dictLocationDT.TryGetValue(OldDR["Location"].ToString().Trim().ToLower(), out locationRecord))
                                {
                                    dr["LocationName"] = locationRecord[1];
                                }

                                #region 修改年、月
                                FRPTYearMonth YearMonth = GetYearMonth(int.Parse(OldDR["Year"].ToString()), int.Parse(OldDR["Month"].ToString()), Offset);
                                dr["Year"] = YearMonth.FromYear;
                                dr["Month"] = YearMonth.FromMonth;
                                dr["Period"] = YearMonth.FromYear + "00".Substring(YearMonth.FromMonth.ToString().Length) + YearMonth.FromMonth;
                                #endregion
                                dr[FRPTColumns.Columns[i].ColumnName] = OldDR[FRPTColumns.Columns[i].ColumnName] is System.DBNull ? (object)0 : OldDR[FRPTColumns.Columns[i].ColumnName];

                                DT.Rows.Add(dr);
                            }

                        }

                    }


                    DT.AcceptChanges();
                    foreach (var Column in FRPTColumns.Columns)
                    {
                        ListDT[Column.ColumnName].AcceptChanges();
                    }
                } // end if(ListDT.Count > 0)
            }
            catch (Exception x)
            {
                // Any failure in the merge, including a Year or Month that fails int.Parse, is
                // wrapped as M_FRPTComputerValueError.
                throw CreateException(M_FRPTComputerValueError, x);
            }

            //外部不能为null
            DT.DefaultView.RowFilter = strFliter;
            // ToTable copies only the rows the filter keeps into a new table, which replaces DT.
            DT = DT.DefaultView.ToTable();
            // The service's as-of time travels with the returned table as the RefreshTime extended
            // property.
            DT.ExtendedProperties["RefreshTime"] = _FRTPServer.GetAsOfDatetime();
            if (_enableDepartmentType)
            {
                // Finds the position of the first column whose lower-cased name contains
                // departmenttypeid.
                int deptTypeid = -1;
                foreach (DataColumn col in DT.Columns)
                {
                    deptTypeid++;
                    if (col.ColumnName.ToLower().Contains("departmenttypeid"))
                    {
                        break;
                    }
                }
                if (deptTypeid >= 0)
                {
                    // Walks backwards so RemoveAt does not shift rows not yet checked; a DBNull
                    // value prints as an empty string, so such rows are removed too.
                    for (int dr = DT.Rows.Count - 1; dr >= 0; dr--)
                    {
                        if (DT.Rows[dr][deptTypeid] == null || string.IsNullOrEmpty(DT.Rows[dr][deptTypeid].ToString().Trim()))
                        {
                            DT.Rows.RemoveAt(dr);
                        }
                    }
                }

            }
            return DT;
        }

        /// <summary>
        /// Reads each row of a year-month table into an FRPTYearMonth, with the fiscal year and
        /// month as From and the calendar year and month as To.
        /// </summary>
        private List<FRPTYearMonth> GetPivotAllYearMonth(DataTable YearMonthD)
        {
            List<FRPTYearMonth> lstFYM = new List<FRPTYearMonth>();
            foreach (DataRow dr in YearMonthD.Rows)
            {
                FRPTYearMonth fym = new FRPTYearMonth();
                fym.FromYear = Int32.Parse(dr["FiscalYear"].ToString());
                fym.FromMonth = Int32.Parse(dr["FiscalMonth"].ToString());
                fym.ToYear = Int32.Parse(dr["Year"].ToString());
                fym.ToMonth = Int32.Parse(dr["Month"].ToString());
                lstFYM.Add(fym);
            }
            return lstFYM;
        }

        /// <summary>
        /// Cross product of the filtered end-level departments and locations, locations in the
        /// outer loop and departments in the inner, so 2 locations and 3 departments give 6 pairs.
        /// GetFilterDatatable leaves its filter on each table's DefaultView, so it stays on the
        /// tables passed in.
        /// </summary>
        private List<FRPTDeptLoca> GetPivotAllDeptLoca(DataTable DDT, DataTable LDT, string strDeptFilter, string strLocFilter)
        {
            List<FRPTDeptLoca> lstFDL = new List<FRPTDeptLoca>();

            GetFilterDatatable(DDT, strDeptFilter);
            DataTable NewDDT = DDT.DefaultView.ToTable();

            GetFilterDatatable(LDT, strLocFilter);
            foreach (DataRow drL in LDT.DefaultView.ToTable().Rows)
            {
                foreach (DataRow drD in NewDDT.Rows)
                {
                    FRPTDeptLoca fdl = new FRPTDeptLoca();
                    fdl.Department = drD[0].ToString();
                    fdl.Location = drL[0].ToString();
                    lstFDL.Add(fdl);
                }
            }
            return lstFDL;
        }

        /// <summary>
        /// Filters and sorts the year-month table with the year filter, then pairs every period
        /// with every department-location pair; 12 periods and 6 pairs give 72 query parameters.
        /// The year filter and sort stay set on YearMonthDT's DefaultView.
        /// </summary>
        private List<ReportQueryParam> GetPivotAllData(DataTable DepartDT, DataTable LocationDT, DataTable YearMonthDT, Dictionary<string, string> lstFilter)
        {
            List<ReportQueryParam> lstQP = new List<ReportQueryParam>();

            YearMonthDT.DefaultView.RowFilter = lstFilter["year"];
            YearMonthDT.DefaultView.Sort = "FiscalPeriod asc";

            List<FRPTYearMonth> lstYM = GetPivotAllYearMonth(YearMonthDT.DefaultView.ToTable());
            List<FRPTDeptLoca> lstDL = GetPivotAllDeptLoca(DepartDT, LocationDT, lstFilter["dept"], lstFilter["loca"]);

            foreach (FRPTYearMonth fym in lstYM)
            {
                foreach (FRPTDeptLoca fdl in lstDL)
                {
                    ReportQueryParam QP = new ReportQueryParam();
                    QP.FromYear = fym.FromYear;
                    QP.FromMonth = fym.FromMonth;
                    QP.ToYear = fym.ToYear;
                    QP.ToMonth = fym.ToMonth;
                    QP.Location = fdl.Location;
                    QP.Department = fdl.Department;

                    lstQP.Add(QP);
                }
            }
            return lstQP;
        }
        /// <summary>
        /// Builds a DataView filter string from the filters, skipping the period, department and
        /// location fields, and joins the parts with and; a null array gives an empty string.
        /// </summary>
        private string GetOtherFilter(ExtendFilter[] filters)
        {
            string result = "";
            if (filters == null)
            {
                return result;
            }
            foreach (var w in filters)
            {
                if (!IsTheFIFRSSpecialField(w.ColumnName))//对year,month..使用了report的年月，不需要在filter中在过滤
                {

                    if (string.Equals(w.OperatorString, "is null", System.StringComparison.OrdinalIgnoreCase))
                    {
                        result = CombineTempFiltr(result, w.ColumnName + " is null ");
                    }
                    else if (string.Equals(w.OperatorString, "is not null", System.StringComparison.OrdinalIgnoreCase))
                    {
                        result = CombineTempFiltr(result, w.ColumnName + "  is not null ");
                    }
                    else if (string.Equals(w.OperatorString, "between", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(w.FilterValue))
                        {
                            result = CombineTempFiltr(result, w.ColumnName + " = " + Guid.NewGuid().ToString());
                        }
                        else
                        {
                            // The appended comma makes sure the split has a second part; for
                            // column c and value "1,10" the parts are "1", "10" and "", giving "(c
                            // >= 1 and c <= 10)".
                            string[] v = (w.FilterValue + ",").Split(',');
                            string tmp = "(" + w.ColumnName + " >= " + v[0] + " and " + w.ColumnName + " <= " + v[1] + ")";
                            result = CombineTempFiltr(result, tmp);
                        }

                    }
                    else if (string.Equals(w.OperatorString, "in", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // The value list goes inside parentheses as given, so it must already be
                        // written in DataView filter syntax.
                        result = CombineTempFiltr(result,
                                                w.ColumnName + " " + w.OperatorString + " (" + w.FilterValue + ")");
                    }
                    else
                    {
                        // Any other operator is placed between the column and the value as given.
                        result = CombineTempFiltr(result,
                                                 w.ColumnName + " " + w.OperatorString + " " + w.FilterValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True for the fixed period, department, location and branch column names, compared after
        /// trimming and lower-casing; null or empty is false.
        /// </summary>
        private bool IsTheFIFRSSpecialField(string column)
        {
            bool result = false;
            if (string.IsNullOrEmpty(column))
            {
                return false;
            }
            switch (column.Trim().ToLower())
            {
                case "year":
                case "fiscalyear":
                case "department":
                case "month":
                case "fiscalmonth":
                case "departmentname":
                case "departmenttypeid":
                case "departmenttypename":
                case "period":
                case "branch":
                case "fiscalperiod":
                case "locationname":
                case "location":
                    result = true;
                    break;
            }
            return result;

        }

        /// <summary>
        /// Appends a condition with and, or returns it alone when the current string is empty; for
        /// "a" and "b" the result is "a and b".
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
        /// Returns the lower-cased IDs of rows whose PID is empty or whose IsLinkedID is false; a
        /// null table or one without ID or PID columns gives an empty list.
        /// </summary>
        private static List<string> GetDepartmentType(DataTable depDT)
        {
            var deptTypeList = new List<string>();
            if (depDT == null || !depDT.Columns.Contains("ID") || !depDT.Columns.Contains("PID"))
            {
                return deptTypeList;
            }

            deptTypeList = depDT.AsEnumerable().Select(dr =>
            {
                // With short-circuit evaluation, IsLinkedID is read only for rows that have a PID.
                if (dr["PID"] == null || string.IsNullOrEmpty(dr["PID"].ToString().Trim()) || !Convert.ToBoolean(dr["IsLinkedID"]))
                {
                    return dr["ID"].ToString().ToLower();
                }
                return null;
            }
            ).Where(it => it != null).ToList();
            return deptTypeList;

        }
        /// <summary>
        /// 获得报表单列数据
        /// </summary>
        /// <param name="_Server"></param>
        /// <param name="ExtendParamter"></param>
        /// <param name="Fcol"></param>
        /// <param name="UserID"></param>
        /// <param name="strTime"></param>
        /// <param name="deps"></param>
        /// <param name="locs"></param>
        /// <param name="YearMonthDT"></param>
        /// <returns></returns>
        private DataTable GetFRPTColumnData(ReportService _Server, EmbedExtendParamter ExtendParamter, FRPTColumn Fcol, string UserID, out string strTime, Dictionary<Guid, DataTable> deps, Dictionary<Guid, DataTable> locs, DataTable YearMonthDT)
        {
            // The whole build runs under the static lock, so the shared department, location and
            // year-month tables, whose DefaultView filters are changed below, are used by one
            // column at a time.
            lock (lockObj)
            {
                // 1. 读取数据
                DataTable DT = new DataTable();
                // The per-column table has Year, Month, Department, Location as its key, a string
                // column named after the FRPT column for the formula result, and one Decimal
                // column per cell named FRPTCell plus the cell name.
                DT.Columns.Add("Year", typeof(Int32));
                DT.Columns.Add("Month", typeof(Int32));
                DT.Columns.Add("Department", typeof(string));
                DT.Columns.Add("Location", typeof(string));
                DT.Columns.Add(Fcol.ColumnName, typeof(string));

                foreach (FRPTCell Cell in Fcol.Cells)
                {
                    DT.Columns.Add("FRPTCell" + Cell.CellName, typeof(Decimal));
                }
                DataColumn[] DC2 = new DataColumn[4];
                DC2[0] = DT.Columns[0];
                DC2[1] = DT.Columns[1];
                DC2[2] = DT.Columns[2];
                DC2[3] = DT.Columns[3];
                DT.PrimaryKey = DC2;

                foreach (FRPTCell Cell in Fcol.Cells)
                {
                    // Uses the department and location tables of the cell's own report; their
                    // filters and the query parameters are rebuilt for each cell.
                    DataTable Depart = deps[new Guid(Cell.ReportNO)];
                    DataTable Location = locs[new Guid(Cell.ReportNO)];
                    FRPTExtendedCommon FCBLC = new FRPTExtendedCommon();
                    FCBLC.GetDepartMentDT(Depart);
                    FCBLC.GetLocationDT(Location);
                    Dictionary<string, string> Filter = FCBLC.GetFilterSQL(ExtendParamter.Filters, ExtendParamter.TableFilter
                        , ExtendParamter.Pivots, Depart, Location);
                    // QP is null when the filters leave no period, department or location, and
                    // GetFRYPYearParam then returns an empty list, so the cell gets no values.
                    ReportQueryParam QP = GetReportQueryParam(Depart, Location, YearMonthDT, UserID, Filter);
                    List<FRPTYearParam> ListYP = GetFRYPYearParam(QP);
                    foreach (FRPTYearParam YP in ListYP)
                    {
                        FRPTReportCellData CellData = _Server.GetReportData(new Guid(Cell.ReportNO), new Guid(Cell.RowNO), new Guid(Cell.ColumnNO), QP);
                        // Error code 0 stores the returned table; codes 1 to 7 map to specific
                        // messages and any other code to M_FRPTGetDataError, and each of these
                        // throws abort the whole column.
                        switch (CellData.ErrorCode)
                        {
                            case 0:
                                YP.FRPTDT = CellData.CellData;
                                break;
                            case 1:
                            case 2:
                                throw CreateException(M_UserNotRight);
                            case 3:
                                throw CreateException(M_NotSupportMutilDept);
                            case 4:
                                throw CreateException(M_NotSupportMutilLoca);
                            case 5:
                                throw CreateException(M_ReportNotExists);
                            case 6:
                                throw CreateException(M_ComputerError);
                            case 7:
                                throw CreateException(M_ParamsError);
                            default:
                                throw CreateException(M_FRPTGetDataError);
                        }

                    }
                    foreach (FRPTYearParam YP in ListYP)
                    {
                        DataTable ExistingTable = YP.FRPTDT;
                        if (ExistingTable != null)
                        {
                            // Clearing the filter makes the view cover every returned row.
                            ExistingTable.DefaultView.RowFilter = "";
                            for (Int32 Index = 0; Index < ExistingTable.DefaultView.Count; Index++)
                            {
                                DataRow ExistRow = ExistingTable.DefaultView[Index].Row;
                                object[] findTheseVals = new object[4];
                                findTheseVals[0] = ExistRow["Year"];
                                findTheseVals[1] = ExistRow["Month"];
                                findTheseVals[2] = ExistRow["Department"];
                                findTheseVals[3] = ExistRow["Location"];
                                // Rows are matched on the four-part key, so later cells fill the
                                // same row; when one key appears more than once, the last value
                                // written wins, and a new row leaves its other cell columns
                                // DBNull.
                                DataRow dr = DT.Rows.Find(findTheseVals);
                                if (dr != null)
                                {
                                    dr["FRPTCell" + Cell.CellName] = ExistRow["FVALUE"];
                                }
                                else
                                {
                                    dr = DT.NewRow();
                                    dr["Year"] = ExistRow["Year"];
                                    dr["Month"] = ExistRow["Month"];
                                    dr["Department"] = ExistRow["Department"];
                                    dr["Location"] = ExistRow["Location"];
                                    dr["FRPTCell" + Cell.CellName] = ExistRow["FVALUE"];
                                    DT.Rows.Add(dr);
                                }

                            }
                        }//end if

                    }// end for(YP...)



                }//end for Cell
                // A blank formula leaves the result column DBNull for every row, which the merge
                // later turns into 0.
                if (Fcol.Formula.Trim() != "")
                {
                    List<string> lstFormula = GetFormulaList(Fcol.Formula);

                    foreach (DataRow Row in DT.Rows)
                    {
                        // Each row works on its own copy of the tokens so cell names are replaced
                        // afresh for every row.
                        List<string> tmpList = lstFormula.ToList();
                        foreach (FRPTCell Cell in Fcol.Cells)
                        {
                            // Empty cells, including DBNull, which prints as an empty string, are
                            // treated as 0.
                            string cellVal = "0";
                            if (Row["FRPTCell" + Cell.CellName] != null && Row["FRPTCell" + Cell.CellName].ToString() != "")
                            {
                                cellVal = Row["FRPTCell" + Cell.CellName].ToString();
                            }
                            ReplaceFormulaList(tmpList, Cell.CellName, cellVal);
                        }

                        // If the expression fails, a compute error is raised for the column.
                        try
                        {
                            string strExp = string.Join("", tmpList.ToArray());
                            decimal dcVal = GetExpressionValue(strExp);
                            // The decimal result is stored as text in the string result column and
                            // converted when copied into the merged table's Decimal column.
                            Row[Fcol.ColumnName] = dcVal.ToString();

                        }
                        catch (Exception x)
                        {
                            throw CreateException(M_FRPTComputerValueError, x);
                        }

                    }

                }
                strTime = "";
                return DT;
            }
        }

        /// <summary>
        /// Replaces every token equal to the cell name, ignoring case, with the value, or with "0"
        /// when the value is empty. Tokens must match whole, so a token " A" with a space does not
        /// match "A".
        /// </summary>
        private void ReplaceFormulaList(List<string> lstFormula, string strChar, string strValue)
        {
            string strNew = "0";
            if (!string.IsNullOrEmpty(strValue))
            {
                strNew = strValue;
            }
            for (Int32 i = 0; i < lstFormula.Count; i++)
            {
                if (string.Compare(lstFormula[i], strChar, System.StringComparison.OrdinalIgnoreCase) == 0)
                {
                    lstFormula[i] = strNew;
                }
            }

        }
        /// <summary>
        /// Splits a formula on + and then on -, keeping the operators as their own tokens: "A+B-C"
        /// becomes "A", "+", "B", "-", "C". Other characters, spaces included, stay inside the
        /// tokens, so "A*B" remains one token; a null or empty formula gives an empty list.
        /// </summary>
        private List<string> GetFormulaList(string strFormula)
        {
            List<string> lstFormula = new List<string>();
            if (!string.IsNullOrEmpty(strFormula))
            {
                var lstAdd = strFormula.Split('+').ToList();
                for (Int32 i = 0; i < lstAdd.Count; i++)
                {
                    var lstDot = lstAdd[i].Split('-').ToList();
                    if (lstDot.Count > 0)
                    {
                        for (Int32 j = 0; j < lstDot.Count; j++)
                        {
                            lstFormula.Add(lstDot[j]);
                            if (j < lstDot.Count - 1)
                            {
                                lstFormula.Add("-");
                            }
                        }
                    }
                    if (i < lstAdd.Count - 1)
                    {
                        lstFormula.Add("+");
                    }
                }
            }
            return lstFormula;
        }
        /// <summary>
        /// Shifts a year and month back by Offset months with DateTime.AddMonths; with Offset 3,
        /// month 2 of year Y becomes month 11 of year Y-1, and a negative Offset moves forward. A
        /// month outside 1 to 12 throws from the DateTime constructor.
        /// </summary>
        private FRPTYearMonth GetYearMonth(int Y, int M, int Offset)
        {
            #region 计算年月偏移
            DateTime D = new DateTime(Y, M, 1);
            D = D.AddMonths(-Offset);
            FRPTYearMonth YM = new FRPTYearMonth();
            YM.FromYear = D.Year;
            YM.FromMonth = D.Month;
            return YM;

            #endregion
        }
        /// <summary>
        /// Evaluates an arithmetic expression through DataColumn.Expression on a one-row table with
        /// a single Decimal column; for "10+5-0" the row's value is 15. An invalid expression
        /// throws, which GetFRPTColumnData wraps as M_FRPTComputerValueError.
        /// </summary>
        private decimal GetExpressionValue(string strExp)
        {
            DataTable DT = new DataTable();
            DataColumn DC = new DataColumn("F1", typeof(Decimal));
            DT.Columns.Add(DC);
            DataRow DR = DT.NewRow();
            DT.Rows.Add(DR);
            DT.Columns[0].Expression = strExp;
            if (DT.Rows[0][0] == null)
                return Convert.ToDecimal(0);
            return Convert.ToDecimal(DT.Rows[0][0]);
        }
        /// <summary>
        /// Splits a query's year range into spans of at most five years; a null query gives an
        /// empty list and a range where FromYear + 5 &gt;= ToYear stays one span. Otherwise spans
        /// start every five years from FromYear; the first keeps the original start month, later
        /// ones start in month 1, each ends in month 12 of its fifth year, and the last ends at the
        /// original end. FromYear Y and ToYear Y+12 give Y to Y+4, Y+5 to Y+9 and Y+10 to Y+12.
        /// </summary>
        private List<FRPTYearParam> GetFRYPYearParam(ReportQueryParam QP)
        {
            if (null == QP)
            {
                return new List<FRPTYearParam>();
            }
            List<FRPTYearParam> ListYP = new List<FRPTYearParam>();
            if ((QP.FromYear + 5) >= QP.ToYear)
            {
                FRPTYearParam Tmp = new FRPTYearParam();
                Tmp.QueryParam = QP;
                ListYP.Add(Tmp);
            }
            else
            {
                Int32 Tmp = QP.FromYear;
                Int32 Index = 0;
                while (Tmp <= QP.ToYear)
                {
                    FRPTYearParam Param = new FRPTYearParam();
                    Param.QueryParam = new ReportQueryParam();

                    if (Index == 0)
                    {
                        Param.QueryParam.FromMonth = QP.FromMonth;
                        Param.QueryParam.FromYear = QP.FromYear;
                    }
                    else
                    {
                        Param.QueryParam.FromMonth = 1;
                        Param.QueryParam.FromYear = Tmp;
                    }

                    if ((Tmp + 4) >= QP.ToYear)
                    {
                        Param.QueryParam.ToMonth = QP.ToMonth;
                        Param.QueryParam.ToYear = QP.ToYear;
                    }
                    else
                    {
                        Param.QueryParam.ToMonth = 12;
                        Param.QueryParam.ToYear = Tmp + 4;
                    }
                    Param.QueryParam.Department = QP.Department;
                    Param.QueryParam.Location = QP.Location;
                    Param.QueryParam.UserID = QP.UserID;
                    ListYP.Add(Param);
                    Tmp = Tmp + 5;
                    Index++;
                }
            }
            return ListYP;
        }
        /// <summary>
        /// Builds one row per month from the minimum to the maximum year of a "min,max" string,
        /// holding the fiscal year, month and zero-padded period plus the calendar values shifted
        /// back by Offset months; with Offset 3, fiscal month 1 of year Y maps to month 10 of year
        /// Y-1. A string with no comma or a non-numeric part throws.
        /// </summary>
        private DataTable GetALLYearMonthData(string strMaxMinYear, int Offset)
        {
            DataTable YearMonthDT = new DataTable();
            YearMonthDT.Columns.Add("FiscalYear", typeof(Int32));
            YearMonthDT.Columns.Add("FiscalMonth", typeof(Int32));
            YearMonthDT.Columns.Add("FiscalPeriod", typeof(String));
            YearMonthDT.Columns.Add("Year", typeof(Int32));
            YearMonthDT.Columns.Add("Month", typeof(Int32));
            YearMonthDT.Columns.Add("Period", typeof(String));

            int MinYear = Int32.Parse(strMaxMinYear.Substring(0, strMaxMinYear.IndexOf(",")));
            int MaxYear = Int32.Parse(strMaxMinYear.Substring(strMaxMinYear.IndexOf(",") + 1));
            for (int Y = MinYear; Y <= MaxYear; Y++)
            {
                for (int M = 1; M <= 12; M++)
                {
                    DataRow NewDR = YearMonthDT.NewRow();
                    NewDR["FiscalYear"] = Y;
                    NewDR["FiscalMonth"] = M;
                    NewDR["FiscalPeriod"] = Y + "00".Substring(M.ToString().Length) + M;
                    if (Offset != 0)
                    {
                        DateTime D = new DateTime(Y, M, 1);
                        D = D.AddMonths(-Offset);
                        NewDR["Year"] = D.Year;
                        NewDR["Month"] = D.Month;
                        NewDR["Period"] = D.Year + "00".Substring(D.Month.ToString().Length) + D.Month;
                    }
                    else
                    {
                        NewDR["Year"] = Y;
                        NewDR["Month"] = M;
                        NewDR["Period"] = NewDR["FiscalPeriod"];
                    }
                    YearMonthDT.Rows.Add(NewDR);
                }
            }
            YearMonthDT.AcceptChanges();
            return YearMonthDT;
        }
        /// <summary>
        /// Builds one query for all filtered departments and locations over the whole filtered year
        /// span. Locations get the filter as given, while departments go through
        /// GetFilterDatatable, which also keeps only end-level rows; the first-column IDs of each
        /// are joined with commas. The span runs from month 1 of the first fiscal year to month 12
        /// of the last in the sorted view, and null is returned when no year, department or
        /// location rows remain.
        /// </summary>
        private ReportQueryParam GetReportQueryParam(DataTable DeptDT, DataTable LocaDT, DataTable YearMonthDT, string UserID, Dictionary<string, string> lstFilter)
        {
            ReportQueryParam QP = null;
            LocaDT.DefaultView.RowFilter = lstFilter["loca"];
            YearMonthDT.DefaultView.RowFilter = lstFilter["year"];
            YearMonthDT.DefaultView.Sort = "FiscalPeriod asc";

            GetFilterDatatable(DeptDT, lstFilter["dept"]);

            String DeAdd = null, LoAdd = null;
            if (DeptDT.DefaultView.Count > 0 && LocaDT.DefaultView.Count > 0)
            {
                DeAdd = string.Join(",", DeptDT.DefaultView.Cast<DataRowView>().Select(rv => rv.Row).Select(r => r[0].ToString()).ToArray());
                if (string.IsNullOrEmpty(DeAdd))
                {
                    DeAdd = null;
                }
                LoAdd = string.Join(",", LocaDT.DefaultView.Cast<DataRowView>().Select(rv => rv.Row).Select(r => r[0].ToString()).ToArray());
                if (string.IsNullOrEmpty(LoAdd))
                {
                    LoAdd = null;
                }
            }
            
            if (YearMonthDT.DefaultView.Count > 0 && DeAdd != null && LoAdd != null)
            {
                QP = new ReportQueryParam();
                QP.FromYear = Int32.Parse(YearMonthDT.DefaultView[0]["FiscalYear"].ToString());
                QP.FromMonth = 1;
                QP.ToYear = Convert.ToInt32(YearMonthDT.DefaultView[YearMonthDT.DefaultView.Count - 1]["FiscalYear"].ToString());
                QP.ToMonth = 12;
                QP.Location = LoAdd;
                QP.Department = DeAdd;

                QP.UserID = UserID;
            }

            return QP;
        }

        /// <summary>
        /// Clears the filter, runs ProcessEndLevel on the table, then restricts the view to rows
        /// with IsEnd true, combined with the given filter when there is one; filter "X" becomes "X
        /// and (IsEnd =true)". A null table is left alone.
        /// </summary>
        private static void GetFilterDatatable(DataTable dt, string strFilter)
        {
            lock (lockObj)
            {
                if (dt == null) return;
                dt.DefaultView.RowFilter = "";
                new FRPTExtendedCommon().ProcessEndLevel(dt);
                //查询和缓存中 部门DT \地区 DT中过滤无用的尾层行
                if (!string.IsNullOrEmpty(strFilter))
                {
                    dt.DefaultView.RowFilter = strFilter + " and (IsEnd =true)";
                }
                else
                {
                    dt.DefaultView.RowFilter = "IsEnd =true";
                }
            }
        }

        /// <summary>
        /// Read once from FICParams when the instance is created, so a later change to that setting
        /// does not reach an existing instance.
        /// </summary>
        private readonly bool _enableDepartmentType = FICParams.EnableDepartmentType;
    }
}
