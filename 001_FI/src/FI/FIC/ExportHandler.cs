/*
 * Exports chart data to Excel and tracks each export so a caller can poll for it.
 * ExportChart2Excel deserializes the chart on the caller's thread, and a new thread then converts
 * the grid to a workbook. That thread stores the workbook, or an error message, in the
 * subscription cache under a GUID for a day and writes an audit trail; IsExportToFileComplete
 * reads that cache entry. The other helpers copy a file to a configured local or network export
 * directory, write an export log row, build a SpreadsheetML-style sheet from a DataTable by column
 * name or caption, and read a table back from Excel XML.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Chart;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.DataProviders.ChartItems;
using FI.FIC.Export;
using FI.FIC.Models;
using FI.FIC.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace FI.FIC
{
    /// <summary>
    /// 导出帮助类
    /// </summary>
    public class ExportHandler
    {
        /// <summary>
        /// 导出为excel文件
        /// </summary>
        /// <param name="chartdata">图表对象的json序列化结果</param>
        /// <param name="chattype">图表类型</param>
        /// <param name="OrderColumnNames">需要在excel中显示的列的顺序 从左到右</param>
        /// <param name="CustomColumnNames">需要修改的列的显示名</param>
        /// <returns>返回GUID，需要再次请求 IsExportToFileComplete（guid） 来判断数据是否准备好</returns>
        public static string ExportChart2Excel(string chartdata, string chartPivots, string chattype, string[] OrderColumnNames, string[] CustomColumnNames, bool showRefreshTime, string userIid, string userName, string languageCode)
        {
            // The GUID is both the cache key and the return value, so the caller must keep it to
            // poll IsExportToFileComplete.
            string uid = Guid.NewGuid().ToString();

            // The positions in this list are fixed. DoExprotToExcel reads them back by index and
            // casts them, so any change must be made in both places.
            List<object> parameters = new List<object>();
            parameters.Add(uid);//0
            // Deserialization runs on the calling thread, so bad JSON throws to the caller before
            // any thread is started.
            parameters.Add(PrintHelper.DeserializeJson(chartdata, chattype, chartPivots, ""));//1
            parameters.Add(languageCode);//2
            parameters.Add(OrderColumnNames);//3
            parameters.Add(CustomColumnNames);//4
            parameters.Add(showRefreshTime);//5
            parameters.Add(userIid);//6
            parameters.Add(userName);//7
            // The method returns as soon as the thread starts; the file is not ready yet, and the
            // outcome shows up only in the cache.
            Thread th = new Thread(DoExprotToExcel);
            th.Start(parameters);

            return uid;
        }

        /// <summary>
        /// Thread body. On success the cache entry has Data set; on failure it has an ErrorMessage
        /// and no Data, and the error is logged. Because of the cast to GridResult, only grid
        /// results can export, and any other result ends in the catch.
        /// </summary>
        private static void DoExprotToExcel(object obj)
        {
            List<object> parameters = obj as List<object>;
            string uid = parameters[0].ToString();
            ChartResultBase cb = (ChartResultBase)parameters[1];
            string languageCode = (string)parameters[2];
            string[] OrderColumnNames = (string[])parameters[3];
            string[] CustomColumnNames = (string[])parameters[4];
            bool showRefreshTime = (bool)parameters[5];
            string userIid = (string)parameters[6];
            string userName = (string)parameters[7];
            CacheExportData cad = new CacheExportData();

            cad.Key = uid;
            try
            {
                // Localized captions for the converter, keyed by English column names.
                Dictionary<string, string> xmlResDict = new Dictionary<string, string>()
                    {
                        { "Level", ResManager.GetLanguage(languageCode, "VALRITRA_ZALVITRA_CLIENT_MODULES_DATATABLEWIZARD_A097") },
                        { "Pin", ResManager.GetLanguage(languageCode, "VALRITRA_ZALVITRA_CHARTS_ALERT_PIN") },
                        { "Create Time",ResManager.GetLanguage(languageCode, "VALRITRA_ZALVITRA_CHARTS_ALERT_CREATETIME") },
                        { "Message Content",ResManager.GetLanguage(languageCode, "VALRITRA_ZALVITRA_CHARTS_ALERT_CONTENT") }
                    };
                WeltaRelor fe = new WeltaRelor(xmlResDict, OrderColumnNames, CustomColumnNames);
                fe.ShowRefreshTime = showRefreshTime;
                cad.Data = fe.ConvertToExcel((GridResult)cb);
                //文件先临时放入缓存
                SubscribeCacheManager.SetExcelData(uid, cad, 60 * 60 * 24);//24h
                {
                    // The cache is written before auditing. If auditing then throws, the catch
                    // stores the entry again with ErrorMessage set but with Data still set, so
                    // polling still reports true.
                    string destFileName = Guid.NewGuid().ToString() + ".xlsx";
                    string pivotInfo = "";
                    string ext = ".xlsx";
                    // On the server app, the audit receives the pivot selections as JSON and, in
                    // place of the file extension, the chart name, "@Blank@" and the user name.
                    if (FI.FIC.FICHostEnvironment.HostPlatForm == PlatForms.ServerApp)
                    {
                        pivotInfo = ExportHandler.GeneratePivotInfo(cb.Pivots);
                        ext = cb.Name + "@Blank@" + userName;
                    }
                    FICHostEnvironment.WriteExportAuditTrail(userIid, "Chart", cb.IID, pivotInfo, destFileName, ext, cad.Data);
                }

            }
            catch (Exception ex)
            {
                cad.ErrorMessage = ex.Message;
                //文件先临时放入缓存
                SubscribeCacheManager.SetExcelData(uid, cad, 60 * 60 * 24);//24h
                FICHostEnvironment.WriteLogAsyc("Error", "ZALVITRA", "FI.ZALVITRA.ExportHandler.DoExprotToExcel()", ex.Message, ex.ToString());
            }
        }

        /// <summary>
        /// Copies the file at fullpath into the configured export directory under destFileName and
        /// returns the destination path. With no directory configured, it returns an empty string.
        /// A directory that starts with \\ is copied through FileCopy with the stored credentials.
        /// Otherwise the directory is created if it is missing and any existing file is
        /// overwritten.
        /// </summary>
        public static string SaveFile(string fullpath, string destFileName)
        {
            ExportLogFileConfig logFileConfigInfo = GetDesDirectory();
            string destPath = string.Empty;
            if (!string.IsNullOrEmpty(logFileConfigInfo.directory))
            {
                destPath = logFileConfigInfo.directory + "\\" + destFileName;
                //network share, needs share credentials
                if (logFileConfigInfo.directory.StartsWith(@"\\"))
                {
                    FileCopy(fullpath, destPath, logFileConfigInfo.directory, logFileConfigInfo.user, logFileConfigInfo.password);
                }
                //local
                else
                {
                    if (!System.IO.Directory.Exists(logFileConfigInfo.directory))
                    {
                        System.IO.Directory.CreateDirectory(logFileConfigInfo.directory);
                    }
                    System.IO.File.Copy(fullpath, destPath, true);
                }
            }

            return destPath;
        }

        /// <summary>
        /// Reads the export target from the connection info registered under
        /// FICParams.ExportDirectory. Its connection string is XML whose root holds Directory, User
        /// and Pwd elements. Each missing element leaves its field null, and a blank setting or an
        /// empty connection string leaves every field null.
        /// </summary>
        private static ExportLogFileConfig GetDesDirectory()
        {
            ExportLogFileConfig logFileConfigInfo = new ExportLogFileConfig();
            string exportDir = FICParams.ExportDirectory;
            if (!string.IsNullOrEmpty(exportDir))
            {
                DCConnectionString dcConnectionString = DataTableSecurity.GetDCConnectionStringInfo(exportDir);
                if (!string.IsNullOrEmpty(dcConnectionString.ConnectionString))
                {
                    // XDocument.Parse throws on text that is not XML, and that exception reaches
                    // the caller.
                    XDocument xDoc = XDocument.Parse(dcConnectionString.ConnectionString);
                    if (xDoc.Root != null)
                    {
                        XElement elem = xDoc.Root.Element("Directory");
                        if (elem != null)
                        {
                            logFileConfigInfo.directory = elem.Value;
                        }
                        elem = xDoc.Root.Element("User");
                        if (elem != null)
                        {
                            logFileConfigInfo.user = elem.Value;
                        }
                        elem = xDoc.Root.Element("Pwd");
                        if (elem != null)
                        {
                            logFileConfigInfo.password = elem.Value;
                        }
                    }
                } 
            }
            return logFileConfigInfo;
        }

        /// <summary>
        /// Serializes each pivot's IID, caption and selected values into a JSON array; null pivots
        /// give "[]".
        /// </summary>
        public static string GeneratePivotInfo(Pivot[] chartPivots)
        {
            ExportPivotInfo[] info;
            if (chartPivots != null)
            {
                info = chartPivots.Select(p => new ExportPivotInfo() { IID = p.IID, Caption = p.Caption, Values = p.SelectedValues }).ToArray();
            }
            else
            {
                info = new ExportPivotInfo[] { };
            }
            string pivotInfo = JsonConvert.SerializeObject(info);

            return pivotInfo;
        }

        /// <summary>
        /// Writes one ExportLog row with a new GUID id and the current UTC time. The values follow
        /// in the same order as the {0} to {8} markers.
        /// </summary>
        public static void SaveLog(string userIid, string userName, string chartIid, string chartName, string pivotInfo, string destPath, string ext)
        {
            string sql = @"insert into ExportLog(IID,UserIID,UserName,ChartIID,ChartName,ExportTime,ExportPivotInfo,FilePath,ExportType) values({0},{1},{2},{3},{4},{5},{6},{7},{8})";
            ManagerBase.FICDbAccess.ExecSQL(sql, Guid.NewGuid().ToString(), userIid, userName, chartIid, chartName, DateTime.UtcNow, pivotInfo, destPath, ext);
        }

        /// <summary>
        /// Maps the share with net use and the given credentials, copies the file with overwrite,
        /// then removes the mapping. Returns 0 on success. Returns -1 on any exception, or when the
        /// server path, user name or password contains a double quote, because each of these is
        /// placed inside quotes on the command line.
        /// </summary>
        public static int FileCopy(string strSource, string strTarget, string ServerPath, string Username, string Password)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            try
            {
                if ((ServerPath ?? "").Contains("\"") || (Username ?? "").Contains("\"") || (Password ?? "").Contains("\""))
                {
                    return -1;
                }
                p.StartInfo.FileName = "net.exe";
                p.StartInfo.Arguments = "use \"" + ServerPath + "\" \"" + Password + "\" /user:\"" + Username + "\" ";
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                p.Start();
                // Only the mapping step is waited on, so the copy starts after net use has
                // finished; the removal step is started and not waited on.
                p.WaitForExit();
                System.IO.File.Copy(strSource, strTarget, true);
                p.StartInfo.Arguments = "use \"" + ServerPath + "\" /delete";
                p.Start();
                p.Close();
            }
            //用户名或密码错误
            catch (System.IO.IOException)
            {
                return -1;
            }
            //文件覆盖错误，或者服务器不存在。拷贝时默认覆盖。
            catch (System.Exception)
            {
                return -1;
            }
            finally
            {
                p.Dispose();
            }
            return 0;
        }
        /// <summary>
        /// 获取导出状况：如果文件导出成功返回true，如果导出出错返回错误信息，否则返回false
        /// </summary>
        /// <param name="tid"></param>
        /// <returns></returns>
        public static string IsExportToFileComplete(string tid)
        {
            string result = "false";
            CacheExportData cad = SubscribeCacheManager.GetExcelData<CacheExportData>(tid);
            if (cad != null)
            {
                if (cad.Data == null)
                {
                    result = cad.ErrorMessage;
                }
                else
                {
                    result = "true";
                }
            }
            return result;
        }

        /// <summary>
        /// export print data with column name
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="exportColumnName">export formatted results based on the column name when it is true</param>
        /// <returns></returns>
        public static string Export(DataTable dt, bool exportColumnName)
        {
            List<string> Columns = new List<string>();
            if (dt != null)
            {
                foreach (DataColumn col in dt.Columns)
                {
                    if (exportColumnName)
                    {
                        Columns.Add(col.ColumnName);
                    }
                    else
                    {
                        Columns.Add(col.Caption);
                    }
                }
            }
            return Export(dt, Columns, exportColumnName);
        }

        /// <summary>
        /// export with column name list
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="Columns">export columns</param>
        /// <param name="exportColumnName">export formatted results based on the column name when it is true</param>
        /// <returns></returns>
        public static string Export(DataTable dt, List<string> Columns, bool ExportColumnName)
        {
            string ColumnsTemplate = @"<Row ss:StyleID=""s63""> ";
            string RowStart = @"<Row>";
            string RowEnd = @"</Row>";
            string ItemTemplate = @"<Cell><Data ss:Type=""String"">{0}</Data></Cell>";

            string template = Res.ExcelTemplate;

            StringBuilder sb = new StringBuilder();
            if (Columns == null)
            {
                Columns = new List<string>();
            }
            if (dt != null)
            {
                sb.AppendLine(ColumnsTemplate);
                foreach (string col in Columns)
                {
                    string val = col;
                    if (val == null)
                    {
                        val = string.Empty;
                    }
                    val = ConvertToXml(val);
                    sb.AppendFormat(ItemTemplate, val);
                    sb.AppendLine();
                }
                sb.AppendLine(RowEnd);
                sb.AppendLine();

                foreach (DataRow row in dt.Rows)
                {
                    sb.AppendLine(RowStart);
                    foreach (string col in Columns)
                    {
                        string val = "";
                        try
                        {
                            if (ExportColumnName)
                            {
                                // A name or caption that is not in the table gives index -1, so
                                // the indexer throws and the catch leaves the cell empty.
                                val = row[dt.FindColumn(col)].ToString();
                            }
                            else
                            {
                                val = row[dt.FindColumnByCaption(col)].ToString();
                            }
                            val = ConvertToXml(val);
                        }
                        catch
                        {
                        }
                        sb.AppendFormat(ItemTemplate, val);
                        sb.AppendLine();
                    }

                    sb.AppendLine(RowEnd);
                    sb.AppendLine();
                }
            }
            template = template.Replace("$RowsTemplate$", sb.ToString());
            return template;
        }

        /// <summary>
        /// Escapes text for XML by wrapping it in an element and taking the text node's markup, so
        /// "a&lt;b" becomes "a&amp;lt;b". Any failure, including content that yields no node,
        /// returns an empty string.
        /// </summary>
        private static string ConvertToXml(string content)
        {
            string xml = "";
            try
            {
                xml = new XElement("XEle", content).FirstNode.ToString();
            }
            catch
            {
            }
            return xml;
        }

        /// <summary>
        /// Loads tables from Excel XML and uses only the first one; if there are none, it throws.
        /// Returns an anonymous object holding each column's name, caption and DBDataType, plus the
        /// table itself.
        /// </summary>
        public static object ImportTargetData(XDocument xml)
        {
            DataTable[] dtArray = FICUtility.LoadFromExcel(xml);
            if (dtArray == null || dtArray.Length == 0)
            {
                throw new Exception("Data table is null.");
            }
            var columnInfo = dtArray[0].Columns.Cast<DataColumn>().Select(c => new { Name = c.ColumnName, Alias = c.Caption, Type = ConvertToType(c.DataType) });
            return new { Columns = columnInfo, Data = dtArray[0] };
        }

        /// <summary>
        /// Maps a CLR column type to DBDataType: float, decimal and double become Float, and Int32
        /// and Int64 become Integer. Any other type, such as Int16 or byte, falls back to String.
        /// </summary>
        public static DBDataType ConvertToType(Type type)
        {
            if (type == typeof(bool))
                return DBDataType.Boolean;
            if (type == typeof(DateTime))
                return DBDataType.DateTime;
            if (type == typeof(float) || type == typeof(Decimal) || type == typeof(Double))
                return DBDataType.Float;
            if (type == typeof(Guid))
                return DBDataType.Guid;
            if (type == typeof(Int32) || type == typeof(Int64))
                return DBDataType.Integer;
            return DBDataType.String;
        }
    }

    public static class DataTableExtension
    {
        /// <summary>
        /// DataColumnCollection.IndexOf returns -1 when no column has that name.
        /// </summary>
        public static int FindColumn(this DataTable dt, string name)
        {
            return dt.Columns.IndexOf(name);
        }

        /// <summary>
        /// Returns the index of the first column whose caption matches exactly, case included, or
        /// -1 if none does.
        /// </summary>
        public static int FindColumnByCaption(this DataTable dt, string caption)
        {
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                if (dt.Columns[i].Caption == caption)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Export target filled in by GetDesDirectory; user and password are used only for paths that
    /// start with \\.
    /// </summary>
    public class ExportLogFileConfig
    {
        public string directory;
        public string user;
        public string password;
    }

    /// <summary>
    /// Shape of each element in the pivot JSON built by GeneratePivotInfo.
    /// </summary>
    public class ExportPivotInfo
    {
        public String IID { get; set; }

        public string Caption { get; set; }

        public string[] Values { get; set; }
    }
}
