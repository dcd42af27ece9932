/*
 * Turns one alert definition into stored messages and notifications. The constructor loads the
 * definition, its key and parameter fields, and its mail and text recipients. CreateAlert then
 * pulls source rows through FiltersHelper and hashes each row's key fields. Rows whose hash is not
 * yet in MessagePool get per-language content, are inserted there, and are sent by mail and text
 * to each active recipient who can see them. The user cache and the MessagePool and MessageData
 * column maps are static and shared by every instance. _dicContent and the mail and text buffers
 * carry state from the insert step to the send step, so construction must come before CreateAlert.
 */
using FI.FIC.Contracts.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using BLObject = FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.DataProviders.DataTableProvider;
using FI.FIC.Models;
using Zenlanix;
using Zenlanix.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Threading;



namespace FI.FIC.DataProviders.Alert
{
    /// <summary>
    /// Each instance serves a single message definition, with MessageID fixed at construction. Run
    /// state (_dicContent, SrcSchemaTable, the body buffers) lives in instance fields.
    /// </summary>
    internal class AlertProductor : ManagerBase
    {
        /// <summary>
        /// Date-time key and row values are written to second precision in this pattern, so the
        /// same instant always hashes and serializes the same way.
        /// </summary>
        private const string DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        private const string SQL_MSG_TYPE = " select * from messagetype where IID='{0}'";
        /// <summary>
        /// Key fields come back sorted by FieldName, and ComputHash walks KeyFields in that order.
        /// The hash input therefore does not depend on how the rows were stored.
        /// </summary>
        private const string SQL_MSG_KEY = " select FieldName,DataType from messagekey where messageid='{0}' order by FieldName asc";
        private const string SQL_MSG_PARAMS = " select Paramname,ParamField,Format,UseDataSource,ShowIDValue from messageparams where messageid='{0}'";
        /// <summary>
        /// Name comes back as an empty literal. The constructor then overwrites it with the cached
        /// user's name, or null when the lookup fails.
        /// </summary>
        private const string SQL_MAILADDRESS = " select b.Email as Address,'' as Name,a.UserID from UserMessageEmail a,UserEmail b where a.UserEmailID=b.IID and a.MessageID='{0}'";
        private const string SQL_TEXTADDRESS = " select b.TextMessage as Address,'' as Name,a.UserID from UserMessageEmail a,UserTextMessage b where a.UserTextIID=b.IID and a.MessageID='{0}'";
        private const string SQL_INSERT_MESSAGEDATA = "insert into messagedata(IID,MessageID,FieldName,FieldValue) values({0},{1},{2},{3})";
        /// <summary>
        /// Moves LastRefreshTime to thirty seconds before the database server's current time,
        /// whether or not any message was created.
        /// </summary>
        private const string SQL_UPDATE_REFRESHTIME = "update MessageType set LastRefreshTime=DateAdd(second,-30,getdate()) where IID={0}";

        /// <summary>
        /// Result of SQL_MSG_TYPE. Its first row supplies DataTableID, the name and content
        /// templates, the flags and EnabledTimeLen.
        /// </summary>
        private readonly DataTable MessageType = null;
        private readonly DataTable MessageKey = null;
        private DataTable MessagePool;
        private DataTable MessageData;
        private readonly DataTable MailAddress = null;
        private readonly DataTable TextAddress = null;

        private readonly System.Guid MessageID;
        /// <summary>
        /// Per-language subject text, parsed by ConvertLanguages. It is used both in mail subjects
        /// and in the optional filter log.
        /// </summary>
        private List<AlertLanguages> MessageName;
        /// <summary>
        /// Per-language templates holding parameter tokens. CreateMessageContent copies each one
        /// and replaces every ParamName in the copy.
        /// </summary>
        private List<AlertLanguages> MessageContent;
        /// <summary>
        /// Minutes or other units as stored in EnabledTimeLen, raised to at least
        /// FICParams.DefaultAlertEffectiveTime. It is written to each MessagePool row.
        /// </summary>
        private readonly int ValidTimeSpan;
        /// <summary>
        /// When true, every new record is mailed on its own. Otherwise records are batched per user
        /// into one mail.
        /// </summary>
        private bool SingleSend = false;
        /// <summary>
        /// Fields whose values form the dedupe key. IsDateTime is filled in by CreateAlert once the
        /// source column types are known.
        /// </summary>
        private readonly List<FieldInfo> KeyFields = new List<FieldInfo>();
        private readonly List<ParamInfo> ParamFields = new List<ParamInfo>();
        /// <summary>
        /// Source column metadata keyed by upper-cased column name. It is filled by CreateAlert and
        /// read when formatting values and serializing rows.
        /// </summary>
        private readonly Dictionary<string, FieldInfo> SrcSchemaTable = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// The user whose filters GetSourceData applies. It falls back to the cached administrator
        /// IID when no user is given.
        /// </summary>
        private readonly string UserID;
        private System.Guid DataTableID;
        private readonly BLObject.DataTableStructure FICDataTable;
        private readonly IFIDbAccess CommonDBAccess;

        /// <summary>
        /// Adds a creation-time paragraph to each mail. The value is read from the SendCreateTime
        /// column.
        /// </summary>
        private bool SendCreateTime = true;
        /// <summary>
        /// Accumulates localized content for the current recipient until SendMail flushes it. It is
        /// reset after every flush and after each user.
        /// </summary>
        private StringBuilder MailBody = new StringBuilder();
        private StringBuilder TextBody = new StringBuilder();

        /// <summary>
        /// Column name to CLR type maps for MessagePool and MessageData. Each is built once per
        /// process and guarded by syncObject.
        /// </summary>
        private static Dictionary<string, Type> dictColumnsPool = null;
        private static Dictionary<string, Type> dictColumnsData = null;
        private static object syncObject = new object();

