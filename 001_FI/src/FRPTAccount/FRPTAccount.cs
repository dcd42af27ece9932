/*
 * Serves an extended data source built on financial report definitions. Catalogue queries list
 * reports, rows and columns as serialized lists. GetExpectResult handles cell lookups and checks,
 * SetValue keeps cell references up to date, and two methods return the schema and contents of a
 * table keyed by department and location. All report-service work goes through one shared
 * ReportService instance. The nested DSContext parses the column definition, reads cell settings
 * and account ranges from the FRPT database, and takes today, month and year amounts from GL
 * transactions in the EQP database or from the report service, summing them per department and
 * location. Each definition column becomes three decimal output columns, computed through a
 * DataTable expression built from its row formula, and the table is then filtered;
 * GetExternalDataTableSchema must produce the same column layout.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Text;
using System.Web;
using FI.FIC;
using FI.FIC.DataProviders.DataTableProvider.Extended;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.FRPTPeriodDataTable;
using FI.FIC.FrsCalculator;
using DailySalesDataTable;
using System.IO;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
namespace FRPTAccount
{
    /// <summary>
    /// Host-facing entry points. Public methods take RelationParameters and return serialized
    /// strings or DataTables; the error codes used with ExtendExceptionHelper.CreateException come
    /// from the base class.
    /// </summary>
    public class FRPTAccount : ExtendExceptionHelper
    {
        /// <summary>
        /// The one report-service object for this instance. CreateFRPTService hands it out, so
        /// DSContext instances built from this object share it as well.
        /// </summary>
        private readonly FI.FIC.FrsCalculator.ReportService _ReportService = new FI.FIC.FrsCalculator.ReportService();
        /// <summary>
        /// Fallback language for localized names when the requested language has no translation
        /// row.
        /// </summary>
        private const string defaultLanguageCode = "en-us";
        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal. Null stays null,
        /// and string.Format or concatenation then renders it as an empty string.
        /// </summary>
        private static string QuoteSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Lists every report whose RptType is 0 as an ID and a localized name, sorted by the name
        /// that was resolved.
        /// </summary>
        public String GetReport(RelationParameters parameter)
        {
            // The parameterless DSContext opens no connection by itself. Disposing it only
            // releases databases that were opened lazily, and nothing here opens one.
            using(var ds = new DSContext())
            {
                var ret = new DailySalesReportList();
                // The name falls back from the requested language, to en-us, to the untranslated
                // TableName in Tables, through the two left joins and the nested isnull.
                var sql =
                    string.Format(@"select t.InnerID,isnull(isnull(tl.[TableName],tll.[TableName]),t.[TableName]) as TableName from Tables t 
                                left join Tables_LGRes tl on t.InnerID = tl.RptInnerID and tl.LGID = '{0}'
                                left join Tables_LGRes tll on t.InnerID = tll.RptInnerID and tll.LGID = '{1}' where t.RptType=0 order by TableName", QuoteSql(parameter.LanguageCode), defaultLanguageCode);
                foreach (DataRow dataRow in _ReportService.GetFRPTDataTableWithSql(sql).Rows)
                {
                    var any = new DailySalesReport();
                    // Column 0 is InnerID and column 1 is the resolved name, in the order selected
                    // above.
                    any.IID = dataRow[0].ToString();
                    any.ReportName = dataRow[1].ToString();
                    ret.Reports.Add(any);
                }

                // A query with no rows still serializes an empty list.
                return SerializerHelper.Serialize<DailySalesReportList>(ret);
            }
        }
        /// <summary>
        /// Lists rows of type 1 for the report whose InnerID arrives in CmdParameters, ordered by
        /// OrderIndex. Descriptions are localized with the same fallback as GetReport.
        /// </summary>
        public String GetReportRows(RelationParameters parameter)
        {
            using (var ds = new DSContext())
            {
                var ret = new DailySalesRowColList();
                var sql =
                    string.Format(@"select t.InnerID, t.OrderIndex, isnull(isnull(tl.Description,tll.Description),t.Description) as Description, RowType from TableRows t 
                                                left join TableRows_LGRes tl on t.InnerID = tl.RptInnerID and tl.LGID = '{1}' 
                                                left join TableRows_LGRes tll on t.InnerID = tll.RptInnerID and tll.LGID = '{2}' where t.RptInnerID='{0}' and t.RowType=1 order by t.OrderIndex
                                                ", QuoteSql(parameter.CmdParameters), QuoteSql(parameter.LanguageCode), defaultLanguageCode);
                foreach (DataRow dataRow in _ReportService.GetFRPTDataTableWithSql(sql).Rows)
                {
                    var any = new DailySalesRowCol();
                    any.IID = dataRow[0].ToString();
                    // Name and OrderIndex are both read from the OrderIndex column, so a row with
                    // OrderIndex 3 gets Name "3".
                    any.Name = dataRow[1].ToString();
                    any.OrderIndex = Convert.ToInt32(dataRow[1]);
                    any.Description = dataRow[2].ToString();
                    // RowType is converted through its text form, so a DBNull value becomes an
                    // empty string and throws FormatException.
                    any.Type = Convert.ToInt32(dataRow[3].ToString());
                    ret.RCs.Add(any);
                }

                return SerializerHelper.Serialize<DailySalesRowColList>(ret);
            }
        }
        /// <summary>
        /// Lists columns of type 1 or 2 for the report in CmdParameters, ordered by OrderIndex.
        /// Each column's Name is a letter code computed from that index.
        /// </summary>
        public String GetReportColumns(RelationParameters parameter)
        {
            using (var ds = new DSContext())
            {
                var ret = new DailySalesRowColList();
                var sql =
                    @"select InnerID, OrderIndex, ColType from TableCols where RptInnerID = '" + QuoteSql(parameter.CmdParameters) + "' and (ColType = 1 or ColType = 2) order by OrderIndex";
                foreach (DataRow dataRow in _ReportService.GetFRPTDataTableWithSql(sql).Rows)
                {
                    var any = new DailySalesRowCol();
                    any.IID = dataRow[0].ToString();
                    any.OrderIndex = Convert.ToInt32(dataRow[1]);
                    // The display name depends only on OrderIndex, so gaps in the index sequence
                    // show up as skipped letters.
                    any.Name = IndexToLetter(any.OrderIndex);
                    any.Type = Convert.ToInt32(dataRow[2].ToString());
                    ret.RCs.Add(any);
                }

                return SerializerHelper.Serialize<DailySalesRowColList>(ret);
            }
        }
        /// <summary>
        /// The letter cycles every 26, and n repeats it ceil(idx/26) times. For example, idx 28
        /// gives 'B' twice ("BB") and idx 53 gives "AAA". An idx of 0 or below makes n zero or
        /// negative, so the result is empty.
        /// </summary>
        private string IndexToLetter(int idx)
        {
            //A=1,B=2,C=3...Z=26,AA=27
            var l = Convert.ToChar(Convert.ToByte(((idx - 1) % 26) + 65)).ToString();
            // Decimal division keeps the fraction so that Math.Ceiling rounds up; 27/26 gives 2
            // and 26/26 gives 1.
            var n = (int)Math.Ceiling(Convert.ToDecimal(idx) / 26);
            return ReplicateStr(n, l);
        }

        /// <summary>
        /// Concatenates s n times; n of zero or less returns an empty string.
        /// </summary>
        private string ReplicateStr(int n, string s)
        {
            var ret = "";
            for (int i = 0; i < n; i++)
            {
                ret += s;
            }
            return ret;
        }

        //获取扩展数据表的完整数据
        public DataTable GetExternalDataTable(EmbedExtendParamter ExtendParamter, RelationParameters parameters)
        {
            // The three-argument DSContext parses the column definition in DTParameters, reads the
            // FromEQP flag and loads the filter provider before GetDataTable runs. Every database
            // it opens is released when the using block ends.
            using (var ds = new DSContext(this, ExtendParamter, parameters))
            {
                return ds.GetDataTable();
            }
        }

        /// <summary>
        /// Builds the empty output table with the column layout GetDataTable produces, without
        /// touching any database.
        /// </summary>
        public DataTable GetExternalDataTableSchema(RelationParameters parameters)
        {
            return DSContext.GetExternalDataTableSchema(parameters);
        }

        /// <summary>
        /// Records DTName and DCName in FIError.Properties when supplied, then updates cell
        /// references. Add registers the cells of the definition in DTParameters and Delete
        /// unregisters them. Modify unregisters the old definition in CmdParameters and registers
        /// the new one in DTParameters. Any other value of type changes nothing.
        /// </summary>
        public void SetValue(RelationParameters parameters, EMSetValue type)
        {
            if (parameters.DTName != null)
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            }

            if (parameters.DCName != null)
            {
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            }
            switch (type)
            {
                case EMSetValue.Add:
                    SetCellReference(parameters, null, parameters.DTParameters);
                    break;
                case EMSetValue.Delete:
                    SetCellReference(parameters, parameters.DTParameters, null);
                    break;
                case EMSetValue.Modify:
                    SetCellReference(parameters, parameters.CmdParameters, parameters.DTParameters);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Both sides are materialized first, and the service is called only when at least one of
        /// them has references. A definition that yields nothing on both sides therefore makes no
        /// call.
        /// </summary>
        private void SetCellReference(RelationParameters parameter, string delCols, string addCols)
        {
            var delrefelrows = GetCellData(delCols).ToArray();
            var addrefelrows = GetCellData(addCols).ToArray();
            if (delrefelrows.Length > 0 || addrefelrows.Length > 0)
            {
                CreateFRPTService().SetCellReference(delrefelrows, addrefelrows);
            }
        }

        /// <summary>
        /// Yields two references per definition row, the MTD cell and then the YTD cell, each
        /// carrying report, row and column IDs. If LoadFRPTColumns throws, the exception is
        /// swallowed and nothing is yielded. Because this is an iterator, none of it runs until the
        /// caller enumerates it.
        /// </summary>
        private IEnumerable<EReferencedCellData> GetCellData(string strCols)
        {
            DailySalesFRPTColumns FRPTColumns = null;
            try
            {
                FRPTColumns = DSContext.LoadFRPTColumns(strCols);
            }
            catch { }

            if (FRPTColumns != null)
                foreach (var fc in FRPTColumns.Columns)
                {
                    foreach (var row in fc.Rows)
                    {
                        // When MTDIID and YTDIID are equal, as in a converted definition whose
                        // column had one cell, the two references point at the same column.
                        yield return new EReferencedCellData
                        {
                            InnerID = row.MTDCellIID,
                            ReportInnerID = fc.ReportNO,
                            RowInnerID = row.RowIID,
                            ColInnerID = fc.MTDIID
                        };
                        yield return new EReferencedCellData
                        {
                            InnerID = row.YTDCellIID,
                            ReportInnerID = fc.ReportNO,
                            RowInnerID = row.RowIID,
                            ColInnerID = fc.YTDIID
                        };
                    }
                }
        }

        /// <summary>
        /// A non-empty cmdType is dispatched by reflection: the public instance method of this
        /// class whose name matches it, ignoring case, is called with parameters as its only
        /// argument. For example, "getreport" calls GetReport. A null return becomes an empty
        /// string through Convert.ToString. An unknown name or a mismatched signature makes
        /// InvokeMember throw.
        /// </summary>
        public String GetExpectResult(RelationParameters parameters, String cmdType)
        {
            if (!string.IsNullOrEmpty(cmdType))
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
                return Convert.ToString(
                    this.GetType()
                        .InvokeMember(cmdType,
                            BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public |
                            BindingFlags.InvokeMethod, null, this, new object[] { parameters }));
            }


            // With a null or empty cmdType, only the non-null names are recorded and the method
            // returns an empty string.
            if (parameters.DTName != null)
            {
                FIError.Properties[FICProperty.DTName] = parameters.DTName;
            }

            if (parameters.DCName != null)
            {
                FIError.Properties[FICProperty.DCName] = parameters.DCName;
            }


            if (cmdType != null)
            {
                switch (cmdType.ToLower())
                {
                    case "report":
                        return GetFRPTReportList(parameters.DCParameters, parameters.LicenseID, parameters.LanguageCode);
                    case "celliid":
                        return GetFRPTCellIID(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID, parameters.LanguageCode);
                    case "cellno":
                        return GetFRPTCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID, parameters.LanguageCode);
                    case "allcellno":
                        return GetFRPTAllCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID, parameters.LanguageCode);
                    case "checkiid":
                        return CheckFRPTCellIID(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID);
                    case "checkno":
                        return CheckFRPTCellNumber(parameters.DCParameters, parameters.CmdParameters, parameters.LicenseID);
                    case "getdcinfo":
                        if (parameters.DCParameters!=null)
                        {
                            return parameters.DCParameters;
                        } 
                        else
                        {
                            return "";
                        }
                }
            }

            return "";
        }

        /// <summary>
        /// Turns each report the service returns for the language into an ID and name pair. A null
        /// list serializes as an empty ReportList. strCon and LicenseID are not read.
        /// </summary>
        private string GetFRPTReportList(string strCon, string LicenseID, string languageCode)
        {
            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();

            EReportData[] reportList = null;
            ReportList reports = new ReportList();

            reportList = fService.GetFRPTReportList(languageCode);
            if (reportList != null)
            {
                foreach (EReportData report in reportList)
                {
                    ReportInfo arp = new ReportInfo()
                    {
                        IID = report.InnerID.ToString(),
                        ReportName = report.ReportName
                    };
                    reports.Reports.Add(arp);
                }
            }
            return SerializerHelper.Serialize<ReportList>(reports);
        }

        /// <summary>
        /// Resolves a cell given by report ID, row number and column letter or number into its row
        /// and column inner IDs and its description. Empty input fails with M_DTObjectError. A
        /// position that is not a numeric value cell, or a resolved cell that is not an account
        /// cell, fails with M_FRPTCellValueError.
        /// </summary>
        private string GetFRPTCellIID(string strCon, string strFRPTCell, string LicenseID, string languageCode)
        {
            FRPTCell fRet = null;

            if (string.IsNullOrEmpty(strFRPTCell))
            {
                throw ExtendExceptionHelper.CreateException(M_DTObjectError);
            }

            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();
            // Malformed JSON or XML for the serializer, or a non-GUID ReportNO or non-numeric Row
            // below, surfaces as the underlying exception rather than an error code.
            fRet = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            // The position is checked before any ID lookup, so an invalid position fails before
            // row and column inner IDs are resolved.
            if (!fService.IsNumericValueCell(new Guid(fRet.ReportNO), int.Parse(fRet.Row), GetLetterIndex(fRet.Column)))
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError);
            }
            // ColumnNO and RowNO are written back first because the description lookup and the
            // account check below read them back as GUIDs.
            fRet.ColumnNO = fService.GetReportColInnerID(new Guid(fRet.ReportNO), GetLetterIndex(fRet.Column)).ToString();
            fRet.RowNO = fService.GetReportRowInnerID(new Guid(fRet.ReportNO), int.Parse(fRet.Row)).ToString();
            fRet.Description = fService.GetCellContent(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO), languageCode);
            if (!fService.IsAccountCell(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO)))
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError);
            }
            return SerializerHelper.Serialize<FRPTCell>(fRet);
        }

        /// <summary>
        /// Accepts either a number or a column letter: "5" parses directly, and anything int.Parse
        /// rejects, such as "C", goes to FormulaParser.LetterToIndex.
        /// </summary>
        private int GetLetterIndex(string c)
        {
            try
            {
                return int.Parse(c);
            }
            catch
            {
                return FormulaParser.LetterToIndex(c);
            }
        }


        /// <summary>
        /// Works in the opposite direction from GetFRPTCellIID: given report, row and column inner
        /// IDs, it fills in the column letter, row number and description. Every failure inside the
        /// try, including the account-cell check, is rethrown as M_FRPTCellValueError. A malformed
        /// GUID in the numeric check before the try surfaces as the Guid constructor's
        /// FormatException.
        /// </summary>
        private string GetFRPTCellNumber(string strCon, string strFRPTCell, string LicenseID, string languageCode)
        {
            FRPTCell fRet = null;

            if (string.IsNullOrEmpty(strFRPTCell))
            {
                throw ExtendExceptionHelper.CreateException(M_DTObjectError);
            }

            fRet = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);
            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();

            if (!fService.IsNumericValueCell(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO)))
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError);
            }

            try
            {
                fRet.Column = FormulaParser.IndexToLetter(fService.GetReportColID(new Guid(fRet.ReportNO), new Guid(fRet.ColumnNO)));
                fRet.Row = fService.GetReportRowID(new Guid(fRet.ReportNO), new Guid(fRet.RowNO)).ToString();
                fRet.Description = fService.GetCellContent(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO), languageCode);
                if (!fService.IsAccountCell(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO)))
                {
                    throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError);
                }
            }
            catch
            {
                throw ExtendExceptionHelper.CreateException(M_FRPTCellValueError);
            }

            return SerializerHelper.Serialize<FRPTCell>(fRet);
        }

        /// <summary>
        /// Parses a GUID and returns Guid.Empty for null, empty or malformed input instead of
        /// throwing.
        /// </summary>
        private Guid ToGuid(string id)
        {
            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    return new Guid(id);
                }
            }
            catch { }
            return Guid.Empty;
        }

        /// <summary>
        /// Batch form of GetFRPTCellNumber over every cell of every column. Cells whose three IDs
        /// do not all parse, or that are not numeric value cells, are returned unchanged instead of
        /// failing the call. No account-cell check is made here.
        /// </summary>
        private string GetFRPTAllCellNumber(string strCon, string strFRPTColumns, string LicenseID, string languageCode)
        {
            if (string.IsNullOrEmpty(strFRPTColumns))
            {
                throw ExtendExceptionHelper.CreateException(M_DTObjectError);
            }
            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();
            FRPTColumns fRets = SerializerHelper.Deserialize<FRPTColumns>(strFRPTColumns);

            foreach (var fc in fRets.Columns)
            {
                foreach (var fr in fc.Cells)
                {
                    var ReportNO = ToGuid(fr.ReportNO);
                    var RowNO = ToGuid(fr.RowNO);
                    var ColumnNO = ToGuid(fr.ColumnNO);
                    if (ReportNO != Guid.Empty && RowNO != Guid.Empty && ColumnNO != Guid.Empty)
                    {
                        if (fService.IsNumericValueCell(ReportNO, RowNO, ColumnNO))
                        {
                            fr.Column = FormulaParser.IndexToLetter(fService.GetReportColID(ReportNO, ColumnNO));
                            fr.Row = fService.GetReportRowID(ReportNO, RowNO).ToString();
                            fr.Description = fService.GetCellContent(ReportNO, RowNO, ColumnNO, languageCode);
                        }
                    }
                }
            }

            return SerializerHelper.Serialize<FRPTColumns>(fRets);
        }

        /// <summary>
        /// Returns "1" when the cell at the report ID, row number and column letter or number is a
        /// numeric value cell, else "0". Malformed IDs or row numbers throw.
        /// </summary>
        private string CheckFRPTCellNumber(string strCon, string strFRPTCell, string LicenseID)
        {
            if (string.IsNullOrEmpty(strFRPTCell))
            {
                throw ExtendExceptionHelper.CreateException(M_DTObjectError);
            }
            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();
            FRPTCell fRet = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            if (fService.IsNumericValueCell(new Guid(fRet.ReportNO), int.Parse(fRet.Row), GetLetterIndex(fRet.Column)))
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Same check as CheckFRPTCellNumber, but addressed by row and column inner IDs instead of
        /// positions.
        /// </summary>
        private string CheckFRPTCellIID(string strCon, string strFRPTCell, string LicenseID)
        {
            if (string.IsNullOrEmpty(strFRPTCell))
            {
                throw ExtendExceptionHelper.CreateException(M_DTObjectError);
            }

            FI.FIC.FrsCalculator.ReportService fService = CreateFRPTService();
            if (strFRPTCell == "")
            {
                return "0";
            }
            FRPTCell fRet = SerializerHelper.Deserialize<FRPTCell>(strFRPTCell);

            if (fService.IsNumericValueCell(new Guid(fRet.ReportNO), new Guid(fRet.RowNO), new Guid(fRet.ColumnNO)))
            {
                return "1";
            }
            return "0";
        }

        /// <summary>
        /// Maps an error code to its English or Simplified Chinese message. Any other resource
        /// type, or a code not listed, gives null.
        /// </summary>
        private static string GetMessage(EMResouceType rType, string code)
        {
            if (
                rType ==
                EMResouceType.En_us)
            {
                switch (code)
                {
                    case M_FRPTServerError:
                        return "Unable to connect to the FIFRS service.";
                    case M_DTObjectError:
                        return "Unable to retrieve extended data table structure.";
                    case M_FRPTCellValueError:
                        return "The source cell on the report can not be used by the extended table.";
                    case M_FRPTGetDeptLocaError:
                        return "Unable to retrieve department or location structure.";
                    case M_FRPTGetYearsError:
                        return "Unable to retrieve the number of years to display in FIFRS.";
                    case M_FRPTComputerValueError:
                        return "The FIFRS service encountered an error in calculation.";
                    case M_FRPTGetDataError:
                        return "Unable to retrieve results from FIFRS.";
                    case M_UserNotRight:
                        return "The logged in user does not have access rights to the report(s) in FIFRS.";
                    case M_NotSupportMutilDept:
                        return "The report in FIFRS does not support multi-department selection.";
                    case M_NotSupportMutilLoca:
                        return "The report in FIFRS does not support multi-location selection.";
                    case M_ReportNotExists:
                        return "The source report does not exist in FIFRS.";
                    case M_ComputerError:
                        return "Calculation error in the extended table.";
                    case M_ParamsError:
                        return "At least one parameter passed to FIFRS is incorrect.";
                    default:
                        break;
                }
            }
            else if (rType == EMResouceType.Zh_cn)
            {
                switch (code)
                {
                    case M_FRPTServerError:
                        return "连接FIFRS服务失败.";
                    case M_DTObjectError:
                        return "扩展数据集对象错误.";
                    case M_FRPTCellValueError:
                        return "报表中的单元格不适用于该扩展.";
                    case M_FRPTGetDeptLocaError:
                        return "获取部门和分支的结构失败.";
                    case M_FRPTGetYearsError:
                        return "获取FIFRS有效年份值失败.";
                    case M_FRPTComputerValueError:
                        return "FIFRS服务数据计算错误.";
                    case M_FRPTGetDataError:
                        return "获取FIFRS服务数据错误.";
                    case M_UserNotRight:
                        return "该用户没有访问FIFRS报表的权限.";
                    case M_NotSupportMutilDept:
                        return "该FIFRS报表不支持多个部门值.";
                    case M_NotSupportMutilLoca:
                        return "该FIFRS报表不支持多个分支值.";
                    case M_ReportNotExists:
                        return "该报表在FIFRS服务不存在.";
                    case M_ComputerError:
                        return "扩展计算数据错误.";
                    case M_ParamsError:
                        return "获取FIFRS报表数据时，至少有一个参数不合法.";
                    default:
                        break;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the shared field, not a new instance, so DSContext.FRPTService and the methods
        /// above all work with one service object.
        /// </summary>
        private ReportService CreateFRPTService()
        {
            return _ReportService;
        }
        /// <summary>
        /// Holds the state for building one extended table: the parsed definition, lazily opened
        /// FIC, EQP and FRPT databases, caches of master rows, valid accounts and report-service
        /// results, and the per department and location accumulators. Dispose releases whichever
        /// databases were opened.
        /// </summary>
        private class DSContext : IDisposable
        {
            /// <summary>
            /// Accumulator for one department and location pair. Its array holds three slots per
            /// definition row, in the layout GetDataTable assigns. Comparison orders by department,
            /// then location, ordinally.
            /// </summary>
            private class GLValue : IComparable, IComparable<GLValue>
            {
                private readonly string _dep;
                private readonly string _loc;
                private readonly decimal[] _vals;
                public GLValue(string dep,string loc,decimal[] vals)
                {
                    _dep = dep;
                    _loc = loc;
                    _vals = vals;
                }
                public string Department { get { return _dep; } }
                public string Location { get { return _loc; } }
                /// <summary>
                /// The += in the accumulation lambdas reads and writes through this indexer; an
                /// index at or beyond _ValCount throws IndexOutOfRangeException.
                /// </summary>
                public decimal this[int index] { get { return _vals[index]; } set { _vals[index] = value; } }
                int IComparable.CompareTo(object obj)
                {
                    // An argument that is not a GLValue becomes null, and the typed comparison
                    // then throws NullReferenceException when it reads v._dep.
                    return ((IComparable<GLValue>)this).CompareTo(obj as GLValue);
                }
                int IComparable<GLValue>.CompareTo(GLValue v)
                {
                    var ret = string.CompareOrdinal(_dep, v._dep);
                    if (ret == 0)
                    {
                        ret = string.CompareOrdinal(_loc, v._loc);
                    }
                    return ret;
                }
            }
            
            /// <summary>
            /// Settings for one report cell: the ledger kind that decides account mapping,
            /// department and branch filters at two levels, the sign, and the account ranges.
            /// Instances live in a list sorted by report, row and column ID, so BinarySearch with a
            /// probe built from the same three IDs finds them.
            /// </summary>
            private class CellInfo : IComparable, IComparable<CellInfo>
            {
                private Guid _RptInnerID;
                private Guid _rid;
                private Guid _cid;
                private MethodInfo _info;
                private object _obj;
                private Range<string> _range;
                private HashSet<string> _deps;
                private HashSet<string> _locs;
                public CellInfo(Guid RptInnerID, Guid rid, Guid cid)
                {
                    _RptInnerID = RptInnerID;
                    _rid = rid;
                    _cid = cid;
                }
                public void Init(MethodInfo info, object obj)
                {
                    _info = info;
                    _obj = obj;
                }
                public Guid RptInnerID { get { return _RptInnerID; } }
                public Guid RID { get { return _rid; } }
                public Guid CID { get { return _cid; } }
                public int LedgerID { get; set; }
                /// <summary>
                /// The filters can only be set from outside. InitFilter reads them to narrow the
                /// permitted department and location sets.
                /// </summary>
                public String DeptFilter { private get; set; }
                public String BranchFilter { private get; set; }
                public String DeptFilter2 { private get; set; }
                public String BranchFilter2 { private get; set; }
                /// <summary>
                /// Zero keeps amounts as they are; any other value makes ConvertForAddValue flip
                /// their sign.
                /// </summary>
                public int Negative { get; set; }
                /// <summary>
                /// Left-pads the account to 3 characters and the sub-account to 2, joined by "000".
                /// For example, "5" and "1" give "00500001". Longer parts are kept whole, so
                /// comparisons across mixed lengths fall back to plain string order.
                /// </summary>
                private static String MakeAcc(String acc, String sub_acc)
                {
                    var a = acc;
                    for (var i = 3 - acc.Length; i > 0; i--)
                    {
                        a = "0" + a;
                    }
                    var b = sub_acc;
                    for (var i = 2 - sub_acc.Length; i > 0; i--)
                    {
                        b = "0" + b;
                    }
                    return a + "000" + b;
                }
                /// <summary>
                /// Adds the padded span from..to, and drops a span whose start sorts after its end
                /// when case is ignored. The range set is created on first use, so a cell that
                /// never gets a span keeps a null range and Filter rejects every account for it.
                /// </summary>
                public void AddRange(String from_acc, String from_sub_acc, String to_acc, String to_sub_acc)
                {
                    var f = MakeAcc(from_acc, from_sub_acc);
                    var t = MakeAcc(to_acc, to_sub_acc);
                    if (String.Compare(f, t, true) <= 0)
                    {
                        if (_range == null)
                        {
                            _range = new Range<string>();
                        }
                        _range.Add(f, t);
                    }
                }
                public HashSet<String> Departments { get { return _deps; } set { _deps = value; } }
                public HashSet<String> Locations { get { return _locs; } set { _locs = value; } }
                /// <summary>
                /// Narrows inner to one filter. When id names a tree node, the result holds that
                /// node and all of its descendants, lowercased, that inner contains. Otherwise it
                /// holds id alone, if inner contains it. For example, filter "d1" with children
                /// "d11" and "d12", against inner {d11, d2}, gives {d11}.
                /// </summary>
                private HashSet<String> InnerJoin(String id, Dictionary<String, TreeNode> tree, HashSet<String> inner)
                {
                    var ret = new HashSet<String>();
                    TreeNode node;
                    if (tree.TryGetValue(id, out node))
                    {
                        foreach (var n in node.AllNode().Select(n => n.ID.ToLower()))
                        {
                            if (inner.Contains(n))
                            {
                                ret.Add(n);
                            }
                        }
                    }
                    else
                    {
                        if (inner.Contains(id))
                        {
                            ret.Add(id);
                        }
                    }
                    return ret;
                }
                /// <summary>
                /// Starts from the departments and locations the user may use for the report and
                /// intersects each with up to two filters. InnerJoin returns new sets, so the hsDep
                /// and hsLoc shared by all cells of a column are never modified.
                /// </summary>
                public void InitFilter(HashSet<String> hsDep, HashSet<String> hsLoc, Dictionary<String, TreeNode> mapDep, Dictionary<String, TreeNode> mapLoc)
                {
                    _deps = hsDep;
                    if (!String.IsNullOrEmpty(DeptFilter))
                    {
                        _deps = InnerJoin(DeptFilter.ToLower(), mapDep, _deps);
                    }
                    if (!String.IsNullOrEmpty(DeptFilter2))
                    {
                        _deps = InnerJoin(DeptFilter2.ToLower(), mapDep, _deps);
                    }
                    _locs = hsLoc;
                    if (!String.IsNullOrEmpty(BranchFilter))
                    {
                        _locs = InnerJoin(BranchFilter.ToLower(), mapLoc, _locs);
                    }
                    if (!String.IsNullOrEmpty(BranchFilter2))
                    {
                        _locs = InnerJoin(BranchFilter2.ToLower(), mapLoc, _locs);
                    }
                }
                /// <summary>
                /// When a provider method is loaded, it is invoked with the five values in an array
                /// and the first four are read back. This lets a ConvertFilter method with ref
                /// parameters rewrite department, location and account before the checks, and only
                /// the dep and loc changes reach the caller. The row passes only if department and
                /// location are in the permitted sets, compared lowercased, and the padded account
                /// falls in a range.
                /// </summary>
                public bool Filter(ref String dep, ref String loc, String acc, String sub_acc, String coy)
                {
                    if (_info != null)
                    {
                        Object[] args = new Object[] { dep, loc, acc, sub_acc, coy };
                        _info.Invoke(_obj, args);
                        dep = args[0].ToString();
                        loc = args[1].ToString();
                        acc = args[2].ToString();
                        sub_acc = args[3].ToString();
                    }

                    if (_deps != null && !_deps.Contains(dep.ToLower()))
                    {
                        return false;
                    }
                    if (_locs != null && !_locs.Contains(loc.ToLower()))
                    {
                        return false;
                    }
                    return _range != null && _range.ValueInRange(MakeAcc(acc, sub_acc));
                }
                int IComparable.CompareTo(object obj)
                {
                    return ((IComparable<CellInfo>)this).CompareTo(obj as CellInfo);
                }
                /// <summary>
                /// Orders by report, then row, then column ID, matching the probes used with
                /// BinarySearch. Comparing against null throws inside the try, so 1 is returned
                /// instead.
                /// </summary>
                int IComparable<CellInfo>.CompareTo(CellInfo ci)
                {
                    try
                    {
                        var ret = _RptInnerID.CompareTo(ci._RptInnerID);
                        if (ret == 0)
                        {
                            ret = _rid.CompareTo(ci._rid);
                            if (ret == 0)
                            {
                                ret = _cid.CompareTo(ci._cid);
                            }
                        }
                        return ret;
                    }
                    catch
                    {
                        return 1;
                    }
                }
            }
            /// <summary>
            /// One general-ledger master row that maps an account, sub-account, department and
            /// branch to its Acct_group1 code. The sort orders by account and sub-account ignoring
            /// case, then by department and branch ordinally. EnumMaster and the exact lookup in
            /// ConvertForAddValue both rely on that order.
            /// </summary>
            private class GLMaster : IComparable, IComparable<GLMaster>
            {
                private readonly string _dep;
                private readonly string _branch;
                private readonly string _acct_group1;
                private readonly string _acc;
                private readonly string _sub_acc;
                public GLMaster(string dep, string branch, string acc, string sub_acc, string acct_group1)
                {
                    _dep = dep;
                    _branch = branch;
                    _acc = acc;
                    _sub_acc = sub_acc;
                    _acct_group1 = acct_group1;
                }
                public string Acc { get { return _acc; } }
                public string Acct_group1 { get { return _acct_group1; } }
                int IComparable.CompareTo(object obj)
                {
                    return ((IComparable<GLMaster>)this).CompareTo(obj as GLMaster);
                }
                int IComparable<GLMaster>.CompareTo(GLMaster m)
                {
                    try
                    {
                        var ret = String.Compare(_acc, m._acc, true);
                        if (ret == 0)
                        {
                            ret = String.Compare(_sub_acc, m._sub_acc, true);
                            if (ret == 0)
                            {
                                ret = string.CompareOrdinal(_dep, m._dep);
                                if (ret == 0)
                                {
                                    ret = string.CompareOrdinal(_branch, m._branch);
                                }
                            }
                        }
                        return ret;
                    }
                    catch
                    {
                        return 1;
                    }
                }
            }
            /// <summary>
            /// Node of a department or location hierarchy. LoadTreeFromFRPT creates every node
            /// first and attaches children afterwards.
            /// </summary>
            private class TreeNode
            {
                private readonly string _id;
                private readonly string _pid;
                private readonly string _name;
                private TreeNode _parent;
                private TreeNode _root;
                private List<TreeNode> _lst;
                public TreeNode(string id, string pid, string name)
                {
                    _id = id;
                    _pid = pid;
                    _name = name;
                }
                public string ID { get { return _id; } }
                public string PID { get { return _pid; } }
                public String Name { get { return _name; } }
                private TreeNode Parent { get { return _parent; } }
                /// <summary>
                /// Walks parent links to the top on first use and caches the result.
                /// </summary>
                public TreeNode Root
                {
                    get
                    {
                        if (_root == null)
                        {
                            _root = this;
                            while (_root._parent != null)
                            {
                                _root = _root.Parent;
                            }
                        }
                        return _root;
                    }
                }
                public void AddChild(TreeNode node)
                {
                    if (_lst == null)
                    {
                        _lst = new List<TreeNode>();
                    }
                    node._parent = this;
                    // The child's cached root is cleared because its ancestry has just changed.
                    node._root = null;
                    _lst.Add(node);
                }
                /// <summary>
                /// Pre-order traversal: the node itself, then each child's subtree in the order the
                /// children were added.
                /// </summary>
                public IEnumerable<TreeNode> AllNode()
                {
                    yield return this;
                    if (_lst != null)
                    {
                        foreach (var node in _lst)
                        {
                            foreach (var ret in node.AllNode())
                            {
                                yield return ret;
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Receives one grouped GL transaction row. GetDataTable combines one callback per cell
            /// into multicast delegates for the day, month and year queries.
            /// </summary>
            private delegate void AddValue(string dep, string loc, string acc, string sub_acc, string coy, decimal value);
            /// <summary>
            /// Keyed by lowercased "dep_loc"; each entry becomes one output row.
            /// </summary>
            private readonly Dictionary<string, GLValue> _mapValue = new Dictionary<string, GLValue>();
            private readonly FRPTAccount _fa;
            private readonly EmbedExtendParamter _ep;
            private readonly RelationParameters _rp;
            private readonly DailySalesFRPTColumns _cols;
            /// <summary>
            /// Three slots per definition row across all columns, one each for today, month-to-date
            /// and year-to-date.
            /// </summary>
            private readonly int _ValCount;
            /// <summary>
            /// True when the sysParams flag says month and year amounts come from GL transactions
            /// in EQP; otherwise they come from the report service.
            /// </summary>
            private readonly bool _FromEQP;
            private Database _fic;
            private Database _eqp;
            private Database _frpt;
            /// <summary>
            /// _mapVA holds the valid accounts, and _mapVA2 caches the replacement found for each
            /// account not on that list.
            /// </summary>
            private Dictionary<String, String> _mapVA;
            private Dictionary<String, String> _mapVA2;
            private List<GLMaster> _lstMaster;
            private FI.FIC.FrsCalculator.ReportService _FRPTService;
            private Dictionary<String, DataTable> _mapFrptData;
            /// <summary>
            /// The ConvertFilter method and the provider instance set by GetProvider. Both stay
            /// null when no provider is configured or loading fails, and CellInfo.Filter then skips
            /// the call.
            /// </summary>
            MethodInfo method;
            object objProvider;
            /// <summary>
            /// Obtained from the owning FRPTAccount on first use. Through the parameterless
            /// constructor _fa is null, so this property must not be used there.
            /// </summary>
            private FI.FIC.FrsCalculator.ReportService FRPTService { get { return _FRPTService ?? (_FRPTService = _fa.CreateFRPTService()); } }
            /// <summary>
            /// Used by the catalogue queries only so they can dispose; it sets no field and opens
            /// nothing by itself.
            /// </summary>
            public DSContext()
            {
            }
            public DSContext(FRPTAccount fa, EmbedExtendParamter ep, RelationParameters rp)
            {
                _fa = fa;
                _rp = rp;
                _ep = ep;
                // Parsing runs first because both _ValCount and the EQP connection lookup read
                // _cols.
                _cols = LoadFRPTColumns(rp.DTParameters);
                try
                {
                    // A missing row gives false through FirstOrDefault. A value Convert.ToBoolean
                    // rejects, or a database error, is swallowed and also leaves false.
                    _FromEQP = FRPT.Select("select Value from sysParams where Parameter='FromEQP'", r => Convert.ToBoolean(r.GetString(0))).FirstOrDefault();
                }
                catch
                {
                }
                GetProvider();
                // Example: two definition columns with 2 and 3 rows give (2 + 3) * 3 = 15 slots
                // per accumulator.
                _ValCount = _cols.Columns.Select(c => c.Rows.Count).Sum() * 3;
            }
            /// <summary>
            /// FrsSourceDataProvider holds a comma-separated pair. The first part is passed to
            /// GetDataProviderData to get assembly bytes, and the second names the type to load. An
            /// empty setting skips loading, a missing type or ConvertFilter method leaves the
            /// fields null, and any exception is logged and swallowed.
            /// </summary>
            private void GetProvider()
            {
                var conInfo = FRSParam.FrsSourceDataProvider;
                if (conInfo == "")
                    return;
                string[] dataProviders = conInfo.Split(',');
                Assembly asm = null;
                try
                {
                    byte[] daBytes = FRPTService.GetDataProviderData(dataProviders[0]);
                    asm = AppDomain.CurrentDomain.Load(daBytes);
                    Type aType = asm.GetType(dataProviders[1]);
                    if (aType == null)
                        return;
                    method = aType.GetMethod("ConvertFilter");
                    if (method == null)
                        return;
                    // objProvider is set only after ConvertFilter is found, so a method without an
                    // instance can only occur if CreateInstance itself returns null.
                    objProvider = asm.CreateInstance(dataProviders[1]);
                }
                catch (Exception ex)
                {
                    RPTPubFun.WriteToLog("Error", "DailySales.GetProvider()", ex.ToString());
                }
            }
            /// <summary>
            /// Returns the accumulator for the pair, creating it with _ValCount zeroed slots on
            /// first use. Keys ignore case, so "D1"/"L2" and "d1"/"l2" share one accumulator, which
            /// keeps the casing seen first.
            /// </summary>
            private GLValue GetValues(string dep, string loc)
            {
                GLValue ret;
                var key = (dep + "_" + loc).ToLower();
                if (!_mapValue.TryGetValue(key, out ret))
                {
                    ret = new GLValue(dep, loc, new decimal[_ValCount]);
                    _mapValue.Add(key, ret);
                }
                return ret;
            }
            /// <summary>
            /// Decodes Base64 input, decrypts it with DES using a Base64 key and IV, and reads the
            /// result as UTF-8. Any failure, such as input that is not Base64 or does not decrypt,
            /// returns data unchanged, so unencrypted strings pass through.
            /// </summary>
            private string Decrypt(string data, string key, string iv)
            {
                try
                {
                    var buf = Convert.FromBase64String(data);
                    var transform = new System.Security.Cryptography.DESCryptoServiceProvider().CreateDecryptor(Convert.FromBase64String(key), Convert.FromBase64String(iv));
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new System.Security.Cryptography.CryptoStream(ms, transform, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            cs.Write(buf, 0, buf.Length);
                        }
                        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
                catch
                {
                }
                return data;
            }
            /// <summary>
            /// Same pattern as the DES overload, using Rijndael with the key and IV written in the
            /// call; a failure likewise returns data unchanged.
            /// </summary>
            private String Decrypt(String data)
            {
                try
                {
                    var buf = Convert.FromBase64String(data);
                    var transform = new System.Security.Cryptography.RijndaelManaged().CreateDecryptor(Convert.FromBase64String("<RIJNDAEL_KEY_BASE64>"), Convert.FromBase64String("<RIJNDAEL_IV_BASE64>"));
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new System.Security.Cryptography.CryptoStream(ms, transform, System.Security.Cryptography.CryptoStreamMode.Write))
                        {
                            cs.Write(buf, 0, buf.Length);
                        }
                        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                    }
                }
                catch
                {
                }
                return data;
            }
            /// <summary>
            /// After decrypting, cuts the string before its third '@' counted from the end. For
            /// example, "a@b@c@d" gives "a", while "a@b", with too few '@', makes the search go
            /// negative and is returned whole.
            /// </summary>
            private string DecryptConnectionString(String conStr)
            {
                var c = Decrypt(conStr, "<DES_KEY_BASE64>", "<DES_IV_BASE64>");
                var l = c.Length;
                for (var i = 0; i < 3 && l > 0; i++)
                {
                    l = c.LastIndexOf('@', l - 1);
                }
                if (l < 0)
                {
                    return c;
                }
                return c.Substring(0, l);
            }
            /// <summary>
            /// Loads once the distinct accounts whose type matches the DFAValidAcctTypeName
            /// parameter, and starts an empty cache of replacements.
            /// </summary>
            private void EnsureValidAccount()
            {
                if (_mapVA == null)
                {
                    _mapVA = FRPT.Select("select distinct Account as Account from ValidAccount where AcctType in (select Value from sysParams where Parameter='DFAValidAcctTypeName')", r => r.GetString(0)).ToDictionary(acc => acc, acc => acc);
                    _mapVA2 = new Dictionary<String, String>();
                }
            }
            /// <summary>
            /// Loads once the GL master rows whose department, branch and group are all present,
            /// either from a connector table or through a reader, and sorts them. The BinarySearch
            /// calls that follow depend on this order.
            /// </summary>
            private void EnsureMaster()
            {
                if (_lstMaster == null)
                {
                    if (EQP.IsConnector)
                    {
                        var dt = EQP.GetConnectorDataTable("select DEPT, BRANCH, ACCT as acc, SUB_ACCT as sub_acc, ACCT_GROUP1 from GLMaster where DEPT is not null and BRANCH is not null and ACCT_GROUP1 is not null");
                        _lstMaster = new List<GLMaster>();
                        foreach (DataRow r in dt.Rows)
                        {
                            var m = new GLMaster(r[0].ToString(), r[1].ToString(), r[2].ToString(), r[3].ToString(), r[4].ToString());
                            _lstMaster.Add(m);
                        }
                        _lstMaster.Sort();
                    }
                    else
                    {
                        _lstMaster = EQP.Select("select DEPT, BRANCH, ACCT as acc, SUB_ACCT as sub_acc, ACCT_GROUP1 from GLMaster where DEPT is not null and BRANCH is not null and ACCT_GROUP1 is not null", r => new GLMaster(Convert.ToString(r.GetValue(0)), Convert.ToString(r.GetValue(1)), Convert.ToString(r.GetValue(2)), Convert.ToString(r.GetValue(3)), Convert.ToString(r.GetValue(4)))).ToList();
                        _lstMaster.Sort();
                    }
                }

            }
            /// <summary>
            /// Yields the Acct_group1 of every master row whose account equals acc. The probe, with
            /// empty department and branch and sub-account "0", lands at or near the start of that
            /// account's block. The two loops then scan backward and forward from there until the
            /// account changes, so every row of a contiguous block is reached.
            /// </summary>
            private IEnumerable<String> EnumMaster(String acc)
            {
                int n = _lstMaster.BinarySearch(new GLMaster(String.Empty, String.Empty, acc, "0", null));
                if (n < 0)
                {
                    n = ~n;
                }

                for (var i = n - 1; i >= 0; i--)
                {
                    var d = _lstMaster[i];
                    if (d.Acc != acc)
                    {
                        break;
                    }
                    yield return d.Acct_group1;
                }

                for (var i = n; i < _lstMaster.Count; i++)
                {
                    var d = _lstMaster[i];
                    if (d.Acc != acc)
                    {
                        break;
                    }
                    yield return d.Acct_group1;
                }
            }
            /// <summary>
            /// Reads ID, parent ID and name, and indexes the nodes by lowercased ID; IDs that
            /// collide after lowercasing make ToDictionary throw. Each node is then attached to its
            /// parent when the parent exists, and nodes with an empty or unknown parent remain
            /// roots.
            /// </summary>
            private Dictionary<String, TreeNode> LoadTreeFromFRPT(string sql)
            {
                var ret = FRPT.Select(sql, r => new TreeNode(r.GetString(0), r.GetString(1), r.GetString(2))).ToDictionary(n => n.ID.ToLower());
                TreeNode p;
                foreach (var c in ret.Values)
                {
                    if (!String.IsNullOrEmpty(c.PID) && ret.TryGetValue(c.PID.ToLower(), out p))
                    {
                        p.AddChild(c);
                    }
                }
                return ret;
            }
            /// <summary>
            /// Builds the callback for one cell. It adjusts the incoming account or codes according
            /// to the ledger kind, applies the cell's filters and, when they pass, hands
            /// department, location and the signed value to AddVal. For example, with Negative set
            /// to 1, an amount of 250 is added as -250.
            /// </summary>
            private AddValue ConvertForAddValue(CellInfo ci, Action<string, string, decimal> AddVal)
            {
                int n = ci.Negative == 0 ? 1 : -1;
                switch (ci.LedgerID)
                {
                    // Ledgers 2 and 3: an account not on the valid list is replaced by the first
                    // three characters of a master group code for that account that is itself
                    // valid, trying the codes in sorted order. The outcome, including no
                    // replacement, is cached per account.
                    case 2:
                    case 3:
                        {
                            EnsureMaster();
                            EnsureValidAccount();
                            return (String dep, String loc, String acc, String sub_acc, String coy, decimal v) =>
                            {
                                if (!_mapVA.ContainsKey(acc))
                                {
                                    string acc2;
                                    if (!_mapVA2.TryGetValue(acc, out acc2))
                                    {
                                        acc2 = acc;
                                        // FirstOrDefault is used for its side effect: the
                                        // predicate stores the first valid prefix in acc2 and
                                        // stops there. If nothing matches, acc2 keeps the original
                                        // account.
                                        EnumMaster(acc).Where(s => s != null && s.Length >= 3).OrderBy(s => s).Select(s => s.Substring(0, 3)).FirstOrDefault(a =>
                                        {
                                            if (_mapVA.ContainsKey(a))
                                            {
                                                acc2 = a;
                                                return true;
                                            }
                                            return false;
                                        });
                                        _mapVA2.Add(acc, acc2);

                                    }
                                    acc = acc2;
                                }
                                // Init runs on every row so the cell always carries the provider
                                // loaded by GetProvider.
                                ci.Init(method, objProvider);
                                if (ci.Filter(ref dep, ref loc, acc, sub_acc, coy))
                                {
                                    AddVal(dep, loc, v * n);
                                }
                            };
                        }
                    // Ledgers 4 and 5: an exact master match on account, sub-account, department
                    // and branch replaces all four with parts of its group code. For example,
                    // "123450102" gives account 123, sub-account 45, department 01 and location
                    // 02. With no match, or a code shorter than nine characters, the row goes on
                    // unchanged.
                    case 4:
                    case 5:
                        {
                            EnsureMaster();
                            return (String dep, String loc, String acc, String sub_acc, String coy, decimal v) =>
                            {
                                int index = _lstMaster.BinarySearch(new GLMaster(dep, loc, acc, sub_acc, null));
                                if (index >= 0)
                                {
                                    var Acct_group1 = _lstMaster[index].Acct_group1;
                                    if (Acct_group1 != null && Acct_group1.Length >= 9)
                                    {
                                        acc = Acct_group1.Substring(0, 3);
                                        sub_acc = Acct_group1.Substring(3, 2);
                                        dep = Acct_group1.Substring(5, 2);
                                        loc = Acct_group1.Substring(7, 2);
                                    }
                                }
                                ci.Init(method, objProvider);
                                if (ci.Filter(ref dep, ref loc, acc, sub_acc, coy))
                                {

                                    AddVal(dep, loc, v * n);
                                }
                            };
                        }
                    default:
                        {
                            // All other ledger kinds apply only the filter and the sign.
                            return (String dep, String loc, String acc, String sub_acc, String coy, decimal v) =>
                            {
                                ci.Init(method, objProvider);
                                if (ci.Filter(ref dep, ref loc, acc, sub_acc, coy))
                                {
                                    AddVal(dep, loc, v * n);
                                }
                            };
                        }
                }
            }
            /// <summary>
            /// Fetches one cell's breakdown from the report service and caches it by report, row
            /// and column. A null response or a nonzero ErrorCode is cached as null, so a failing
            /// cell is requested only once per context.
            /// </summary>
            private DataTable GetDataTableFromFRPT(Guid ReportID, Guid RowID, Guid ColID, List<ReportQueryParam> param)
            {
                DataTable ret = null;
                // Row and column GUIDs are joined with no separator; their fixed-length text keeps
                // the keys distinct.
                var key = (ReportID.ToString() + "_" + RowID.ToString() + ColID.ToString()).ToLower();
                if (_mapFrptData == null || !_mapFrptData.TryGetValue(key, out ret))
                {
                    if (_mapFrptData == null)
                    {
                        _mapFrptData = new Dictionary<String, DataTable>();
                    }
                    var rd = FRPTService.GetReportDataNew(ReportID, RowID, ColID, param, _rp.LoginUserID);
                    if (rd != null && rd.ErrorCode == 0)
                    {
                        ret = rd.CellData;
                    }
                    _mapFrptData.Add(key, ret);
                }
                return ret;
            }
            /// <summary>
            /// Releases only the databases that were actually opened and nulls each field, so a
            /// second Dispose does nothing.
            /// </summary>
            void IDisposable.Dispose()
            {
                if (_fic != null)
                {
                    _fic.Dispose();
                    _fic = null;
                }
                if (_eqp != null)
                {
                    _eqp.Dispose();
                    _eqp = null;
                }
                if (_frpt != null)
                {
                    _frpt.Dispose();
                    _frpt = null;
                }
            }
            /// <summary>
            /// Returns the lowercased IDs of departments that have no parent or are not linked.
            /// IsLinkedID is read only when that column exists; without it every department counts
            /// as unlinked and every ID is returned. A table lacking ID or PID gives an empty list.
            /// </summary>
            private static List<string> GetDepartmentType(DataTable depDT)
            {
                var ret = new List<string>();
                if (depDT == null || !depDT.Columns.Contains("ID") || !depDT.Columns.Contains("PID"))
                {
                    return ret;
                }
                ret = depDT.AsEnumerable().Select(dr =>
                {
                    var isLinkedID = false;
                    if (depDT.Columns.Contains("IsLinkedID"))
                    {
                        isLinkedID = Convert.ToBoolean(dr["IsLinkedID"]);
                    }
                    if (dr["PID"] == null || string.IsNullOrEmpty(dr["PID"].ToString().Trim()) || !isLinkedID)
                    {
                        return dr["ID"].ToString().ToLower();
                    }
                    return null;
                }).Where(it => it != null).ToList();
                return ret;
            }
            /// <summary>
            /// Works in stages. It loads cell settings and account ranges for every referenced
            /// cell, then the department and location trees, then adds the fixed columns. For each
            /// definition column it registers callbacks or report-service values into the value
            /// slots. It then runs up to three grouped GLTRANS queries that feed the callbacks and
            /// turns each accumulator into a row through the formulas. Finally it applies the
            /// host's filters and, when department types are enabled, drops rows without a type.
            /// </summary>
            public DataTable GetDataTable()
            {
                // Each definition row adds a clause for its report and row with either its YTD or
                // its MTD column, all joined by OR; both SQL reads below reuse this condition.
                var whereRptRow = string.Join(" or ", _cols.Columns.Select(
                    fc => string.Join(" or ", fc.Rows.Select(
                        r => @"(RptInnerID='" + fc.ReportNO.ToString() + @"' and rid='" + r.RowIID.ToString() + @"' and (cid='" + fc.YTDIID.ToString() + @"' or cid='" + fc.MTDIID.ToString()  + "'))"
                    ).ToArray())
                ).ToArray());

                // DeptFilter2, BranchFilter2 and Negative come from the Cells row when one exists,
                // and from the table row otherwise. A cell Negative of -1 also falls back to the
                // row's IsNegative.
                var sql = @"select * from (select tr.RptInnerID, tr.InnerID as rid, tc.InnerID as cid, tc.LedgerID, tc.DeptFilter, tc.BranchFilter, case when c.InnerID is null then tr.DeptFilter else c.DeptFilter end as DeptFilter2, case when c.InnerID is null then tr.BranchFilter else c.BranchFilter end as BranchFilter2, case when c.InnerID is null or c.Negative=-1 then tr.IsNegative else c.Negative end as Negative from TableRows as tr inner join TableCols as tc on tc.RptInnerID = tr.RptInnerID left join Cells as c on c.RptInnerID = tr.RptInnerID and c.RowInnerID = tr.InnerID and c.ColInnerID = tc.InnerID) as T where " + whereRptRow;
                List<CellInfo> lst = new List<CellInfo>();
                FRPT.DoRead(sql, reader =>
                {
                    var ci = new CellInfo(reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2))
                    {
                        LedgerID = reader.GetInt32(3),
                        DeptFilter = reader.GetString(4),
                        BranchFilter = reader.GetString(5),
                        DeptFilter2 = reader.GetString(6),
                        BranchFilter2 = reader.GetString(7),
                        Negative = reader.GetInt32(8)
                    };
                    lst.Add(ci);
                });
                // Sorted so that BinarySearch can find a cell by its three IDs.
                lst.Sort();

                sql = @"select * from (select tr.RptInnerID, tr.InnerID as rid, tc.InnerID as cid, a.FromAccount as fa, a.FromSubAccount as fsa, a.ToAccount as ta, a.ToSubAccount as tsa from TableRows as tr inner join TableCols as tc on tc.RptInnerID=tr.RptInnerID inner join AccountsFilter as a on a.RptInnerID=tr.RptInnerID and a.RowInnerID=tr.InnerID and (a.ColInnerID=tc.InnerID or a.ColInnerID='00000000-0000-0000-0000-000000000000')) as T where " + whereRptRow;
                FRPT.DoRead(sql, reader =>
                {
                    // A range row whose cell was not read by the first query gives a negative
                    // index, and the list indexer then throws and stops the build.
                    int index = lst.BinarySearch(new CellInfo(reader.GetGuid(0), reader.GetGuid(1), reader.GetGuid(2)));
                    lst[index].AddRange(
                        reader.GetString(3),
                        reader.GetString(4),
                        reader.GetString(5),
                        reader.GetString(6));
                });
                // These trees supply the names, the filter hierarchy used by InitFilter and the
                // roots used as department types.
                var mapDepartment = LoadTreeFromFRPT("select ID, PID, [Description] from Department");
                var mapLocation = LoadTreeFromFRPT("select ID, PID, [Description] from Location");
                var ret = new System.Data.DataTable();
                ret.Columns.Add("Department", typeof(string));
                ret.Columns.Add("Location", typeof(string));
                ret.Columns.Add("DepartmentName", typeof(string));
                ret.Columns.Add("LocationName", typeof(string));
                // The two type columns sit at indexes 4 and 5, which AssignRow writes by position;
                // the value columns always come after them.
                var bDepartmentType = FICParams.EnableDepartmentType;
                if (bDepartmentType)
                {
                    ret.Columns.Add("DepartmentTypeID", typeof(string));
                    ret.Columns.Add("DepartmentTypeName", typeof(string));
                }
                // With no cell settings, the table comes back with only the fixed columns.
                if (lst.Count == 0)
                {
                    return ret;
                }
                var dtDep = FRPT.GetDataTable("select ID, PID, Description, IsLinkedID from Department");
                var dtLoc = FRPT.GetDataTable("select ID, PID, Description, IsLinkedID from Location");
                List<string> depTypeList = GetDepartmentType(dtDep);
                // Fills the fixed columns from an accumulator: the codes, the names from the trees
                // and, when department types are on, the root of the department's tree as type ID
                // and name. The type is cleared for departments in depTypeList. A department or
                // location missing from its tree leaves its name, and the type, null.
                Action<DataRow, GLValue> AssignRow = (r, v) =>
                {
                    r[0] = v.Department;
                    r[1] = v.Location;
                    TreeNode t;
                    if (mapDepartment.TryGetValue(v.Department.ToLower(), out t))
                    {
                        r[2] = t.Name;
                        if (bDepartmentType)
                        {
                            r[4] = t.Root.ID;
                            r[5] = t.Root.Name;
                            if (depTypeList.Contains(t.ID.ToLower()))
                            {
                                r[4] = "";
                                r[5] = "";
                            }
                        }
                    }
                    if (mapLocation.TryGetValue(v.Location.ToLower(), out t))
                    {
                        r[3] = t.Name;
                    }
                };

                // byDate drives the day query. byMonth is byDate shifted by the PeriodOffset
                // parameter in months, and it drives the month and year queries and the
                // report-service period. For example, an offset of -1 in March gives February; a
                // missing row gives 0, and any error keeps the current month.
                var byDate = DateTime.Now;
                var byMonth = byDate;
                try
                {
                    byMonth = byDate.AddMonths(FRPT.Select("select cast(Value as int) as PeriodOffset from sysParams where Parameter='PeriodOffset'", r => r.GetInt32(0)).FirstOrDefault());
                }
                catch
                { }

                // Built only when values come from the report service: a single period from
                // byMonth to byMonth for the logged-in user, with Department and Location left
                // empty.
                List<ReportQueryParam> reportQueryParamList = null;
                if (!_FromEQP)
                {
                    reportQueryParamList = new List<ReportQueryParam>()
                    {
                        new ReportQueryParam()
                        {
                            FromYear = byMonth.Year, FromMonth = byMonth.Month,
                            ToYear = byMonth.Year, ToMonth = byMonth.Month,
                            CurYear = byMonth.Year, CurMonth = byMonth.Month,
                            UserID = _rp.LoginUserID,
                            Department = string.Empty, Location = string.Empty,
                                    key = Guid.NewGuid(),
                        }
                    };
                }

                // Multicast delegates: every += adds one cell's callback, so each GLTRANS row
                // later reaches every cell. A delegate stays null when nothing was added to it,
                // and its query is then skipped.
                AddValue AddDay = null, AddMonth = null, AddYear = null;
                int iValues = 0;
                foreach (var fc in _cols.Columns)
                {
                    // Position of this column's _Today output; _MTD and _YTD follow at +1 and +2,
                    // matching the three Adds below.
                    int iBeginCol = ret.Columns.Count;
                    ret.Columns.Add(fc.ColumnName + "_Today", typeof(decimal));
                    ret.Columns.Add(fc.ColumnName + "_MTD", typeof(decimal));
                    ret.Columns.Add(fc.ColumnName + "_YTD", typeof(decimal));
                    int count = fc.Rows.Count;
                    // A column without rows keeps its three output columns null and uses no slots.
                    if (count == 0)
                    {
                        continue;
                    }
                    var hsDepartment = new HashSet<string>();
                    var hsLocation = new HashSet<string>();
                    // Departments and locations the user may use for this column's report,
                    // lowercased to match the filter and lookup keys.
                    FRPT.DoRead("select ID from Department where dbo.UserCanUsesThisDepartment('" + _rp.LoginUserID.Replace("'", "''") + "',id,'" + fc.ReportNO.ToString() + "')>0", r => hsDepartment.Add(r.GetString(0).ToLower()));
                    FRPT.DoRead("select ID from Location where dbo.UserCanUsesThisLocation('" + _rp.LoginUserID.Replace("'", "''") + "',id,'" + fc.ReportNO.ToString() + "')>0", r => hsLocation.Add(r.GetString(0).ToLower()));
                    // First slot of this column's block, which holds count day slots, then count
                    // month slots, then count year slots.
                    var iBeginVal = iValues;

                    var dt = new DataTable();
                    foreach (var fr in fc.Rows)
                    {
                        // Each scratch column is named after its row so the formula expression can
                        // refer to it by that name.
                        dt.Columns.Add(fr.RowName, typeof(decimal));
                        // The MTD cell's settings drive the day callback and, in EQP mode, the
                        // month callback; the YTD cell's settings drive the year callback.
                        int index = lst.BinarySearch(new CellInfo(fc.ReportNO, fr.RowIID, fc.MTDIID));
                        var ci = lst[index];
                        ci.InitFilter(hsDepartment, hsLocation, mapDepartment, mapLocation);
                        // Slot example: with iBeginVal 0 and three rows, the second row gets day
                        // slot 1, month slot 4 and year slot 7. Each lambda captures the index
                        // variable declared in its own iteration.
                        var iDay = iValues++;
                        AddDay += ConvertForAddValue(ci, (dep, loc, val) => GetValues(dep, loc)[iDay] += val);
                        var iMonth = iDay + count;
                        var iYear = iMonth + count;
                        if (_FromEQP)
                        {
                            AddMonth += ConvertForAddValue(ci, (dep, loc, val) => GetValues(dep, loc)[iMonth] += val);
                            index = lst.BinarySearch(new CellInfo(fc.ReportNO, fr.RowIID, fc.YTDIID));
                            var ci2 = lst[index];
                            ci2.InitFilter(hsDepartment, hsLocation, mapDepartment, mapLocation);
                            AddYear += ConvertForAddValue(ci2, (dep, loc, val) => GetValues(dep, loc)[iYear] += val);
                        }
                        else
                        {
                            // Report-service values go straight into the month and year slots,
                            // keyed by the Department, Location and FVALUE columns of the result,
                            // without cell filters or sign. In this mode the day slots are filled
                            // only by the GLTRANS day query.
                            var dtCell = GetDataTableFromFRPT(fc.ReportNO, fr.RowIID, fc.MTDIID, reportQueryParamList);
                            if (dtCell != null && dtCell.Rows.Count > 0)
                            {
                                var iDeptIndex = dtCell.Columns.IndexOf("Department");
                                var iLocaIndex = dtCell.Columns.IndexOf("Location");
                                var iValIndex = dtCell.Columns.IndexOf("FVALUE");
                                foreach (DataRow row in dtCell.Rows)
                                {
                                    GetValues(Convert.ToString(row[iDeptIndex]), Convert.ToString(row[iLocaIndex]))[iMonth] += Convert.ToDecimal(row[iValIndex]);
                                }

                            }

                            var dtYTD = GetDataTableFromFRPT(fc.ReportNO, fr.RowIID, fc.YTDIID, reportQueryParamList);
                            if (dtYTD != null && dtYTD.Rows.Count > 0)
                            {
                                var iDeptIndex = dtYTD.Columns.IndexOf("Department");
                                var iLocaIndex = dtYTD.Columns.IndexOf("Location");
                                var iValIndex = dtYTD.Columns.IndexOf("FVALUE");
                                foreach (DataRow row in dtYTD.Rows)
                                {
                                    GetValues(Convert.ToString(row[iDeptIndex]), Convert.ToString(row[iLocaIndex]))[iYear] += Convert.ToDecimal(row[iValIndex]);
                                }
                            }
                        }
                    }
                    // The loop already advanced iValues once per row for the day slots, so adding
                    // twice the row count skips past the month and year blocks. With 3 rows it
                    // goes from 0 to 3 to 9.
                    iValues += count * 2;
                    //Formula
                    try
                    {
                        // Adds an expression column over the row columns; for example, the formula
                        // "Sales+Other-Returns" becomes "Sales + Other - Returns". If the
                        // expression is rejected the column is missing, and this definition
                        // column's outputs stay null.
                        dt.Columns.Add("result", typeof(decimal), BuildFormulaString(GetFormulaList(fc.Formula)));
                    }
                    catch { }
                    // One reusable scratch row: AssignRow loads a block of slots into it and reads
                    // the computed result back.
                    var tmpRow = dt.NewRow();
                    dt.Rows.Add(tmpRow);
                    // Appends this column's step to AssignRow. For today, MTD and YTD in turn, it
                    // copies the count slot values into the scratch row and writes the result
                    // column, at index count, to the output. A failure leaves that one output cell
                    // null without stopping the others.
                    AssignRow += (r, gv) =>
                    {
                        for (var i = 0; i < 3; i++)
                        {
                            try
                            {
                                for (var k = 0; k < count; k++)
                                {
                                    tmpRow[k] = gv[iBeginVal + count * i + k];
                                }
                                r[iBeginCol + i] = tmpRow[count];
                            }
                            catch
                            {
                            }
                        }
                    };
                }

                if (AddDay != null)
                {
                    // Today's transactions from midnight to 23:59:59, grouped by department,
                    // branch, account, sub-account and company.
                    sql = string.Format(@"select DEPT, BRANCH, ACCT as ACC, SUB_ACCT as SUB_ACCT, COY, SUM(VALUE) as Val from GLTRANS
                         where Gltrans_date between '{0}' and '{1}'
                        group by DEPT, BRANCH, ACCT, SUB_ACCT, COY", byDate.ToString("yyyy-MM-dd") + " 00:00:00", byDate.ToString("yyyy-MM-dd") + " 23:59:59");
                    // Connector sources return a DataTable whose values are converted from text.
                    // Other sources stream through a reader, where a row that fails to read or
                    // convert is skipped without notice.
                    if (EQP.IsConnector)
                    {
                        var dt = EQP.GetConnectorDataTable(sql);
                        foreach (DataRow row in dt.Rows)
                        {
                            AddDay(row[0].ToString(), row[1].ToString(), row[2].ToString(), row[3].ToString(), row[4].ToString(), Convert.ToDecimal(row[5].ToString()));
                        }
                    }
                    else
                    {
                        EQP.DoRead(sql, reader =>
                        {
                            try
                            {
                                AddDay(reader.GetString(0), reader.GetString(1), reader.GetValue(2).ToString(), reader.GetValue(3).ToString(), reader.GetValue(4).ToString(), reader.GetDecimal(5));
                            }
                            catch
                            {
                            }
                        });
                    }
                }
                if (AddMonth != null)
                {
                    // Filters on YEAR(Year_end_date) equal to byMonth's year and on period_no
                    // equal to byMonth's month number.
                    sql = "select DEPT, BRANCH, ACCT as ACC, SUB_ACCT as SUB_ACCT, COY, SUM(VALUE) as Val from GLTRANS where YEAR(Year_end_date) = " + byMonth.Year + " and period_no = " + byMonth.Month + " group by DEPT, BRANCH, ACCT, SUB_ACCT, COY";
                    if (EQP.IsConnector)
                    {
                        var dt = EQP.GetConnectorDataTable(sql);
                        foreach (DataRow row in dt.Rows)
                        {
                            AddMonth(row[0].ToString(), row[1].ToString(), row[2].ToString(), row[3].ToString(), row[4].ToString(), Convert.ToDecimal(row[5].ToString()));
                        }
                    }
                    else
                    {
                        EQP.DoRead(sql, reader =>
                        {
                            try
                            {
                                AddMonth(reader.GetString(0), reader.GetString(1), reader.GetValue(2).ToString(), reader.GetValue(3).ToString(), reader.GetValue(4).ToString(), reader.GetDecimal(5));
                            }
                            catch
                            {
                            }
                        });
                    }
                }
                if (AddYear != null)
                {
                    // Takes every period whose Year_end_date falls in byMonth's year.
                    sql = "select DEPT, BRANCH, ACCT as ACC, SUB_ACCT as SUB_ACCT, COY, SUM(VALUE) as Val from GLTRANS where YEAR(Year_end_date) = " + byMonth.Year + " group by DEPT, BRANCH, ACCT, SUB_ACCT, COY";
                    if (EQP.IsConnector)
                    {
                        var dt = EQP.GetConnectorDataTable(sql);
                        foreach (DataRow row in dt.Rows)
                        {
                            AddYear(row[0].ToString(), row[1].ToString(), row[2].ToString(), row[3].ToString(), row[4].ToString(), Convert.ToDecimal(row[5].ToString()));
                        }
                    }
                    else
                    {
                        EQP.DoRead(sql, reader =>
                        {
                            try
                            {
                                AddYear(reader.GetString(0), reader.GetString(1), reader.GetValue(2).ToString(), reader.GetValue(3).ToString(), reader.GetValue(4).ToString(), reader.GetDecimal(5));
                            }
                            catch
                            {
                            }
                        });
                    }
                }
                // Creates one output row per accumulator; an accumulator exists for each
                // department and location that passed at least one cell's filter or appeared in
                // report-service data.
                if (_mapValue.Count > 0)
                {
                    foreach (var v in _mapValue)
                    {
                        var row = ret.NewRow();
                        AssignRow(row, v.Value);
                        ret.Rows.Add(row);
                    }
                }

                // The host's filters from the embed parameters become a DataView RowFilter, and
                // ToTable copies the matching rows into a new table.
                if (dtDep != null && dtLoc != null)
                {
                    var exFilter = new FRPTExtendedCommon();
                    exFilter.GetDepartMentDT(dtDep);
                    exFilter.GetLocationDT(dtLoc);
                    var filterSql = exFilter.GetFilterSQL(_ep.Filters, _ep.TableFilter, _ep.Pivots, dtDep, dtLoc);
                    ret.DefaultView.RowFilter = filterSql["Filter"];
                    ret = ret.DefaultView.ToTable();

                }

                // Finds the DepartmentTypeID column by name and deletes rows where it is empty,
                // walking backwards so a removal does not shift rows still to be checked. This
                // drops rows whose department is missing from the tree or is listed by
                // GetDepartmentType.
                if (FICParams.EnableDepartmentType)
                {
                    var depIndex = -1;
                    foreach (DataColumn dtcolumn in ret.Columns)
                    {
                        depIndex = depIndex + 1;
                        if (dtcolumn.ColumnName.ToLower().Contains("departmenttypeid"))
                        {
                            break;
                        }
                    }
                    if (depIndex >= 0)
                    {
                        for (var i = ret.Rows.Count - 1; i >= 0; i--)
                        {
                            if (ret.Rows[i][depIndex] == null || string.IsNullOrEmpty(ret.Rows[i][depIndex].ToString().Trim()))
                            {
                                ret.Rows.RemoveAt(i);
                            }
                        }
                    }
                }

                try
                {
                    // The service's as-of time is attached as the RefreshTime extended property; a
                    // failure leaves the property unset.
                    ret.ExtendedProperties["RefreshTime"] = FRPTService.GetAsOfDatetime();
                }
                catch
                {
                }
                return ret;
            }
            /// <summary>
            /// Splits a formula that uses only + and - into tokens: first on '+', then each piece
            /// on '-', trimming operands and putting the operators back. For example, "A + B-C"
            /// gives A, +, B, -, C, and an empty formula gives an empty list.
            /// </summary>
            private List<String> GetFormulaList(string strFormula)
            {
                var retList = new List<string>();
                if (!string.IsNullOrEmpty(strFormula))
                {
                    var strFormulaArr = new List<string>();
                    strFormulaArr = strFormula.Split('+').ToList();
                    for (int i = 0; i < strFormulaArr.Count; i++)
                    {
                        var detailArr = strFormulaArr[i].Split('-').ToList();
                        if (detailArr.Count > 0)
                        {
                            for (int n = 0; n < detailArr.Count; n++)
                            {
                                retList.Add(detailArr[n].Trim());
                                if (n < detailArr.Count - 1)
                                {
                                    retList.Add("-");
                                }
                            }
                        }
                        if (i < strFormulaArr.Count - 1)
                        {
                            retList.Add("+");
                        }
                    }
                }

                return retList;
            }
            /// <summary>
            /// Joins the tokens back together, surrounding operators with spaces and escaping
            /// operand names for DataTable expression syntax.
            /// </summary>
            private string BuildFormulaString(List<string> list)
            {
                var strFormula = new StringBuilder();
                foreach (var s in list)
                {
                    if (s.Equals("+") || s.Equals("-"))
                    {
                        strFormula.AppendFormat(" {0} ", s);
                    }
                    else
                    {
                        strFormula.Append(EscapeValue(s));
                    }
                }
                return strFormula.ToString();
            }
            /// <summary>
            /// Wraps a name in brackets when it contains any of the listed characters, so "Net (A)"
            /// becomes "[Net (A)]". A ']' is rewritten as "\]" first so it cannot close the bracket
            /// early.
            /// </summary>
            private string EscapeValue(string valueWithoutWildcards)
            {
                var sb = new StringBuilder();
                var valueNeedsEscaping = false;
                for (var i = 0; i < valueWithoutWildcards.Length; i++)
                {
                    switch (valueWithoutWildcards[i])
                    {
                        case '*':
                        case '%':
                        case '[':
                        case ']':
                        case '\'':
                        case '"':
                        case '#':
                        case '(':
                        case ')':
                        case '/':
                        case '=':
                        case '>':
                        case '<':
                        case '^':
                        case '&':
                        case '|':
                        case '~':
                        case '\\':
                            valueNeedsEscaping = true;
                            break;
                        default:
                            break;
                    }
                    if (valueNeedsEscaping)
                    {
                        break;
                    }
                }
                if (valueWithoutWildcards.Contains("]"))
                {
                    valueWithoutWildcards = valueWithoutWildcards.Replace("]", "\\]");
                }
                if (valueNeedsEscaping)
                {
                    sb.Append("[").Append(valueWithoutWildcards).Append("]");
                }
                else
                {
                    sb.Append(valueWithoutWildcards);
                }
                return sb.ToString();
            }
            /// <summary>
            /// Reads the current definition format first. If that fails, it converts the older
            /// FRPTColumns format, turning each cell into a row named by CellName. An exception
            /// from that fallback is not caught here.
            /// </summary>
            public static DailySalesFRPTColumns LoadFRPTColumns(string strCols)
            {
                DailySalesFRPTColumns fRets = null;
                try
                {
                    fRets = SerializerHelper.Deserialize<DailySalesFRPTColumns>(strCols);
                }
                catch
                {
                    fRets = new DailySalesFRPTColumns();
                    var fc2s = SerializerHelper.Deserialize<FRPTColumns>(strCols);
                    fRets.EQPConnection = fc2s.EQPConnection;
                    foreach (var fc2 in fc2s.Columns)
                    {
                        var fc = new DailySalesFRPTColumn();
                        fRets.Columns.Add(fc);
                        fc.ColumnName = fc2.ColumnName;
                        fc.Formula = fc2.Formula;
                        foreach (var fr2 in fc2.Cells)
                        {
                            var fr = new DailySalesFRPTRow();
                            fc.Rows.Add(fr);
                            fr.RowName = fr2.CellName;
                            fr.RowIID = new Guid(fr2.RowNO);
                            // ReportNO is taken from the first cell, and later cells' report IDs
                            // are not read.
                            if (fc.ReportNO == Guid.Empty)
                            {
                                fc.ReportNO = new Guid(fr2.ReportNO);
                            }
                            // The first cell's column fills both MTD and YTD, and each later cell
                            // overwrites YTD only. Cells in columns C1, C2 and C3 therefore give
                            // MTD C1 and YTD C3.
                            if (fc.MTDIID == Guid.Empty)
                            {
                                fc.MTDIID = fc.YTDIID = new Guid(fr2.ColumnNO);
                            }
                            else
                            {
                                fc.YTDIID = new Guid(fr2.ColumnNO);
                            }
                        }
                    }
                }
                return fRets;
            }
            /// <summary>
            /// Schema counterpart of GetDataTable: the same fixed columns, the optional type
            /// columns and three decimal columns per definition column, in the same order, so the
            /// data matches the advertised schema.
            /// </summary>
            public static DataTable GetExternalDataTableSchema(RelationParameters parameter)
            {
                FIError.Properties[FICProperty.DTName] = parameter.DTName;
                FIError.Properties[FICProperty.DCName] = parameter.DCName;
                var fRets = LoadFRPTColumns(parameter.DTParameters);
             
                var dt = new System.Data.DataTable();
                dt.Columns.Add("Department", typeof(string));
                dt.Columns.Add("Location", typeof(string));
                dt.Columns.Add("DepartmentName", typeof(string));
                dt.Columns.Add("LocationName", typeof(string));
                if (FICParams.EnableDepartmentType)
                {
                    dt.Columns.Add("DepartmentTypeID", typeof(string));
                    dt.Columns.Add("DepartmentTypeName", typeof(string));
                }
                foreach (var fc in fRets.Columns)
                {
                    dt.Columns.Add(fc.ColumnName + "_Today", typeof(decimal));
                    dt.Columns.Add(fc.ColumnName + "_MTD", typeof(decimal));
                    dt.Columns.Add(fc.ColumnName + "_YTD", typeof(decimal));
                }
                return dt;
            }

            /// <summary>
            /// Returns connstr with its Initial Catalog replaced by dbname, rebuilt through
            /// SqlConnectionStringBuilder.
            /// </summary>
            private String ChangeDBName(String dbname, String connstr)
            {
                var builder = new SqlConnectionStringBuilder(connstr);
                builder.InitialCatalog = dbname;
                return builder.ToString();
            }
            /// <summary>
            /// The FIC database is opened on first use from the host's connection string; it is
            /// read here only to look up the EQP connection.
            /// </summary>
            private Database FIC
            {
                get
                {
                    return _fic ?? (_fic = new Database(System.Data.SqlClient.SqlClientFactory.Instance, FICHostEnvironment.FICDbConnectionString));
                }
            }
            /// <summary>
            /// The EQP connection is created on first use from the DataConnection row named by the
            /// definition's EQPConnection. A missing row, an empty string or an unsupported type
            /// throws, and nothing is cached, so the next access tries again.
            /// </summary>
            private Database EQP
            {
                get
                {
                    if (_eqp == null)
                    {
                        int type = 0;
                        String conStr = null;
                        // The value DoRead returns is treated as the number of rows read, so zero
                        // means the configured connection ID has no row.
                        if (FIC.DoRead("select ConnectionType,ConnectionString from DataConnection where IID='" + _cols.EQPConnection.ToString() + "'", r =>
                        {
                            type = r.GetInt32(0);
                            conStr = r.GetString(1);
                        }) == 0)
                        {
                            throw new Exception("not exsits eqp connection '" + _cols.EQPConnection.ToString() + "'");
                        }
                        if (String.IsNullOrEmpty(conStr))
                        {
                            throw new Exception("eqp unavailable.");
                        }
                        // Stored strings may be encrypted, and DecryptConnectionString also cuts
                        // off the trailing '@' sections.
                        conStr = DecryptConnectionString(conStr);
                        // Types 0, 1, 2 and 3 select the SqlClient, Oracle, Odbc and OleDb
                        // factories, 6 also uses OleDb, and 12 uses the string-only Database
                        // constructor. Types 4, 5 and 7 leave _eqp null and end in the
                        // unsupported-type exception, and any other number falls back to Odbc.
                        switch (type)
                        {
                            case 0:
                                {
                                    _eqp = new Database(System.Data.SqlClient.SqlClientFactory.Instance, conStr);
                                    break;
                                }
                            case 1:
                                {
                                    _eqp = new Database(OracleClientFactory.Instance, conStr);
                                    break;
                                }
                            case 2:
                                {
                                    _eqp = new Database(System.Data.Odbc.OdbcFactory.Instance, conStr);
                                    break;
                                }
                            case 3:
                                {
                                    _eqp = new Database(System.Data.OleDb.OleDbFactory.Instance, conStr);
                                    break;
                                }
                            case 6:
                                {
                                    _eqp = new Database(OleDbFactory.Instance, conStr);
                                    break;
                                }
                            case 12:
                                {
                                    _eqp = new Database(conStr);
                                    break;
                                }
                            case 4:
                                {
                                    break;
                                }
                            case 5:
                                {
                                    break;
                                }
                            case 7:
                                {
                                    break;
                                }
                            default:
                                {
                                    _eqp = new Database(System.Data.Odbc.OdbcFactory.Instance, conStr);
                                    break;
                                }
                        }
                        if (_eqp == null)
                        {
                            throw new Exception("eqp connection type no supported.");
                        }
                    }
                    return _eqp;
                }
            }
            /// <summary>
            /// The FRPT database is opened on first use from FrsDbConnectionString and holds the
            /// report definitions, filters, trees and parameters read above.
            /// </summary>
            private Database FRPT
            {
                get
                {
                    if (_frpt == null)
                    {
                        _frpt = new Database(System.Data.SqlClient.SqlClientFactory.Instance, FRSParam.FrsDbConnectionString);
                    }
                    return _frpt;
                }
            }
        }
    }
}
