/*
 * Reads an Excel workbook named in serialized settings and turns one sheet, or a single cell of
 * it, into a DataTable. The public entry points take RelationParameters, deserialize the
 * connection string into WebFilePath and the table settings into ExcelEntity, load the workbook's
 * tables through the external Excel client, and pick the sheet by name. When ExcelEntity.Cell is
 * set, the result is a one-column decimal table holding that cell's value. Otherwise the matching
 * sheet table is returned with trimmed column names. GetExpectResult serves helper commands,
 * including a share check that maps and then deletes a network share by running net.exe.
 */
using FI.FIC.DataProviders.ChartItems;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// Get external Excel datatable.
    /// </summary>
    public class ExcelDataTable
    {
        /// <summary>
        /// Loads data for the settings in parameters: DCParameters holds the serialized WebFilePath
        /// and DTParameters holds the serialized ExcelEntity.
        /// </summary>
        public DataTable GetExternalDataTable(Extended.RelationParameters parameters)
        {
            return GetMarketShareData(parameters.DCParameters, parameters.DTParameters);
        }

        /// <summary>
        /// Returns only the column layout for the same two serialized settings; in cell mode no
        /// workbook is opened.
        /// </summary>
        public DataTable GetExternalDataTableSchema(Extended.RelationParameters parameters)
        {
            return GetMarketShareSchema(parameters.DCParameters, parameters.DTParameters);
        }

        private DataTable GetMarketShareData(string strCon, string strDT)
        {
            DataTable dt = null;
            
            // Both settings are deserialized before the try, so an exception from these calls is
            // not wrapped by the error codes below.
            WebFilePath wfp = SerializerHelper.Deserialize<WebFilePath>(strCon);
            ExcelEntity ee = null;
            ee = SerializerHelper.Deserialize<ExcelEntity>(strDT);

            dt = new DataTable();

            DataTable[] dts = null;
            try
            {
                // In cell mode the output column is declared up front as decimal and named by
                // ColumnName, and the workbook is read with the flag false; sheet mode reads it
                // with true.
                if (!string.IsNullOrEmpty(ee.Cell))
                {
                    dt.Columns.Add(ee.ColumnName, typeof(Decimal));
                    dts = Zenlanix.ExcelClient.GetTables(ee.Document, false, wfp.UserName, wfp.Password);
                }
                else
                {
                    dts = Zenlanix.ExcelClient.GetTables(ee.Document, true, wfp.UserName, wfp.Password);
                }
            }
            catch (UriFormatException formatException)
            {
                // Each catch wraps the failure in an FIError with its own code plus the original
                // text. FileNotFoundException and FileLoadException must stay above IOException,
                // which they derive from, or the compiler rejects the later catches. A
                // UriFormatException shares its code with a missing file.
                throw FIError.Exception(1694670849u, 
                    $"{"Error: " + formatException.Message}\r\n    {formatException.ToString()}");
            }
            catch (System.IO.FileNotFoundException notFoundException)
            {
                throw FIError.Exception(1694670849u, 
                    $"{"Error: " + notFoundException.Message}\r\n    {notFoundException.ToString()}");
            }
            catch (System.IO.FileLoadException loadException)
            {
                throw FIError.Exception(1694670851u, 
                    $"{"Error: " + loadException.Message}\r\n    {loadException.ToString()}");
            }
            catch (System.IO.IOException ioException)
            {
                throw FIError.Exception(1694670850u, 
                    $"{"Error: " + ioException.Message}\r\n    {ioException.ToString()}");
            }
            catch (Exception ex)
            {
                throw FIError.Exception(1694670848u,
                     $"{"Error: " + ex.Message}\r\n    {ex.ToString()}");
            }

            // Records whether any table matched the sheet name; an empty matching sheet still
            // counts as found.
            bool isHave = false;
            if (dts != null)
            {
                foreach (var item in dts)
                {
                    // Names match case-insensitively against the sheet name with a trailing $,
                    // plain or in single quotes. For example, SheetName "Sales" matches "sales$"
                    // or "'sales$'". Only the first match is used because of the break below.
                    if (item != null)
                        if (item.TableName.ToLower() != ee.SheetName.ToLower() + "$" && item.TableName.ToLower() != ("'" + ee.SheetName.ToLower() + "$'"))
                        {
                            continue;
                        }
                        else
                        {
                            isHave = true;
                            //取某个单元格的值
                            if (!string.IsNullOrEmpty(ee.Cell))
                            {
                                // If the matching sheet has no rows or no columns, no row is added
                                // and the one-column table comes back empty.
                                if (item.Rows.Count > 0 && item.Columns.Count > 0)
                                {
                                    try
                                    {
                                        // For example, Cell "B3" gives Col 1 and Row 2, both
                                        // zero-based. A position that can't be read, or a value
                                        // Decimal.Parse rejects under the current culture, ends in
                                        // the wrapped cell-data error below.
                                        ExcelCell ec = GetExcelColumnNuber(ee.Cell);
                                        decimal result = Decimal.Parse(item.Rows[ec.Row][ec.Col].ToString());
                                        // Scales the stored fraction, so 0.25 becomes 25.
                                        if (ee.IsPercent)
                                        {
                                            result = result * 100;
                                        }

                                        DataRow dr = dt.NewRow();
                                        dr[0] = result;
                                        dt.Rows.Add(dr);
                                        isHave = true;
                                    }
                                    catch (Exception exc)
                                    {
                                        throw FIError.Exception(1694670853u, 
                                            $" Get Excel Cell's Data Error: {exc.ToString()}", exc);
                                    }
                                }
                            }
                            else
                            {
                                // In sheet mode the loaded sheet table itself becomes the result,
                                // and its column names and captions are trimmed in place.
                                dt = item;
                                foreach (DataColumn dc in dt.Columns)
                                {
                                    dc.ColumnName = dc.ColumnName.Trim();
                                    dc.Caption = dc.Caption.Trim();
                                }
                            }
                            break;
                        }

                }
            }
            // No table with the sheet's name, or a null table list, raises the sheet error.
            if (!isHave)
            {
                throw FIError.Exception(1694670852u, "Excel Sheets is Error.");
            }

            // The result is renamed to the bare sheet name, dropping the $ and any quotes.
            dt.TableName = ee.SheetName;
            return dt;
        }

        /// <summary>
        /// Get ECell numbers of Row and Col.
        /// </summary>
        /// <param name="Cell"></param>
        /// <returns></returns>
        private ExcelCell GetExcelColumnNuber(string Cell)
        {
            string strCol = "";
            string strRow = "";
            // Both fields start at -1, which stays when that part of the reference can't be read.
            ExcelCell ec = new ExcelCell { Col = -1, Row = -1 };
            char[] c = Cell.ToCharArray();
            bool isNumber = true;
            // Scans from the last character. Trailing digits form the row text, and from the first
            // non-digit on, every remaining character goes to the column text, so "AB12" splits
            // into "AB" and "12".
            for (int i = Cell.Length - 1; i >= 0; i--)
            {
                if (isNumber)
                {
                    isNumber = Char.IsNumber(c[i]);
                }
                if (isNumber)
                {
                    strRow = c[i].ToString() + strRow;
                }
                else
                {
                    strCol = c[i].ToString() + strCol;
                }
            }

            if (strCol != "")
            {
                ec.Col = GetColNumber(strCol);
            }

            // Converts the one-based row to zero-based, so "12" gives 11; "0" or no digits leaves
            // -1.
            if (strRow != "" && int.Parse(strRow) >= 1)
            {
                ec.Row = int.Parse(strRow) - 1;
            }

            return ec;
        }

        private int GetColNumber(string strCol)
        {
            int NumCol = 0;
            if (strCol != "")
            {
                try
                {
                    char[] c = strCol.ToUpper().ToCharArray();
                    for (int i = 0; i < c.Length; i++)
                    {
                        // Reads the letters as base-26 digits with A = 1. For example, "AB" is
                        // 1*26 + 2 = 28, which the decrement below turns into the zero-based
                        // column 27.
                        NumCol = NumCol + int.Parse((((c[i] - 64) * Math.Pow(26, (c.Length - 1 - i)))).ToString());
                    }
                    if (NumCol > 0)
                    {
                        NumCol = NumCol - 1;
                    }

                    return NumCol;
                }
                catch
                {
                    // Any exception during conversion gives -1 as the column.
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        private DataTable GetMarketShareSchema(string strCon, string strDT)
        {
            DataTable dt = null;
            
            WebFilePath wfp = SerializerHelper.Deserialize<WebFilePath>(strCon);
            ExcelEntity ee = null;
            ee = SerializerHelper.Deserialize<ExcelEntity>(strDT);

            // The table name is the bare sheet name, the same name GetMarketShareData gives its
            // result.
            dt = new DataTable { TableName = ee.SheetName };

            //excel列表单元格的情况
            if (!string.IsNullOrEmpty(ee.Cell))
            {
                // In cell mode the schema is the single decimal column, built without opening the
                // workbook.
                dt.Columns.Add(ee.ColumnName, typeof(Decimal));
            }
            else//excel sheet的情况
            {
                DataTable[] dts;
                try
                {
                    // Sheet mode reads the workbook with the same flag as data loading, so column
                    // names and types line up with the data. Failures are rethrown as a plain
                    // Exception, not an FIError code.
                    dts = Zenlanix.ExcelClient.GetTables(ee.Document, true, wfp.UserName, wfp.Password);
                }
                catch (Exception ex)
                {
                    throw new Exception($"{"Error: " + ex.Message}\r\n    {ex.ToString()}");
                }
                if (dts != null)
                {
                    // Unlike data loading there is no break, so columns from every table whose
                    // name matches are added; no match leaves a table with no columns.
                    foreach (var item in dts)
                    {
                        if (item != null)
                            if (item.TableName.ToLower() != ee.SheetName.ToLower() + "$" && item.TableName.ToLower() != ("'" + ee.SheetName.ToLower() + "$'"))
                            {
                                continue;
                            }
                            else
                            {
                                foreach (DataColumn dc in item.Columns)
                                {
                                    dt.Columns.Add(dc.ColumnName.Trim(), dc.DataType);
                                }
                            }

                    }
                }
            }

            return dt;
        }

        public string GetExpectResult(Extended.RelationParameters parameters, string cmdType)
        {
            // Command names match case-insensitively; an unknown command returns an empty string.
            switch (cmdType.ToLower())
            {
                case "getdcinfo":
                    return GetMarketShareDCInfo(parameters.CmdParameters);

                case "getservername":
                    return GetMarketShareServerName(parameters.DCParameters);

                case "checkdcinfo":
                    return CheckDCInfo(parameters.DCParameters);

                case "checkdtinfo":
                    // For a table check, CmdParameters carries the serialized ExcelEntity.
                    return CheckDataTableInfo(parameters.DCParameters, parameters.CmdParameters);

                default:
                    return "";
            }
        }

        private string GetMarketShareDCInfo(string strCon)
        {
            try
            {
                WebFilePath wfp = SerializerHelper.Deserialize<WebFilePath>(strCon);
                string result = "(Local Server)";
                // A remote share is described by path and user name with the password masked.
                // Input that can't be deserialized is returned unchanged.
                if (!wfp.IsLocal)
                {
                    result = "Path Name: " + wfp.FilePath + "\r\nUser Name: " + wfp.UserName + "\r\nPassword: ****** ";
                }

                return result;
            }
            catch
            {
                return strCon;
            }
        }

        private string GetMarketShareServerName(string strCon)
        {
            string serverName = "";

            try
            {
                WebFilePath wfp = SerializerHelper.Deserialize<WebFilePath>(strCon);
                // Only a remote share yields a server name, namely its file path; local settings
                // and unreadable input give an empty string.
                if (!wfp.IsLocal)
                {
                    serverName = wfp.FilePath;
                }
                return serverName;
            }
            catch
            {
                return serverName;
            }
        }

        /// <summary>
        /// Check data collaction information.
        /// </summary>
        /// <param name="strCon">conect</param>
        /// <returns></returns>
        private string CheckDCInfo(string strCon)
        {
            WebFilePath wfp = null;
            wfp = SerializerHelper.Deserialize<WebFilePath>(strCon);
            // Local files need no share, so they pass without running net.exe. A deserialize
            // failure happens outside the try and is not turned into "0".
            if (wfp.IsLocal)
                return "1";

            bool connected = false;
            try
            {
                // Returns "1" when net.exe maps the share without writing to its error stream; any
                // exception gives "0".
                NetUser(wfp, true);
                connected = true;

                return "1";
            }
            catch (Exception)
            {
                return "0";
            }
            finally
            {
                // The connection is deleted after a successful check, so no mapping is left
                // open; a failure while deleting propagates out of this method.
                if (connected)
                    NetUser(wfp, false);
            }
        }

        /// <summary>
        /// Check data table information.
        /// </summary>
        /// <param name="strCon">connect</param>
        /// <param name="strDT">table</param>
        /// <returns></returns>
        private string CheckDataTableInfo(string strCon, string strDT)
        {
            try
            {
                // Runs a full data load and discards the table. "1" is returned only on success,
                // and every failure reaches the caller unchanged.
                GetMarketShareData(strCon, strDT);
                return "1";
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 连接或断开共享服务器
        /// </summary>
        /// <returns></returns>
        private void NetUser(WebFilePath wfp, bool Connect)
        {
            Process p = new Process();
            string strCmd = "";

            // Runs net.exe with no window and all three streams redirected, so output and errors
            // are captured rather than shown.
            p.StartInfo.FileName = "net.exe";
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;
            // Combining with "\\" gives a path that starts with two backslashes before the
            // file path.
            string path = System.IO.Path.Combine(@"\\",  wfp.FilePath);

            try
            {
                // Connecting builds "use \\path password /user:name", and disconnecting builds
                // "use \\path /delete". Each value is quoted by QuoteArgument.
                if (Connect)
                    strCmd = "use " + QuoteArgument(path) + " " + QuoteArgument(wfp.Password) + " /user:" + QuoteArgument(wfp.UserName);
                else
                    strCmd = "use " + QuoteArgument(path) + " /delete";

                p.StartInfo.Arguments = strCmd;
                p.Start();
                // Closing standard input gives net.exe end of input if it prompts.
                p.StandardInput.Close();
                // Drains standard output before waiting, so the child cannot block on a full
                // output pipe.
                p.StandardOutput.ReadToEnd();
                while (!p.HasExited)
                {
                    p.WaitForExit(1000);
                }
                // Any text on standard error counts as a failure and is thrown with that text.
                string strRst = p.StandardError.ReadToEnd();
                if (strRst != "")
                {
                    throw new Exception("Connection Server Error : " + strRst);
                }
                p.StandardError.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Close and Dispose run whether the command succeeded or not.
                p.Close();
                p.Dispose();
            }
        }

        private static string QuoteArgument(string value)
        {
            // Null or empty becomes "" so the argument position is kept.
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            // Follows the Microsoft C runtime argument convention: backslashes matter only before
            // a quote. Before an embedded quote they are doubled and one more is added to escape
            // it, so a\"b becomes "a\\\"b".
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                }
                else if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                    backslashes = 0;
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                    backslashes = 0;
                }
            }
            // Trailing backslashes are doubled so they don't escape the closing quote, so C:\dir\
            // becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }

    /// <summary>
    /// Connection settings read from DCParameters. FilePath is joined after \\ for net.exe, and
    /// UserName and Password go to both net.exe and the Excel client.
    /// </summary>
    public class WebFilePath
    {
        /// <summary>
        /// 文件物理路径
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// When true, share commands are skipped and the connection info shows as the local server.
        /// </summary>
        public bool IsLocal { get; set; }
    }

    /// <summary>
    /// Table settings read from DTParameters; a non-empty Cell switches from whole-sheet mode to
    /// single-cell mode.
    /// </summary>
    public class ExcelEntity
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string Document { get; set; }
        /// <summary>
        /// Sheet名
        /// </summary>
        public string SheetName { get; set; }
        /// <summary>
        /// 列名 
        /// </summary>
        public string ColumnName { get; set; }
        /// <summary>
        /// 单元格名
        /// </summary>
        public string Cell { get; set; }

        /// <summary>
        /// Used only in cell mode, where the value is multiplied by 100.
        /// </summary>
        public bool IsPercent { get; set; }
    }

    /// <summary>
    /// Zero-based position inside a sheet table; -1 marks a part that could not be read.
    /// </summary>
    public class ExcelCell
    {
        public int Col { get; set; }
        public int Row { get; set; }
    }
}