        /// <summary>
        /// Process-wide user cache keyed by IID. RefreshUsers reloads it at most every 300 seconds.
        /// Entries are overwritten on reload, never removed.
        /// </summary>
        private static ConcurrentDictionary<Guid, UserItem> DicUsers = new ConcurrentDictionary<Guid, UserItem>();
        /// <summary>
        /// IID of an enabled Administrator or FleetUserSuper seen during the last refresh. When
        /// several qualify, the last one enumerated wins.
        /// </summary>
        private static string _AdminUserIID = Guid.Empty.ToString();
        private static Object _sycusers = new object();
        private static DateTime _lastrefusers = DateTime.MinValue;
        /// <summary>
        /// Maps a row hash to its localized content, for rows inserted successfully in this run.
        /// Sending only delivers rows whose hash is present here.
        /// </summary>
        private Dictionary<string, List<AlertLanguages>> _dicContent = new Dictionary<string, List<AlertLanguages>>();
        /// <summary>
        /// Builds all definition state up front, so CreateAlert only needs to fetch and process
        /// source data. It reads MessageType.Rows[0], so a MessageID with no messagetype row fails
        /// here.
        /// </summary>
        public AlertProductor(Guid messageid, string userid)
        {
            this.MessageID = messageid;
            // Must run before UserID is assigned, because an empty userid falls back to
            // _AdminUserIID, which the refresh fills in.
            RefreshUsers();
            this.UserID = string.IsNullOrWhiteSpace(userid) ? _AdminUserIID : userid;

            StringBuilder sbr = new StringBuilder();
            sbr.AppendLine(string.Format(SQL_MSG_TYPE, messageid.ToString()));
            sbr.AppendLine(string.Format(SQL_MSG_KEY, messageid.ToString()));
            sbr.AppendLine(string.Format(SQL_MSG_PARAMS, messageid.ToString()));
            sbr.AppendLine(string.Format(SQL_MAILADDRESS, messageid.ToString()));

            this.CommonDBAccess = ManagerBase.FICDbAccess;

            // Each query embeds the Guid's string form directly in the SQL text.
            MessageType = CommonDBAccess.GetDataTableBySQL(string.Format(SQL_MSG_TYPE, messageid.ToString()));
            MessageKey = CommonDBAccess.GetDataTableBySQL(string.Format(SQL_MSG_KEY, messageid.ToString()));
            DataTable dt = CommonDBAccess.GetDataTableBySQL(string.Format(SQL_MSG_PARAMS, messageid.ToString()));

            MailAddress = CommonDBAccess.GetDataTableBySQL(string.Format(SQL_MAILADDRESS, messageid.ToString()));

            foreach (DataRow dr in this.MailAddress.Rows)
            {
                // Each recipient row gets a display name from the user cache. When GetUserByIID
                // returns null, reading UserName throws and the catch sets Name to null.
                Guid userIID = new Guid(dr["UserID"].ToString());
                try
                {
                    UserItem userItem = GetUserByIID(userIID);
                    dr["Name"] = userItem.UserName;
                }
                catch
                {
                    dr["Name"] = null;
                }
            }

            TextAddress = CommonDBAccess.GetDataTableBySQL(string.Format(SQL_TEXTADDRESS, messageid.ToString()));

            foreach (DataRow dr in this.TextAddress.Rows)
            {
                Guid userIID = new Guid(dr["UserID"].ToString());
                try
                {
                    UserItem userItem = GetUserByIID(userIID);
                    dr["Name"] = userItem.UserName;
                }
                catch
                {
                    dr["Name"] = null;
                }
            }

            // DataTableID names the FIC data table that supplies the source rows, and it also
            // drives field lookups in LoadDatasource.
            this.DataTableID = new Guid(MessageType.Rows[0]["DataTableID"].ToString());
            MessageName = ConvertLanguages(MessageType.Rows[0]["MessageTypeName"].ToString());
            SendCreateTime = Convert.ToBoolean(MessageType.Rows[0]["SendCreateTime"]);
            SingleSend = Convert.ToBoolean(MessageType.Rows[0]["SingleSend"]);

            MessageContent = ConvertLanguages(MessageType.Rows[0]["MessageContent"].ToString());
            // Example: EnabledTimeLen 10 with a default effective time of 30 gives ValidTimeSpan
            // 30. EnabledTimeLen 45 is kept as 45.
            ValidTimeSpan = (int)MessageType.Rows[0]["EnabledTimeLen"];

            int m;
            m = int.Parse(FICParams.DefaultAlertEffectiveTime.ToString());

            if (ValidTimeSpan < m)
                ValidTimeSpan = m;

            // A null structure here makes CreateAlert return 0 without querying anything.
            FICDataTable = new DataTableManager().GetDataTableStructure(DataTableID.ToString(), null);

            // Only the names are known at this point. The types are resolved against the actual
            // source columns in CreateAlert.
            foreach (DataRow dr in MessageKey.Rows)
            {
                var fi = new FieldInfo()
                {
                    FieldName = dr["FieldName"].ToString()
                };
                KeyFields.Add(fi);
            }

            foreach (DataRow dr in dt.Rows)
            {
                // UseDataSource above zero enables a lookup. A null ShowIDValue or a value of 1
                // keeps the raw ID, and any other value shows the looked-up name.
                ParamInfo pi = new ParamInfo()
                {
                    FieldName = dr["ParamField"].ToString(),
                    ParamName = dr["Paramname"].ToString(),
                    FormatString = Convert.IsDBNull(dr["Format"]) ? "" : dr["Format"].ToString(),
                    UseLookupDatasource = !Convert.IsDBNull(dr["UseDataSource"]) && ((int)dr["UseDataSource"]) > 0,
                    ShowIDValue = Convert.IsDBNull(dr["ShowIDValue"]) || ((int)dr["ShowIDValue"]) == 1
                };
                // A lookup table is loaded only when names are to replace IDs. A load failure is
                // swallowed and leaves LookupTable null, and GetLookupValue then falls back to the
                // raw value.
                if (pi.UseLookupDatasource && !pi.ShowIDValue)
                {
                    try
                    {
                        LoadDatasource(pi);
                    }
                    catch
                    {
                    }
                }
                ParamFields.Add(pi);
            }
        }

        /// <summary>
        /// Accepts either a JSON array of AlertLanguages or plain text. Text that does not contain
        /// the LanguageCode property marker becomes one en-us entry, so "Stock low" yields [{en-us,
        /// "Stock low"}].
        /// </summary>
        private static List<AlertLanguages> ConvertLanguages(string text)
        {
            if (text.IndexOf("\"LanguageCode\":") >= 0)
            {
                return JsonConvert.DeserializeObject<List<AlertLanguages>>(text);
            }
            else
            {
                return new List<AlertLanguages>()
                {
                    new AlertLanguages(){LanguageCode="en-us",Content=text}
                };
            }
        }

        /// <summary>
        /// Double-checked reload of the shared user cache. The outer test avoids taking the lock on
        /// most calls. The inner test stops a second waiting thread from reloading right after the
        /// first.
        /// </summary>
        private static void RefreshUsers()
        {
            if ((System.DateTime.Now - _lastrefusers).TotalSeconds >= 300 || DicUsers.Count == 0)
            {
                lock (_sycusers)
                {
                    if ((System.DateTime.Now - _lastrefusers).TotalSeconds >= 300 || DicUsers.Count == 0)
                    {
                        foreach (UserItem ui in FI.FIC.Models.UserManager.GetUsers())
                        {
                            var iid = new Guid(ui.IID);
                            DicUsers[iid] = ui;
                            // Disabled administrators never become the fallback user, even though
                            // they stay in the cache.
                            if (ui.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.FleetUserSuper || ui.UserType == FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.Administrator)
                            {
                                if (ui.Enabled)
                                {
                                    _AdminUserIID = ui.IID;
                                }
                            }
                        }
                        // The timestamp is set only after a full pass. If GetUsers throws, the
                        // next call tries again.
                        _lastrefusers = System.DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the plugin behind a parameter's field in the FIC data table and loads that
        /// plugin's source data as the ID/Name lookup. The method returns quietly when the field is
        /// missing or has no plugin.
        /// </summary>
        private void LoadDatasource(ParamInfo p)
        {
            DataTable dt = CommonDBAccess.GetDataTableBySQL("select PluginIID,FieldDataType from TableField where DataTableID={0} and FieldName={1}", DataTableID.ToString(), p.FieldName);
            if (dt.Rows.Count == 0)
            {
                return;
            }
            if (Convert.IsDBNull(dt.Rows[0]["PluginIID"]))
            {
                return;
            }
            PluginManager pluginManager = new PluginManager();
            // Column 0 of the result is PluginIID, already checked for DBNull above.
            p.LookupTable = pluginManager.GetSourceData(new Guid(dt.Rows[0][0].ToString()), null, "", false, -1);
        }

        public void CreateAlert()
        {
            this.CreateAlert(null);
        }

        /// <summary>
        /// Returns the number of distinct new messages stored in this run. The return is 0 when the
        /// definition has no type or key rows, when its data table is unknown, when the source
        /// returns nothing, or when processing throws before counting.
        /// </summary>
        public int CreateAlert(object obj)
        {
            if (MessageType.Rows.Count == 0 || MessageKey.Rows.Count == 0)
                return 0;

            if (FICDataTable == null)
                return 0;

            // A null result, which means GetSourceData logged an error, is handled the same as an
            // empty one.
            DataTable dt = GetSourceData();
            if (dt == null || dt.Rows.Count == 0)
            {
                // The refresh time is still advanced when there is nothing to process.
                CommonDBAccess.ExecSQL(SQL_UPDATE_REFRESHTIME, this.MessageID.ToString());
                return 0;
            }

            // Rebuilt on every call from the shared column maps.
            CreateMessageTableStruct();

            // Sets IsDateTime before any hashing, so date keys are written in DATETIME_FORMAT
            // rather than the culture-dependent ToString form.
            foreach (FieldInfo fi in KeyFields)
            {
                Type t = dt.Columns[fi.FieldName].DataType;
                fi.IsDateTime = t == typeof(System.DateTime);
            }
            foreach (DataColumn dc in dt.Columns)
            {
                var fi = new FieldInfo()
                {
                    FieldName = dc.ColumnName,
                    DataType = dc.DataType
                };

                fi.IsDateTime = fi.DataType == typeof(System.DateTime);
                // Upper-casing the key lets parameter field names match source columns regardless
                // of case.
                SrcSchemaTable.Add(fi.FieldName.ToUpper(), fi);
            }

            int cnt = 0;
            // The refresh time is updated only when processing returns normally. A thrown
            // exception is logged, and cnt stays 0.
            try
            {
                cnt = this.ProcessMessage_DirecttoDB(dt);
                CommonDBAccess.ExecSQL(SQL_UPDATE_REFRESHTIME, this.MessageID.ToString());
            }
            catch (Exception ex)
            {
                ManagerBase.WriteLog("Error", this.GetType().FullName + ".CreateAlert()", ex.Message, ex.ToString());
            }
            return cnt;
        }

        /// <summary>
        /// Reads the live MessagePool schema on first use. If that throws, it falls back to a fixed
        /// five-column layout.
        /// </summary>
        private static Dictionary<string, Type> DictColumnsPool
        {
            get
            {
                if (dictColumnsPool == null)
                {
                    lock (syncObject)
                    {
                        try
                        {
                            // A table that exists but returns no columns produces an empty map
                            // rather than the fallback.
                            dictColumnsPool = GetColumnMappings("MessagePool");
                        }
                        catch
                        {
                            dictColumnsPool = new Dictionary<string, Type>
                            {
                                ["IID"] = typeof(Guid),
                                ["MessageKey"] = typeof(string),
                                ["MessageID"] = typeof(Guid),
                                ["MessageContent"] = typeof(string),
                                ["ValidTimeSpan"] = typeof(int)
                            };
                        }
                    }
                }

                return dictColumnsPool;
            }
        }

        private static Dictionary<string, Type> DictColumnsData
        {
            get
            {
                if (dictColumnsData == null)
                {
                    lock (syncObject)
                    {
                        try
                        {
                            dictColumnsData = GetColumnMappings("MessageData");
                        }
                        catch
                        {
                            dictColumnsData = new Dictionary<string, Type>
                            {
                                ["IID"] = typeof(Guid),
                                ["MessageID"] = typeof(Guid),
                                ["FieldName"] = typeof(string),
                                ["FieldValue"] = typeof(string)
                            };
                        }
                    }
                }

                return dictColumnsData;
            }
        }

        /// <summary>
        /// Maps SQL Server column types from INFORMATION_SCHEMA to CLR types, with the table name
        /// passed as a parameter. Types not listed, such as bit or decimal, are mapped to string.
        /// </summary>
        private static Dictionary<string, Type> GetColumnMappings(string tablename)
        {
            Dictionary<string, Type> dict = new Dictionary<string, Type>();

            using (SqlConnection con = new SqlConnection(FICHostEnvironment.FICDbConnectionString))
            {
                con.Open();
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = "SELECT COLUMN_NAME,DATA_TYPE FROM INFORMATION_SCHEMA.columns WHERE TABLE_NAME=@pn";
                    cmd.Parameters.AddWithValue("@pn", tablename);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string ColumnName = reader["COLUMN_NAME"].ToString();
                            string DataType = reader["DATA_TYPE"].ToString();
                            Type t;
                            switch (DataType)
                            {
                                case "uniqueidentifier":
                                    t = typeof(Guid);
                                    break;
                                case "datetime":
                                case "datetime2":
                                    t = typeof(DateTime);
                                    break;
                                case "int":
                                    t = typeof(int);
                                    break;
                                case "nvarchar":
                                case "varchar":
                                default:
                                    t = typeof(string);
                                    break;

                            }
                            dict[ColumnName] = t;
                        }
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Builds empty in-memory MessagePool and MessageData tables whose columns and types follow
        /// the shared column maps.
        /// </summary>
        private void CreateMessageTableStruct()
        {
            MessagePool = new DataTable("MessagePool");
            foreach (KeyValuePair<string, Type> kv in DictColumnsPool)
            {
                MessagePool.Columns.Add(kv.Key, kv.Value);
            }

            MessageData = new DataTable("MessageData");
            foreach (KeyValuePair<string, Type> kv in DictColumnsData)
            {
                MessageData.Columns.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Loads the data table's rows as seen by UserID, with this MessageID passed to the filter
        /// helper, in the default language. Any exception is logged together with both IDs, and
        /// null is returned.
        /// </summary>
        private DataTable GetSourceData()
        {
            try
            {
                FiltersHelper dtHelper = new FiltersHelper(new Guid(UserID), FICDataTable, MessageID, false, true);
                return dtHelper.GetDataTable("", null, -1, true, FICUtility.DefaultLanguageCode);
            }
            catch (Exception ex)
            {
                ManagerBase.WriteLog("Error", this.GetType().FullName + ".GetSourceData()", ex.Message + " DataTableIID: " + (this.FICDataTable == null ? "" : this.FICDataTable.IID) + " MessageID: " + this.MessageID.ToString(), ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Builds the dedupe key. Each key field is written on its own line, nulls as empty lines
        /// and dates at second precision, and the UTF-8 bytes are hashed with MD5 into hex text.
        /// Example: key fields A=5 and B=null give the input "5" newline newline, so rows equal in
        /// A and B share a hash.
        /// </summary>
        private string ComputHash(DataRow dr)
        {
            StringBuilder sbr = new StringBuilder();
            foreach (FieldInfo fi in KeyFields)
            {
                object value = dr[fi.FieldName];
                if (Convert.IsDBNull(value) || value == null)
                {
                    sbr.AppendLine(string.Empty);
                }
                else
                {
                    if (fi.IsDateTime)
                        sbr.AppendLine(Convert.ToDateTime(value).ToString(DATETIME_FORMAT));
                    else
                        sbr.AppendLine(value.ToString());
                }
            }

            byte[] bytes = Encoding.UTF8.GetBytes(sbr.ToString());
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return FIUtility.ToHex(md5.ComputeHash(bytes));
            }
        }

        /// <summary>
        /// Returns true when MessagePool has no row for this MessageID and key. The read uses
        /// nolock and the caller's open connection.
        /// </summary>
        private bool IsNewMessage(SqlConnection ficdb, string key)
        {
            SqlCommand cmd = new SqlCommand("select 1 from messagepool with(nolock) where MessageID=@msgid and MessageKey=@key", ficdb);
            cmd.CommandTimeout = 60;
            cmd.Parameters.Add("@msgid", SqlDbType.NVarChar).Value = this.MessageID.ToString();
            cmd.Parameters.Add("@key", SqlDbType.NVarChar).Value = key;
            using (SqlDataReader r = cmd.ExecuteReader())
            {
                return r.Read() == false;
            }
        }

        /// <summary>
        /// Turns one parameter value into text. The switch uses the source column's type, not the
        /// runtime type of the value, so a looked-up name for an int column still goes through the
        /// numeric branch.
        /// </summary>
        private static string Format(object obj, Type objtype, string format)
        {
            TypeCode code = Type.GetTypeCode(objtype);

            // When the special part is the MMM-yyyy pattern and the column is integer or string,
            // FICUtility formats it and the type switch is skipped.
            string[] formats = FICUtility.SplitSpecialFormat(format);
            if (formats[1] != null)
            {
                if (String.Equals(formats[1].Replace(" ", ""), "{0:MMM-yyyy}", StringComparison.OrdinalIgnoreCase))
                {
                    if (code == TypeCode.Int16 || code == TypeCode.UInt16 ||
                        code == TypeCode.Int32 || code == TypeCode.UInt32 || code == TypeCode.Int64 || code == TypeCode.UInt64 || code == TypeCode.String)
                    {
                        return FICUtility.GetFormatedIntergerAndStringValue(obj, formats);
                    }
                }
            }

            switch (code)
            {
                case TypeCode.DateTime:
                    DateTime curdate = System.Convert.ToDateTime(obj);
                    // With no format, the output has only as much precision as the value carries.
                    // A time of 00:00:00 prints the date only, 14:05:00 adds HH:mm, and 14:05:30
                    // adds seconds.
                    if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()))
                    {
                        if (curdate.Second == 0)
                        {
                            if (curdate.Hour == 0 && curdate.Minute == 0)
                                return curdate.ToString("MM/dd/yyyy");
                            return curdate.ToString("MM/dd/yyyy HH:mm");
                        }
                        return curdate.ToString("MM/dd/yyyy HH:mm:ss");
                    }
                    return string.Format(format, curdate);

                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Numeric values with a blank format use the default ToString.
                    if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()))
                    {
                        return obj.ToString();
                    }
                    string rslt;
                    try
                    {
                        rslt = string.Format(format, obj);

                        // Detects a format whose output equals its own pattern, which means the
                        // value was never substituted. Example: format "N2" with 5 gives "N2",
                        // which matches the stripped pattern, so "5" is returned instead.
                        if (String.Equals(format.Replace("{0:", "").Replace("}", ""), rslt, StringComparison.OrdinalIgnoreCase))
                            rslt = obj.ToString();
                    }
                    catch
                    {
                        // An invalid composite format falls back to the plain value instead of
                        // failing the whole message.
                        rslt = obj.ToString();
                    }
                    return rslt;

                case TypeCode.Boolean:
                    return GetFormatedBool(format, obj);
                default:
                    if (!string.IsNullOrEmpty(format) && !string.IsNullOrEmpty(format.Trim()))
                    {
                        return string.Format(format, obj);
                    }
                    else
                    {
                        return obj.ToString();
                    }
            }
        }

        /// <summary>
        /// Uses a "true;false" text pair rather than a composite format. With "Yes;No", a value of
        /// true or "1" gives "Yes" and anything else gives "No". A single part is always returned,
        /// and three or more parts leave the value's own text.
        /// </summary>
        private static string GetFormatedBool(string format, object val)
        {
            if (string.IsNullOrEmpty(format) || string.IsNullOrEmpty(format.Trim()) || string.Equals(format.Trim(), "{0}"))
            {
                // A blank format or "{0}" returns the value's text, or "0" for null.
                return (val == null) ? "0" : val.ToString();
            }
            string[] strArray = format.Split(new char[] { ';' });
            string str = val.ToString();
            if (strArray.Length == 2)
            {
                if (string.Equals(str, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(str, "1", StringComparison.OrdinalIgnoreCase))
                {
                    str = strArray[0];
                }
                else
                {
                    str = strArray[1];
                }
            }
            else if (strArray.Length == 1)
            {
                str = strArray[0];
            }
            return str;
        }
        /// <summary>
        /// When names are to replace IDs and a lookup table exists, the first lookup row whose ID
        /// equals the row's field value is found, compared with the source column type, and its
        /// Name is returned. A missing match, a missing column or any exception returns the raw
        /// field value.
        /// </summary>
        private object GetLookupValue(ParamInfo p, DataRow dr)
        {
            try
            {
                if (p.UseLookupDatasource && !p.ShowIDValue && p.LookupTable != null)
                {
                    Type t = this.SrcSchemaTable[p.FieldName.ToUpper()].DataType;
                    foreach (DataRow dr1 in p.LookupTable.Rows)
                    {
                        if (DataCompareHelper.IsEquals(t, dr1["ID"], dr[p.FieldName], true))
                        {
                            return dr1["Name"];
                        }
                    }
                }
            }
            catch
            {

            }
            return dr[p.FieldName];
        }
        /// <summary>
        /// Produces one filled-in content entry per language template. A null or DBNull value
        /// replaces its token with an empty string, and a Format failure falls back to the value's
        /// ToString.
        /// </summary>
        private List<AlertLanguages> CreateMessageContent(DataRow dr)
        {
            List<AlertLanguages> rslt = new List<AlertLanguages>();
            foreach (var ml in MessageContent)
            {
                string content = ml.Content;
                foreach (ParamInfo p in ParamFields)
                {
                    // Values are re-fetched and re-formatted for every language template, because
                    // each template replaces the tokens in its own copy.
                    var value = GetLookupValue(p, dr);
                    if (!Convert.IsDBNull(value) && value != null)
                    {
                        Type valueType = this.SrcSchemaTable[p.FieldName.ToUpper()].DataType;
                        string strvalue;
                        try
                        {
                            strvalue = Format(value, valueType, p.FormatString);
                        }
                        catch
                        {
                            strvalue = value.ToString();
                        }

                        // The replace is a plain, case-sensitive substring replace of every
                        // occurrence of the parameter name.
                        content = content.Replace(p.ParamName, strvalue);
                    }
                    else
                    {
                        content = content.Replace(p.ParamName, string.Empty);
                    }
                }
                rslt.Add(new AlertLanguages() { LanguageCode = ml.LanguageCode, Content = content });
            }
            return rslt;
        }
        /// <summary>
        /// Runs the store-then-send sequence. An exception anywhere is logged, and the count is
        /// returned only if CreateNewMessage finished.
        /// </summary>
        private int ProcessMessage_DirecttoDB(DataTable sourcetable)
        {
            int rslt = 0;
            try
            {
                // Same columns as the source with no rows. It collects the rows found to be new,
                // which are the only rows offered for sending.
                DataTable ndt = sourcetable.Clone();

                rslt = CreateNewMessage(sourcetable, ndt);

                Dictionary<string, string> users = new Dictionary<string, string>();
                // The recipient set is built after the inserts, so a recipient lookup failure
                // cannot prevent messages from being stored.
                FindUsersInMessageAndText(users);

                SendEmailAndTextByUser(users, ndt);
            }
            catch (Exception ex)
            {
                ManagerBase.WriteLog("Error", this.GetType().FullName + ".ProcessMessage_DirecttoDB(DataTable sourcetable)", ex.Message, ex.ToString());
            }
            return rslt;
        }

        /// <summary>
        /// Resets _dicContent, then for each source row skips hashes already seen in this batch or
        /// already in MessagePool. New rows are added to newMessageTable, their content is built,
        /// and they are inserted. A row whose insert fails after the retries stays in
        /// newMessageTable but is left out of _dicContent, so it is not sent.
        /// </summary>
        private int CreateNewMessage(DataTable sourcetable, DataTable newMessageTable)
        {
            _dicContent = new Dictionary<string, List<AlertLanguages>>();
            using (SqlConnection ficdb = new SqlConnection(FICHostEnvironment.FICDbConnectionString))
            {
                ficdb.Open();
                foreach (DataRow sr in sourcetable.Rows)
                {
                    string key = ComputHash(sr);
                    // The in-batch check comes first, so duplicate rows in one batch cost only one
                    // database lookup.
                    if (!_dicContent.ContainsKey(key) && IsNewMessage(ficdb, key)==true)
                    {
                        newMessageTable.Rows.Add(sr.ItemArray);
                        List<AlertLanguages> content = this.CreateMessageContent(sr);
                        try
                        {
                            this.InsertMessageToDb(ficdb, sr, key, content);
                            if (!_dicContent.ContainsKey(key))
                            {
                                _dicContent.Add(key, content);
                            }
                        }
                        catch (Exception err)
                        {
                            ManagerBase.WriteLog("Error", this.GetType().FullName + ".CreateNewMessage", "Insert message to db failed, msgid= " + this.MessageID.ToString(), err.ToString());
                        }
                    }
                }
            }

            // Counts distinct hashes stored, not source rows or rows added to newMessageTable.
            return _dicContent.Count;
        }

        /// <summary>
        /// Reads only the cache, which RefreshUsers must have filled. A miss is logged and returns
        /// null.
        /// </summary>
        private static UserItem GetUserByIID(Guid userIID)
        {
            UserItem ui = null;
            if (AlertProductor.DicUsers.TryGetValue(userIID, out ui))
            {
                return ui;
            }
            else
            {
                ManagerBase.WriteLog("Error", "FICAlert", "Can not find User.", "UserIID: " + userIID.ToString());
                return null;
            }
        }

        /// <summary>
        /// Chooses content for a language. A single entry is always used. Otherwise an exact
        /// case-insensitive code match wins, then en-us, then the first entry. Example: [zh-cn,
        /// en-us] with fr-fr returns the en-us content. The list must hold at least one entry.
        /// </summary>
        private string GetCurrentLanguage(List<AlertLanguages> languages, string languageCode)
        {
            if (languages.Count == 1)
            {
                return languages[0].Content;
            }

            var en = "";
            foreach (var item in languages)
            {
                if (item.LanguageCode.Equals(languageCode, StringComparison.OrdinalIgnoreCase))
                {
                    return item.Content;
                }
                else if (item.LanguageCode.Equals("en-us", StringComparison.OrdinalIgnoreCase))
                {
                    en = item.Content;
                }
            }

            // An en-us entry with empty content counts as missing, so the first entry is returned.
            if (string.IsNullOrEmpty(en))
            {
                return languages[0].Content;
            }

            return en;
        }

        /// <summary>
        /// Sends each recipient only the new rows they may see, in their language. Rows are
        /// narrowed by the user's data-table access, by their row filter and, off the PC platform,
        /// by fleet filters. Mail goes either per record or in batches. Text goes per record and is
        /// split at SMSTextBodyLimit.
        /// </summary>
        private void SendEmailAndTextByUser(Dictionary<string, string> users, DataTable newMessageTable)
        {
            // With no new rows, no user is checked and nothing is sent.
            if (newMessageTable.Rows.Count == 0)
            {
                return;
            }

            int SMSTextBodyLimit = FICParams.SMSTextBodyLimit;

            foreach (KeyValuePair<string, string> kv in users)
            {
                UserItem user = GetUserByIID(new Guid(kv.Key));
                if (user != null)
                {
                    FiltersHelper dtHelper = new FiltersHelper(user, this.FICDataTable, Guid.Empty, false);
                    // A user without access to the data table gets neither mail nor text, and the
                    // denial is logged.
                    if (!dtHelper.CanAccessThisDT)
                    {
                        FICHostEnvironment.WriteLogAsyc("Error", "FIC", "FIC-Alert", "UserID: " + user.UserID + " CanAccessThisDT: false", "DataTableName: " + FICDataTable.DataTableName);
                        continue;
                    }
                    string languageCode = string.IsNullOrEmpty(user.UserLanguage) ? FICUtility.DefaultLanguageCode : user.UserLanguage;

                    // The user's filter expression for this alert is applied as a DataView
                    // RowFilter on a copy, so each user starts from the full set of new rows.
                    string rowfilter = dtHelper.AnalyzeDTAndGlobalFilter(MessageID.ToString());
                    DataTable newRecords = newMessageTable.Copy();
                    if (!string.IsNullOrEmpty(rowfilter))
                    {
                        newRecords.DefaultView.RowFilter = rowfilter;
                        newRecords = newRecords.DefaultView.ToTable();
                        if (FICParams.AlertUserFilterLog)
                        {
                            var mname = GetCurrentLanguage(MessageName, languageCode);
                            FICHostEnvironment.WriteLogAsyc("Info", "FIC", "FIC-Alert", "UserID: " + user.UserID + " MessageName:" + mname + " Count: " + newRecords.Rows.Count.ToString() + " Old Count: " + newMessageTable.Rows.Count.ToString(), rowfilter);
                        }
                    }

                    // Off the PC platform, a row survives only if, for every field in
                    // SpecialFleetFilter, its lower-cased value is a key in that field's allowed
                    // set. With no special filters at all, only FleetUserSuper users keep any
                    // rows.
                    if (FICHostEnvironment.HostPlatForm != PlatForms.PC)
                    {
                        Dictionary<string, Dictionary<string, string>> dicSpecialFilters = dtHelper.SpecialFleetFilter;

                        if (dicSpecialFilters != null)
                        {
                            if (newRecords != null && newRecords.Rows.Count > 0 && dicSpecialFilters.Keys.Count > 0)
                            {
                                // Iterates backwards so that RemoveAt does not shift rows not yet
                                // visited.
                                for (int i = newRecords.Rows.Count - 1; i >= 0; i--)
                                {
                                    DataRow row = newRecords.Rows[i];
                                    bool included = true;
                                    foreach (string fieldName in dicSpecialFilters.Keys)
                                    {
                                        string fieldValue = row[fieldName].ToString().ToLower();
                                        if (dicSpecialFilters[fieldName] == null || !dicSpecialFilters[fieldName].ContainsKey(fieldValue))
                                        {
                                            included = false;
                                            break;
                                        }
                                    }
                                    if (!included)
                                    {
                                        newRecords.Rows.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (user.UserType != FI.FIC.Contracts.DataObjects.Enumeration.FICUserTypes.FleetUserSuper && newRecords != null && newRecords.Rows.Count > 0)
                            {
                                newRecords.Clear();
                            }
                        }
                    }
                    dtHelper = null;

                    string userTimeZone = FICUtility.GetUserTimeZone(user.UserTimeZone);
                    DataRow[] mailRows = MailAddress.Select(string.Format("UserID = '{0}'", kv.Key));
                    DataRow mail = null;
                    // A channel is used only when exactly one address row matches the user. No
                    // match or several matches leave it null, and SendMail or SendText then does
                    // nothing.
                    if (mailRows.Length == 1)
                    {
                        mail = mailRows[0];
                    }

                    DataRow[] textRows = TextAddress.Select(string.Format("UserID = '{0}'", kv.Key));
                    DataRow text = null;
                    if (textRows.Length == 1)
                    {
                        text = textRows[0];
                    }

                    // Hashing again here finds each filtered row's stored content. It works
                    // because DefaultView.ToTable keeps the key columns and their types.
                    foreach (DataRow dr in newRecords.Rows)
                    {
                        string key = ComputHash(dr);
                        if (this._dicContent.ContainsKey(key))
                        {
                            var c = GetCurrentLanguage(this._dicContent[key], languageCode);
                            if (mail != null)
                            {
                                this.MailBody.AppendLine(c);
                                // In single-send mode, each record goes out immediately and the
                                // buffer is cleared. Otherwise lines build up until the size flush
                                // or the final flush.
                                if (SingleSend)
                                {
                                    SendMail(mail, languageCode, userTimeZone);
                                    this.MailBody.Clear();
                                }
                            }

                            if (text != null)
                            {
                                this.TextBody.AppendLine(c);
                                // When the buffer exceeds the limit, it is cut into chunks at the
                                // last space within each limit-sized window and every chunk is
                                // padded to the limit. Example: limit 10 and "aaa bbbb cc" plus a
                                // newline (13 chars) gives "aaa bbbb  " and then "cc" with its
                                // newline. A window with no space is cut hard at the limit.
                                if (TextBody.Length > SMSTextBodyLimit)
                                {
                                    string allText = TextBody.ToString();
                                    TextBody.Clear();
                                    while (allText.Length > SMSTextBodyLimit)
                                    {
                                        string wrap = allText.Substring(0, SMSTextBodyLimit);
                                        int ind = wrap.LastIndexOf(' ');
                                        if (ind < 0)
                                        {
                                            TextBody.Append(wrap);
                                            allText = allText.Substring(SMSTextBodyLimit);
                                        }
                                        else
                                        {
                                            TextBody.Append(wrap.Substring(0, ind).PadRight(SMSTextBodyLimit));
                                            allText = allText.Substring(ind + 1);
                                        }
                                        SendText(text, languageCode);
                                        TextBody.Clear();
                                    }
                                    TextBody.Append(allText);
                                    SendText(text, languageCode);
                                    TextBody.Clear();
                                }
                                else
                                {
                                    // A short text is sent as soon as it is built, so every record
                                    // produces at least one text.
                                    SendText(text, languageCode);
                                    TextBody = new StringBuilder();
                                }
                            }

                            // A non-single-send mail is flushed once the buffer passes 102400
                            // characters. When mail is null the buffer never grows, so this never
                            // fires.
                            if (MailBody.Length > 102400)
                            {
                                SendMail(mail, languageCode, userTimeZone);
                                MailBody = new StringBuilder();
                            }
                        }
                    }
                    // The final flush for this user. Both calls return early on an empty buffer or
                    // a missing address row, so already-flushed or unused channels send nothing.
                    SendMail(mail, languageCode, userTimeZone);
                    this.MailBody = new StringBuilder();
                    SendText(text, languageCode);
                    this.TextBody = new StringBuilder();
                }
            }
        }

        /// <summary>
        /// Asks UserManager directly rather than the cache, so the active state is current when it
        /// is checked.
        /// </summary>
        private static bool UserIsActive(string userIID)
        {
            return UserManager.GetUserActiveFromFicByIID(userIID);
        }

        /// <summary>
        /// Fills users with the distinct IIDs from the mail and text recipient rows that are
        /// active. The local set all remembers inactive IIDs, so UserIsActive is asked at most once
        /// per IID. Keys and values are both the IID string.
        /// </summary>
        private void FindUsersInMessageAndText(Dictionary<string, string> users)
        {
            Dictionary<string, string> all = new Dictionary<string, string>();
            if (MailAddress.Rows.Count > 0)
            {
                foreach (DataRow dr in MailAddress.Rows)
                {
                    if (dr["Name"] != null)
                    {
                        string userIID = dr["UserID"].ToString();
                        if (!users.ContainsKey(userIID) && !all.ContainsKey(userIID))
                        {
                            if (UserIsActive(userIID))
                            {
                                users.Add(userIID, userIID);
                            }
                            else
                            {
                                all.Add(userIID, userIID);
                            }
                        }
                    }
                }
            }
            if (TextAddress.Rows.Count > 0)
            {
                foreach (DataRow dr in TextAddress.Rows)
                {
                    if (dr["Name"] != null)
                    {
                        string userIID = dr["UserID"].ToString();
                        if (!users.ContainsKey(userIID) && !all.ContainsKey(userIID))
                        {
                            if (UserIsActive(userIID))
                            {
                                users.Add(userIID, userIID);
                            }
                            else
                            {
                                all.Add(userIID, userIID);
                            }
                        }
                    }
                }
            }
        }

        private void ProcessMessage(DataRow dr, bool directtodb)
        {
        }

        /// <summary>
        /// Serializes the row's non-null source columns as name, then the ª separator, then the
        /// value, joining fields with «. The order follows SrcSchemaTable's enumeration, and dates
        /// use DATETIME_FORMAT. Example: Id=7 and Code=X give "Idª7«CodeªX".
        /// </summary>
        private string DataRowToString(DataRow dr)
        {
            StringBuilder sbr = new StringBuilder();
            foreach (FieldInfo fi in this.SrcSchemaTable.Values)
            {
                object value = dr[fi.FieldName];
                if (!Convert.IsDBNull(value) && value != null)
                {
                    if (sbr.Length > 0)
                        sbr.Append('«');
                    sbr.Append(fi.FieldName);
                    sbr.Append('ª');
                    if (fi.IsDateTime)
                        sbr.Append(Convert.ToDateTime(value).ToString(DATETIME_FORMAT));
                    else
                        sbr.Append(value.ToString());
                }
            }
            return sbr.ToString();
        }

        /// <summary>
        /// Stores one message on the caller's open connection, with the content serialized as a
        /// JSON list of AlertLanguages and CreateTime taken from the server clock.
        /// </summary>
        private void InsertMessageToDb(SqlConnection ficdb, DataRow dr, string key, List<AlertLanguages> content)
        {
            string iid = Guid.NewGuid().ToString();
            string rowData = DataRowToString(dr);
            // Up to five attempts with 500 ms between them, all reusing the same IID. The fifth
            // failure rethrows to CreateNewMessage, which logs it and leaves the row unsent.
            int tryTimes = 0;
            while (true)
            {
                tryTimes += 1;
                try
                {
                    SqlCommand cmd = new SqlCommand("insert into MessagePool(IID,MessageKey,MessageID,MessageContent,ValidTimeSpan,CreateTime,RowData) values(@iid,@msgkey,@msgid,@msgbody,@valtime,getdate(),@rowdata)", ficdb);
                    cmd.CommandTimeout = 60;
                    cmd.Parameters.Add("@iid", SqlDbType.VarChar).Value = iid;
                    cmd.Parameters.Add("@msgkey", SqlDbType.VarChar).Value = key;
                    cmd.Parameters.Add("@msgid", SqlDbType.VarChar).Value = MessageID.ToString();
                    cmd.Parameters.Add("@msgbody", SqlDbType.NVarChar).Value = JsonConvert.SerializeObject(content);
                    cmd.Parameters.Add("@valtime", SqlDbType.Int).Value = ValidTimeSpan;
                    cmd.Parameters.Add("@rowdata", SqlDbType.NVarChar).Value = rowData;
                    cmd.ExecuteNonQuery();
                    break;
                }
                catch
                {
                    if (tryTimes >= 5)
                    {
                        throw;
                    }
                    else
                    {
                        Thread.Sleep(500);
                    }
                }
            }
        }

        private void InsertMessageToMemoryTable(DataRow dr, string key, string content)
        {
            string iid = Guid.NewGuid().ToString();

            DataRow newrow = MessagePool.NewRow();

            newrow["IID"] = iid;
            newrow["MessageID"] = this.MessageID.ToString();
            newrow["MessageKey"] = key;
            newrow["MessageContent"] = content;
            newrow["ValidTimeSpan"] = this.ValidTimeSpan;
            MessagePool.Rows.Add(newrow);

            foreach (FieldInfo fi in this.SrcSchemaTable.Values)
            {
                string fieldValue = string.Empty;
                object value = dr[fi.FieldName];
                if (!Convert.IsDBNull(value) && value != null)
                {
                    if (fi.IsDateTime)
                        fieldValue = Convert.ToDateTime(value).ToString(DATETIME_FORMAT);
                    else
                        fieldValue = value.ToString();
                }

                DataRow newdata = MessageData.NewRow();
                newdata["IID"] = Guid.NewGuid().ToString();
                newdata["MessageID"] = iid;
                newdata["FieldName"] = fi.FieldName;
                newdata["FieldValue"] = fieldValue;
                MessageData.Rows.Add(newdata);
            }
        }

        /// <summary>
        /// Sends the buffered MailBody as one HTML mail to the address in dr. It returns without
        /// sending when dr is null, the buffer is empty or the address is blank. Failures are
        /// logged and not rethrown, and the caller clears the buffer either way.
        /// </summary>
        private void SendMail(DataRow dr, string languageCode, string timezone)
        {
            if (dr == null)
            {
                return;
            }
            if (this.MailBody.Length == 0)
            {
                return;
            }

            var messageName = GetCurrentLanguage(MessageName, languageCode);

            StringBuilder msgbody = new StringBuilder();
            msgbody.Append("<html>");
            msgbody.Append("<body>");
            msgbody.AppendFormat("<p>{0} {1}</p>",
                ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_MAILLANGUAGE_A004"), messageName);
            // The creation time is the send time, not the time the message row was stored.
            if (SendCreateTime)
            {
                DateTime currTime = System.DateTime.Now;
                // CanUseAlertTimeZone switches the creation time from server local time to the
                // user's zone. An unknown or empty zone id is logged, and server local time is
                // kept.
                if (FICParams.CanUseAlertTimeZone)
                {
                    try
                    {
                        TimeZoneInfo ui = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                        currTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ui);
                    }
                    catch (Exception tzex)
                    {
                        ManagerBase.WriteLog("Error", this.GetType().FullName + ".SendMail()", tzex.Message + " TimeZone: " + timezone, tzex.ToString());
                    }
                }
                msgbody.AppendFormat("<p>{0} {1}</p>",
                    ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_MAILLANGUAGE_A005"),
                    currTime);
            }
            msgbody.AppendFormat("<p>{0}</p>",
                ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_MAILLANGUAGE_A006"));
            msgbody.Append("<p>---------------------------------------------------------------------------</p>");
            msgbody.Append("<pre>");
            // The buffer is HTML-encoded inside a pre element, so content text cannot inject
            // markup and its line breaks are kept.
            msgbody.Append(System.Net.WebUtility.HtmlEncode(this.MailBody.ToString()));
            msgbody.Append("</pre>");
            msgbody.Append("</body>");
            msgbody.Append("</html>");

            try
            {
                if (dr["Address"] == null || dr["Address"] is DBNull || string.IsNullOrEmpty(dr["Address"].ToString()) || string.IsNullOrEmpty(dr["Address"].ToString().Trim()))
                {
                    return;
                }
                MailMessage msg = new MailMessage
                {
                    Subject = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_MAILLANGUAGE_A003") + " " + messageName,
                    Body = msgbody.ToString(),
                    IsBodyHtml = true
                };
                // The inner catch covers address parsing and delivery. The outer catch covers
                // building the message, including reading the address columns.
                try
                {
                    msg.To.Add(new MailAddress(dr["Address"].ToString(), dr["Name"].ToString()));
                    FICHostEnvironment.SendMail(msg);
                }
                catch (Exception e2)
                {
                    ManagerBase.WriteLog("Error", this.GetType().FullName + ".SendMail()", e2.Message, e2.ToString());
                }
            }
            catch (Exception e1)
            {
                ManagerBase.WriteLog("Error", this.GetType().FullName + ".SendMail(DataRow dr)", e1.Message, e1.ToString());
            }
        }

        /// <summary>
        /// Sends the current TextBody as a plain-text mail to the text address in dr, using the
        /// same subject as the HTML mail. It returns when dr is null, the buffer is empty or the
        /// address is blank, and failures are logged with the address.
        /// </summary>
        private void SendText(DataRow dr, string languageCode)
        {
            if (dr == null)
            {
                return;
            }
            if (this.TextBody.Length == 0)
            {
                return;
            }
            try
            {
                var messageName = GetCurrentLanguage(MessageName, languageCode);

                if (dr["Address"] == null || dr["Address"] is DBNull || string.IsNullOrEmpty(dr["Address"].ToString()) || string.IsNullOrEmpty(dr["Address"].ToString().Trim()))
                {
                    return;
                }
                MailMessage msg = new MailMessage
                {
                    Subject = ResManager.GetLanguage(languageCode, "VALRITRA_FIC_CLIENT_MODULES_MAILLANGUAGE_A003") + " " + messageName,
                    Body = this.TextBody.ToString()
                };
                try
                {
                    msg.To.Add(new MailAddress(dr["Address"].ToString(), dr["Name"].ToString()));
                    FICHostEnvironment.SendMail(msg);
                }
                catch (Exception e2)
                {
                    ManagerBase.WriteLog("Error", this.GetType().FullName + ".SendText()", e2.Message + " Text:" + dr["Address"].ToString(), e2.ToString());
                }
            }
            catch (Exception e1)
            {
                ManagerBase.WriteLog("Error", this.GetType().FullName + ".SendText(DataRow dr)", e1.Message, e1.ToString());
            }
        }

        private void PostMessageToDB()
        {
            if (MessagePool.Rows.Count == 0)
            {
                return;
            }

            using (SqlConnection ficdb = new SqlConnection(FICHostEnvironment.FICDbConnectionString))
            {
                ficdb.Open();
                using (SqlTransaction tran = ficdb.BeginTransaction())
                {
                    SqlBulkCopy msgpool = new SqlBulkCopy(ficdb, SqlBulkCopyOptions.Default, tran);
                    foreach (DataColumn dc in MessagePool.Columns)
                    {
                        msgpool.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }
                    msgpool.DestinationTableName = "MessagePool";
                    msgpool.BatchSize = 800;

                    SqlBulkCopy msgdata = new SqlBulkCopy(ficdb, SqlBulkCopyOptions.Default, tran);
                    foreach (DataColumn dc in MessageData.Columns)
                    {
                        msgdata.ColumnMappings.Add(dc.ColumnName, dc.ColumnName);
                    }
                    msgdata.DestinationTableName = "MessageData";
                    msgdata.BatchSize = 800;

                    msgpool.WriteToServer(MessagePool);
                    msgdata.WriteToServer(MessageData);

                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// Describes a source column. IsDateTime selects DATETIME_FORMAT in hashing and
        /// serialization. DataType stays null for key fields and is set only for SrcSchemaTable
        /// entries.
        /// </summary>
        private class FieldInfo
        {
            public string FieldName = "";
            public bool IsDateTime;
            public Type DataType;
        }

        /// <summary>
        /// Links a template token (ParamName) to the source column it is filled from, with an
        /// optional format string and an optional ID-to-name lookup table.
        /// </summary>
        private class ParamInfo
        {
            public string ParamName = "";
            public string FieldName = "";
            public string FormatString = "";
            public DataTable LookupTable;
            public bool UseLookupDatasource;
            /// <summary>
            /// Defaults to showing raw IDs. The constructor sets it from the ShowIDValue column.
            /// </summary>
            public bool ShowIDValue = true;
        }

    }
}
