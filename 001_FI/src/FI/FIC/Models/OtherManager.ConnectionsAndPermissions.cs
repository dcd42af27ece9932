/*
 * Tests, saves and queries external data connections, and reads and writes the DataRight records
 * that grant users and user groups access to data tables or to data table categories.
 * TestDataConnection builds either a URL or a connection string. It then probes it through
 * TestWebSite, a direct Oracle open, or the FIDbAccess object from GetDatabase, which GetDataTable
 * also uses to run queries. DataRight rows are keyed by ObjectID, ObjectType and DataTableType,
 * where 0 or NULL means a single table and non-zero means a category. GetDataTablePermissions
 * returns direct grants and GetOtherDataTablePermissions returns grants inherited through groups
 * or categories. GetDataTablePermission and GetDataTableGroupPermission lay both lists over the
 * full table or category list. SaveDataTablePermissions replaces one object's rows inside a
 * transaction.
 */
namespace FI.FIC.Models;

using System.Net;

using Zenlanix.Data;

using FI.FIC.Contracts.DataObjects.BLObject;
using FI.FIC.Contracts.DataObjects.Enumeration;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Contracts.DataObjects.Chart;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;

public partial class OtherManager : ManagerBase
{


    /// <summary>
    /// Maps CLR column types to FIDataTableColumnTypes; byte and bool both map to Boolean and Guid
    /// maps to String, so the mapping cannot be reversed to recover the CLR type.
    /// </summary>
    private static readonly Dictionary<Type, FIDataTableColumnTypes> _TypeMapping = new Dictionary<Type, FIDataTableColumnTypes>
            {
                {typeof(byte), FIDataTableColumnTypes.Boolean},
                {typeof(DateTime), FIDataTableColumnTypes.DateTime},
                {typeof(decimal), FIDataTableColumnTypes.Decimal},
                {typeof(double), FIDataTableColumnTypes.Double},
                {typeof(short), FIDataTableColumnTypes.Int16},
                {typeof(int), FIDataTableColumnTypes.Int32},
                {typeof(long), FIDataTableColumnTypes.Int64},
                {typeof(string), FIDataTableColumnTypes.String},
                {typeof(ushort), FIDataTableColumnTypes.UInt16},
                {typeof(uint), FIDataTableColumnTypes.UInt32},
                {typeof(ulong), FIDataTableColumnTypes.UInt64},
                {typeof(bool), FIDataTableColumnTypes.Boolean},
                {typeof(Guid), FIDataTableColumnTypes.String}
            };

    #region 历史数据格式比较用的比较器

    /// <summary>
    /// 历史数据格式比较用的比较器
    /// </summary>
    private class PivotComparer : IEqualityComparer<PivotItem>
    {
        /// <summary>
        /// Created on the first read of Default and then reused; the comparer keeps no state of its
        /// own.
        /// </summary>
        private static PivotComparer _comparer;

        public static PivotComparer Default
        {
            get
            {
                if (_comparer == null)
                    _comparer = new PivotComparer();
                return _comparer;
            }
        }

        public bool Equals(PivotItem x, PivotItem y)
        {
            //PID也相同或为null
            if (x.Value == y.Value &&
                (x.PID == y.PID || 
                "@all".Equals(x.PID, StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(y.PID) ||
                "@all".Equals(y.PID, StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(x.PID)))
            {
                return true;
            }
            return false;
        }
        
        public int GetHashCode(PivotItem obj)
        {
            // Only Value is hashed, because items that match through the "@all" rule have
            // different PIDs and must still land in the same bucket.
            return obj.Value.GetHashCode();
        }
    }

    #endregion

    /// <summary>
    /// 测试网站连接
    /// </summary>
    /// <param name="connection">网站连接信息</param>
    public static void TestDataConnection(DataConnectionStructure connection)
    {
        // Every failure, including the one raised below when the site check fails, is rethrown as
        // a single FIError with the original exception kept as the inner exception.
        try
        {
            // Cube service connections are checked by requesting the site over HTTP rather than by
            // opening a database.
            if (connection.ConnectionType == DataConnectionType.CubeService)
            {                
                string url = null; ;
                string siteURL = connection.DetailProperties.ServerName;
                // The scheme is chosen by IsCAAuthentication alone, not by any scheme the user
                // typed into ServerName.
                if (connection.ExtendedInfo.IsCAAuthentication)
                {
                    url = "https://";
                }
                else
                {
                    url = "http://";
                }
                if (connection.DetailProperties.ServerName.StartsWith(
                    @"http://", StringComparison.CurrentCultureIgnoreCase))
                {
                    siteURL = connection.DetailProperties.ServerName.Substring(@"http://".Length);
                }
                else if (connection.DetailProperties.ServerName.StartsWith(
                    @"https://", StringComparison.CurrentCultureIgnoreCase))
                {
                    siteURL = connection.DetailProperties.ServerName.Substring(@"https://".Length);
                }
                url += siteURL;
                // The URL is recorded in the error properties before probing, so it is already set
                // when the failure exception is built.
                FIError.Properties[FICProperty.DCURL] = url;
                //检查是否存在文件
                if (!TestWebSite(url, connection.ExtendedInfo.IsCAAuthentication))
                {
                    throw FIError.Exception(1694658562u);
                }
            }
            else if (connection.ConnectionType != DataConnectionType.OpenData)
            {
                // The read-only flag is copied into DetailProperties before the connection string
                // is built, so CreateConnectionString can take it into account; only the value 1
                // turns it on.
                if (connection.ConnectionType == DataConnectionType.Mssql &&
                    connection.MSSQLReadOnly == 1)
                {
                    connection.DetailProperties.MSSQLReadOnly = true;
                }
                //生成连接字符串
                connection.ConnectionString = DataTableSecurity.CreateConnectionString(connection.ConnectionType,
                    connection.DetailProperties);
                // OpenData connections skip this branch entirely and are never tested.
                CheckDataConnectionWorking(connection);
            }
        }
        catch (Exception ex)
        {
            throw FIError.Exception(1694691328u, ex);
        }
    }

    /// <summary>
    /// 验证数据连接的可用性
    /// </summary>
    /// <param name="connection">数据连接</param>
    private static void CheckDataConnectionWorking(DataConnectionStructure connection)
    {
        // Oracle is opened directly through ODP.NET, and the using block closes the connection
        // again once it has opened.
        if (connection.ConnectionType == DataConnectionType.Oracledb)
        {
            using (Oracle.DataAccess.Client.OracleConnection oraCon
                = new Oracle.DataAccess.Client.OracleConnection(connection.ConnectionString))
            {
                oraCon.Open();
            }
        }
        else
        {
            // GetDatabase returns an object only for Mssql and Odbc; for any other type the call
            // on its null result throws, and TestDataConnection reports that as a failed test.
            GetDatabase(connection).TestConnection();
        }
    }



    /// <summary>
    /// 预处理sql，主要进行频率和期间的处理
    /// </summary>
    public static string PretreatmentSql(string sql)
    {
        // A null query passes through unchanged.
        if (sql == null)
        {
            return null;
        }

        // The period offset is substituted literally for every "@Offset" in the text.
        int offset = FRSParam.FrsPeriodOffset;

        // Negative offsets are wrapped in parentheses, so with an offset of -2, "p-@Offset"
        // becomes "p-(-2)" rather than "p--2". The pattern has no word boundary, so it also
        // matches the start of a longer token such as "@OffsetEnd".
        return System.Text.RegularExpressions.Regex.Replace(sql,
            "@Offset", offset < 0 ? "(" + offset + ")" : offset.ToString(),
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// 得到临时数据表
    /// </summary>
    /// <param name="connection">数据连接字符串</param>
    /// <param name="sqlText">sql语句</param>
    /// <returns>临时数据表</returns>
    public static DataTable GetDataTable(FDataConnection connection, string sqlText, int timeOut)
    {
        // Connector connections run through an agent, and this path sends sqlText as given,
        // without PretreatmentSql.
        if (connection.ConnectionType == DataConnectionType.Connector)
        {
            FI.FIC.DataProviders.Manager.ConnectorManager fConnectorManager = new FI.FIC.DataProviders.Manager.ConnectorManager();
            // The agent, agent database and token used to route the query are all parsed out of
            // the connection string.
            FI.FIC.DataProviders.Manager.AgentInfoStruct agentInfo = FI.FIC.DataProviders.Manager.ConnectorManager.GetAgentInfoFromConnectionString(connection.ConnectionString);
            Zenlanix.Data.Connector.DataObjects.QueryCommand queryCommand = fConnectorManager.CreateQueryCommand(sqlText, agentInfo.AgentIID, agentInfo.AgentDbIID, agentInfo.AgentToken, false);
            return fConnectorManager.GetConnectorDataTable(queryCommand);
        }
        // For other types, a minimal DataConnectionStructure is built only to pick the database
        // class and carry the timeout.
        return GetDatabase(new DataConnectionStructure() { ConnectionType = connection.ConnectionType, ConnectionString = connection.ConnectionString }, timeOut).GetDataTableBySQL(PretreatmentSql(sqlText));
    }

    /// <summary>
    /// 得到数据库访问对象
    /// </summary>
    /// <param name="connection">数据连接</param>
    /// <param name="CommandTimeout">超时时间，单位为秒</param>
    /// <returns>数据库访问对象</returns>
    private static FIDbAccess GetDatabase(DataConnectionStructure connection, int CommandTimeout = 0)
    {
        FIDbAccess fdb = null;
        // Only Mssql and Odbc produce an access object; every other type yields null, which
        // callers must handle.
        switch (connection.ConnectionType)
        {
            case DataConnectionType.Mssql:
                fdb = new FISqlConnection(connection.ConnectionString);
                break;
            case DataConnectionType.Odbc:
                fdb = new FIOdbcConnection(connection.ConnectionString);
                break;
        }
        if (fdb != null)
        {
            // Timeouts below 15 seconds are raised to 15: the default 0 becomes 15, while 30 stays
            // 30.
            fdb.CommandTimeout = (CommandTimeout < 15) ? 15 : CommandTimeout;
        }
        return fdb;
    }

    /// <summary>
    /// 测试网站是否存在。
    /// </summary>
    /// <param name="siteURL">网站地址</param>
    /// <param name="ssl">是否是安全网站</param>
    /// <returns>是否存在</returns>
    static bool TestWebSite(string siteURL, bool ssl)
    {
        bool isExists = false;
        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(siteURL);
        if (ssl)
        {
            // The callback is attached to the process-wide ServicePointManager event, so it
            // applies to every HTTPS request made in the process, not only this one.
            ServicePointManager.ServerCertificateValidationCallback +=
            RemoteCertificateValidationCallback;
        }

        // GetResponse throws a WebException for error statuses such as 404, so those surface as
        // exceptions; false is returned only for a non-200 status that is not treated as an error.
        HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
        if (httpWebResponse.StatusCode == HttpStatusCode.OK)
        {
            isExists = true;
        }
        httpWebResponse.Close();

        return isExists;
    }

    private static bool RemoteCertificateValidationCallback(object sender,
        X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain,
        System.Net.Security.SslPolicyErrors sslPolicyErrors)
    {
        // Accepts a server certificate only when the SSL policy check reported no errors at all.
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    /// <summary>
    /// 保存数据连接对象到系统数据库
    /// </summary>
    /// <param name="connection">数据连接对象</param>
    /// <param name="userIID">修改的的用户IID</param>
    /// <param name="userName">修改的的用户名</param>
    internal static void SaveDataConnection(DataConnectionStructure connection,
        string userIID, string userName)
    {
        try
        {
            // A connection that has never been saved still carries DateTime.MinValue, so it gets
            // the current time as its creation time.
            if (connection.CreateTime.Equals(DateTime.MinValue))
            {
                connection.CreateTime = DateTime.Now;
            }
            //创建人信息
            if (string.IsNullOrEmpty(connection.Creater)
                || connection.Creater.Equals(Guid.Empty.ToString()))
            {
                // A missing or all-zero creator is treated as a new record: the creator is set to
                // the user IID and the creation time is reset, even if one was already set.
                connection.Creater = userIID;
                connection.CreateTime = DateTime.Now;
            }

            //修改人信息
            connection.ModifyUser = userName;
            // The modifier stamp is written on every save; note that the modifier is stored by
            // user name, while the creator is stored by user IID.
            connection.ModifyTime = DateTime.Now;

            if (string.IsNullOrEmpty(connection.IID)
                || connection.IID.Equals(Guid.Empty.ToString()))
            {
                // A missing or all-zero IID gets a fresh GUID, so the record is saved as a new
                // connection.
                connection.IID = Guid.NewGuid().ToString();
            }
            if (string.IsNullOrEmpty(connection.EmbedExtendedIID))
            {
                // A missing embed IID defaults to the all-zero GUID string, not to a new GUID.
                connection.EmbedExtendedIID = Guid.Empty.ToString();
            }
            
            DataConnectionManager.SaveDataConnection(connection);

        }
        catch (Exception e)
        {
            uint code = ObjectCommon.GetExceptionCode(e);
            // A range of four codes is reported as a specific error carrying the original message;
            // every other code goes through AnalyzeException with a default code.
            if (code >= 1694644480u && code <= 1694644483u)
            {
                throw FIError.Exception(1694658718u, e.Message, e);
            }
            throw ErrorManager.AnalyzeException(code, 1694658561u, e);
        }
    }

    /// <summary>
    /// 获取用户可访问的数据表权限
    /// </summary>
    /// <param name="ObjectID">用户或用户组id</param>
    /// <param name="ObjectType">用户或用户组</param>
    /// <param name="DTGroup">是否是数据表分类的权限</param>
    /// <returns>数据表权限list</returns>
    public List<string> GetOtherDataTablePermissions(string ObjectID, DBObjectType ObjectType, bool DTGroup)
    {
        try
        {
            string sql = null;
            // Quotes are doubled because the ID is pasted into SQL text as a quoted literal.
            string objectId = (ObjectID ?? string.Empty).Replace("'", "''");
            if (ObjectType == DBObjectType.User)//用户
            {
                //找出用户所属于的组
                List<string> GroupIIDs = FICHostEnvironment.GetUserGroupIDByUserIID(ObjectID.ToString());
                // The group IDs are joined with "','", so wrapping the result in in('...') gives
                // in('g1','g2'). An empty group list gives in(''), which matches no rows.
                string groupIIDs = string.Join("','", GroupIIDs.Select(g => g == null ? null : g.Replace("'", "''")).ToArray());
                // For categories, only grants made to the user's groups count as inherited. For
                // tables, this covers tables granted to any of the user's groups plus tables in
                // categories granted to the user or to those groups, with union removing
                // duplicates.
                if (DTGroup)
                    sql = "select DataTableID as tid from DataRight where ISNULL(DataTableType,0) <> 0 and RightValue<>0" +
                        " and (ObjectType = " + (int)DBObjectType.UserGroup +
                        " and ObjectID in('" + groupIIDs + "'))";
                else
                    sql = "select DataTableID as tid from DataRight where ISNULL(DataTableType,0) = 0 and RightValue<>0" +
                        " and (ObjectType = " + (int)DBObjectType.UserGroup +
                        " and ObjectID in('" + groupIIDs + "'))\r\n" +
                        "union \r\n" +
                        "select DataTableIID as tid from DataTableClassRelation where DTClassIID in " +
                        " (select DataTableID from DataRight where ISNULL(DataTableType,0) <> 0 and RightValue<>0" +
                        " and ((ObjectType = " + (int)DBObjectType.User + " and ObjectID='" + objectId + "') or " +
                        "(ObjectType = " + (int)DBObjectType.UserGroup + " and ObjectID in('" + groupIIDs + "'))))";
            }
            else if (ObjectType == DBObjectType.UserGroup)//用户组
            {
                // For a group, only tables reached through categories granted to that group count
                // as inherited; with DTGroup set, no query is built and the result is empty.
                if (!DTGroup)
                {
                    // The first assignment is only the WHERE fragment, which the next statement
                    // embeds into the full category subquery.
                    sql = "RightValue<>0 and ObjectType = " + (int)
                            DBObjectType.UserGroup + " and ObjectID='" + objectId + "'";

                    sql = "select DataTableIID as tid from DataTableClassRelation where DTClassIID in " +
                        " (select DataTableID from DataRight where ISNULL(DataTableType,0) <> 0 and " + sql + ")";
                }
            }

            // Returns an empty list when no query applies, such as a group asked for category
            // rights or an unexpected ObjectType.
            if (string.IsNullOrEmpty(sql))
                return new List<string>();
            // Each row's first column (tid) is returned as a string.
            return ManagerBase.FICDbAccess.GetDataTableBySQL(sql)
                        .Rows.Cast<DataRow>()
                        .Select(r => r[0].ToString()).ToList();
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658739u, e);
        }
    }

    /// <summary>
    /// 获得数据表权限值
    /// </summary>
    /// <param name="ObjectID">用户或用户组id</param>
    /// <param name="ObjectType">用户或用户组</param>
    /// <param name="DTGroup">是否是数据表分类的权限</param>
    /// <returns>数据表权限值</returns>
    public List<string> GetDataTablePermissions(string ObjectID, DBObjectType ObjectType, bool DTGroup)
    {
        try
        {
            // ObjectID and ObjectType are passed as parameters to the query rather than pasted
            // into the SQL text.
            var sqlStr = "select * from dataRight where ObjectID={0} and ObjectType={1}";
            // Tables use type 0 and categories use type 1, so a stored type such as 2 matches
            // neither here, although GetOtherDataTablePermissions treats any non-zero type as a
            // category.
            var DataTableType = DTGroup ? 1 : 0;
            //找出所有数据表的访问权限
            DataTable dt = ManagerBase.FICDbAccess
                .GetDataTableBySQL(sqlStr, ObjectID, (int)ObjectType);

            // The loop runs backwards so that RemoveAt does not shift rows that have not been
            // visited yet.
            for (int i = dt.Rows.Count - 1; i >= 0; i--)
            {
                // If a row's type cannot be read or converted, the empty catch keeps that row
                // rather than removing it.
                try
                {
                    //旧数据兼容，数据表类型为空的记录视为0
                    if (dt.Rows[i]["DataTableType"] == null || dt.Rows[i]["DataTableType"] is DBNull)
                        dt.Rows[i]["DataTableType"] = 0;
                    var type = Convert.ToInt16(dt.Rows[i]["DataTableType"]);
                    if (type != DataTableType)
                        dt.Rows.RemoveAt(i);
                }
                catch
                {
                }
            }
            // Only RightValue exactly 1 counts as granted here, whereas the inherited query
            // accepts any non-zero value.
            var idxV = dt.Columns.IndexOf("RightValue");
            var idxId = dt.Columns.IndexOf("DataTableID");
            //取出所有访问权限为开启的
            return dt.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r[idxV]) == 1).Select(r => r[idxId]).Select(sid =>
            {
                //只保留有效的IID
                Guid gid;
                // IDs that do not parse as GUIDs are turned into the all-zero GUID and then
                // filtered out along with real all-zero IDs; valid IDs are returned in their
                // stored text form, not reformatted.
                if (Guid.TryParse(sid.ToString(), out gid))
                {
                    return sid.ToString();
                }
                return Guid.Empty.ToString();
            }).Where(id => id != Guid.Empty.ToString()).ToList();
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658736u, e);
        }
    }

    /// <summary>
    /// 保存数据表的访问权限
    /// </summary>
    /// <param name="ObjectID">用户或用户组</param>
    /// <param name="ObjectType">用户或用户组</param>
    /// <param name="DTGroup">是否是数据表分类的权限</param>
    /// <param name="havePermissions">用户所拥有访问权限的数据表ID</param>
    public void SaveDataTablePermissions(string ObjectID, DBObjectType ObjectType, bool DTGroup, List<string> havePermissions)
    {
        // ISNULL makes legacy rows with a NULL type count as table rows (type 0), matching how
        // they are read back.
        const string deleteSql = "delete from DataRight where ObjectID={0} and ObjectType={1} and ISNULL(DataTableType,0)={2} ";
        const string insertSql = "insert into DataRight(IID,ObjectType,ObjectID,RightValue,DataTableID,DataTableType) values({0},{1},{2},{3},{4},{5})";
        try
        {
            var DataTableType = DTGroup ? 1 : 0;
            // The delete and all inserts share one transaction, and Commit is reached only after
            // every insert has succeeded.
            using (FISqlTransaction tran = BeginFICDbTransaction())
            {
                tran.ExecSQL(deleteSql,
                                new object[] { ObjectID, ObjectType, DataTableType });
                // One DataRight instance is reused for every insert; only IID and DataTableIID
                // change per row.
                DataRight rightvalue = new DataRight();
                rightvalue.ObjectID = ObjectID;
                rightvalue.ObjectType = ObjectType;
                rightvalue.DataTableType = DataTableType;
                rightvalue.RightValue = AuthenticationState.Allow;
                // An empty list leaves the object with no rights of this type, and a duplicated ID
                // is inserted twice.
                foreach (string dataTableID in havePermissions)
                {
                    rightvalue.IID = Guid.NewGuid().ToString();
                    rightvalue.DataTableIID = dataTableID;
                    tran.ExecSQL(insertSql,
                                new object[] { rightvalue.IID, rightvalue.ObjectType, rightvalue.ObjectID, rightvalue.RightValue, rightvalue.DataTableIID, rightvalue.DataTableType });
                }
                tran.Commit();
            }
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658737u, e);
        }
    }

    /****************************************************/
    /************ 和数据表组权限管理 相关的方法 ************/
    /****************************************************/


    /// <summary>
    /// 获取某个用户所有数据表的访问权限Id
    /// </summary>
    /// <param name="userIID">用户ID</param>
    /// <returns>数据表ID列表</returns>
    public List<string> GetUserDataTablePermissions(string userIID)
    {
        try
        {
            // Reads only direct table grants; grants inherited through groups or categories are
            // not included.
            return GetDataTablePermissions(userIID, DBObjectType.User, false);
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658607u, e);
        }
    }

    /// <summary>
    /// 获取某个组所有数据表的访问权限Id
    /// </summary>
    /// <param name="userGroupIID">组ID</param>
    /// <returns>数据表ID列表</returns>
    public List<string> GetUserGroupDataTablePermission(string userGroupIID)
    {
        try
        {
            // Reads only the group's direct table grants, not tables reached through categories.
            return GetDataTablePermissions(userGroupIID, DBObjectType.UserGroup, false);
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658608u, e);
        }
    }

    /// <summary>
    /// 保存用户的数据表访问权限
    /// </summary>
    /// <param name="userIID">用户ID</param>
    /// <param name="havePermissions">具有访问权限的数据表Id</param>
    public void SaveUserDataTablePermissions(string userIID, List<string> havePermissions)
    {
        try
        {
            // Replaces the user's direct table rows only; category rows are left untouched.
            SaveDataTablePermissions(userIID, DBObjectType.User, false, havePermissions);
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658609u, e);
        }
    }

    /// <summary>
    /// 保存用户组的数据表访问权限
    /// </summary>
    /// <param name="userGroupIID">用户组ID</param>
    /// <param name="havePermissions">具有访问权限的数据表Id</param>
    public void SaveUserGroupDataTablePermissions(string userGroupIID, List<string> havePermissions)
    {
        try
        {
            // Replaces the group's direct table rows only; category rows are left untouched.
            SaveDataTablePermissions(userGroupIID, DBObjectType.UserGroup, false, havePermissions);
        }
        catch (Exception e)
        {
            throw ErrorManager.AnalyzeException(ObjectCommon.GetExceptionCode(e), 1694658610u, e);
        }
    }

    /// <summary>
    /// 获取用户或者用户组的数据表访问权限
    /// </summary>
    /// <param name="ObjectID">用户或者用户组的ID</param>
    /// <param name="ObjectType">用户或者用户组的类型：用户或者用户组</param>
    /// <returns>用户或者用户组的数据表访问权限</returns>
    public static DataTablePermission[] GetDataTablePermission(string ObjectID, DBObjectType ObjectType)
    {
        // An instance is needed because the two permission readers are instance methods.
        OtherManager xManager = new OtherManager();
        var rd = GetAllRightData();

        if (ObjectType == DBObjectType.User)
        {
            //如果是用户是超级管理者的话，那么默认拥有所有的权限
            if (UserManager.GetUser(ObjectID).UserIsAdminOrSuperAdmin)
            {
                // Administrators see every table as accessible and locked, without any DataRight
                // lookup.
                rd.ForEach(p =>
                {
                    p.Accessible = true;
                    p.Enabled = false; //不能修改此权限
                });
            }
            else
            {
                //当前用户所拥有的权限
                List<string> accessible = xManager.GetDataTablePermissions(ObjectID, DBObjectType.User, false);
                //当前用户通过所属的组所拥有的权限
                List<string> others = xManager.GetOtherDataTablePermissions(ObjectID, DBObjectType.User, false);
                rd.ForEach(p =>
                {
                    // An inherited grant takes priority and locks the checkbox; a direct grant
                    // stays editable. Example: a table in both lists ends up Accessible true and
                    // Enabled false.
                    if (others.Contains(p.IID))
                    {
                        p.Accessible = true;
                        p.Enabled = false; //不能修改此权限
                    }
                    else if (accessible.Contains(p.IID))
                    {
                        p.Accessible = true;
                    }
                    else
                    {
                        p.Accessible = false;
                    }
                });
            }
        }
        else
        {
            //当前用户组所拥有的权限
            List<string> accessible = xManager.GetDataTablePermissions(ObjectID, DBObjectType.UserGroup, false);
            // For a group, "others" holds tables reached through categories granted to that group.
            List<string> others = xManager.GetOtherDataTablePermissions(ObjectID, DBObjectType.UserGroup, false);

            rd.ForEach(p =>
            {
                if (others.Contains(p.IID))
                {
                    p.Accessible = true;
                    p.Enabled = false; //不能修改此权限
                }
                else if (accessible.Contains(p.IID))
                {
                    p.Accessible = true;
                }
                else
                {
                    p.Accessible = false;
                }
            });
            
        }

        // Results are sorted by table name for display.
        return rd.OrderBy(p => p.Name).ToArray();
    }

    /// <summary>
    /// 获取用户或者用户组的数据表分类授权
    /// </summary>
    /// <param name="ObjectID">用户或者用户组的ID</param>
    /// <param name="ObjectType">用户或者用户组的类型：用户或者用户组</param>
    /// <returns>用户或者用户组的数据表分类授权</returns>
    public static DataTableGroupPermission[] GetDataTableGroupPermission(string ObjectID, DBObjectType ObjectType)
    {
        // Mirrors GetDataTablePermission, but over data table categories instead of tables.
        OtherManager xManager = new OtherManager();
        var rd = GetAllRightGroupData();

        if (ObjectType==DBObjectType.User)
        {
            //如果是用户是超级管理者的话，那么默认拥有所有的权限
            if (UserManager.GetUser(ObjectID).UserIsAdminOrSuperAdmin)
            {
                rd.ForEach(p =>
                {
                    p.Accessible = true;
                    p.Enabled = false; //不能修改此权限
                });
            }
            else
            {
                //当前用户所拥有的权限
                List<string> accessible = xManager.GetDataTablePermissions(ObjectID, DBObjectType.User,true);
                //当前用户通过所属的组所拥有的权限
                List<string> others = xManager.GetOtherDataTablePermissions(ObjectID, DBObjectType.User, true);
                // Same precedence as for tables: category grants inherited through the user's
                // groups are locked, and direct grants stay editable.
                rd.ForEach(p =>
                {
                    if (others.Contains(p.IID))
                    {
                        p.Accessible = true;
                        p.Enabled = false; //不能修改此权限
                    }
                    else if (accessible.Contains(p.IID))
                    {
                        p.Accessible = true;
                    }
                    else
                    {
                        p.Accessible = false;
                    }
                });
            }
        }
        else
        {
            //当前用户组所拥有的权限
            List<string> accessible = xManager.GetDataTablePermissions(ObjectID, DBObjectType.UserGroup, true);

            // For a group, only direct category grants are applied, so every entry keeps Enabled
            // true from GetAllRightGroupData.
            rd.ForEach(p =>
            {
                if (accessible.Contains(p.IID))
                {
                    p.Accessible = true;
                }
                else
                {
                    p.Accessible = false;
                }
            });

            
        }

        return rd.OrderBy(p=>p.Name).ToArray();
    }

    /// <summary>
    /// 返回所有的数据表列表
    /// </summary>
    private static List<DataTablePermission> GetAllRightData()
    {
        List<DataTablePermission> rd = new List<DataTablePermission>();

        // Builds one entry per table row, each starting as not accessible and editable, for the
        // callers to overlay with grants.
        DataTable dt = new DataTableManager().GetDataTableData();
        for (int i = 0; i < dt.Rows.Count; i++)
        {
            DataTablePermission p = new DataTablePermission();
            DataRow r = dt.Rows[i];

            p.IID = r["IID"].ToString();
            p.Name = r["DataTableName"].ToString();
            p.Group = r["CategoryName"].ToString();
            p.Description = r["Description"].ToString();
            // The creator IID is resolved to a user name through UserManager, one call per row.
            p.Creator = UserManager.GetUserNameByIID(r["CREATER"].ToString());
            // A missing or invalid creation time falls back to DateTime.MinValue.
            p.TimeCreatedValue = FIDbAccess.GetFieldDateTime(r["CreateTime"], DateTime.MinValue);
            // The pattern fixes month/day/year order and a 12-hour clock, but the separators and
            // the AM/PM text come from the current culture.
            p.TimeCreated = p.TimeCreatedValue.ToString("M/d/yyyy h:mm:ss tt");
            p.Accessible = false;
            p.Enabled = true;
            rd.Add(p);
        }

        return rd;
    }

    /// <summary>
    /// 返回所有的数据表分类列表
    /// </summary>
    private static List<DataTableGroupPermission> GetAllRightGroupData()
    {
        List<DataTableGroupPermission> rd = new List<DataTableGroupPermission>();

        // Builds one entry per category, each starting as not accessible and editable.
        var dts = new DataTableManager().GetDataTableClass();
        foreach (var p in dts)
        {
            DataTableGroupPermission r = new DataTableGroupPermission();
            r.IID =p.IID;
            r.Name = p.DTClassName;
            r.Description = p.Description;
            r.Accessible = false;
            r.Enabled = true;
            rd.Add(r);
        }

        return rd;
    }

    /// <summary>
    /// 获得系统中最大的层级
    /// </summary>
    public static int GetMaxLevelNumber()
    {
        string sqlStr = "select max(ID) from Levels";
        object obj = ManagerBase.FICDbAccess.GetRC1BySQL(sqlStr);
        // An empty Levels table gives NULL from max(), which is reported as 0.
        if (obj == null || obj == System.DBNull.Value)
        {
            return 0;
        }
        // The direct unboxing needs the column to come back as exactly int; any other numeric type
        // would throw InvalidCastException.
        return (int)obj;
    }

    /// <summary>
    /// 获取所有资源站点快捷方式列表
    /// </summary>
    public static SystemFavorite[] GetSystemFavoriteList()
    {
        List<SystemFavorite> retValue = new List<SystemFavorite>();

        // Rows come back ordered by SystemName, and that order is kept in the returned array.
        string sqlStr = "select SystemName,URL,IcoURL,ParamString,FavoriteName from SystemFavorite order by SystemName";
        DataTable dt = ManagerBase.FICDbAccess.GetDataTableBySQL(sqlStr);

        // A null or empty result yields an empty array, never null.
        if (dt != null && dt.Rows.Count > 0)
        {
            foreach (DataRow r in dt.Rows)
            {
                SystemFavorite item = new SystemFavorite();

                item.SystemName = r["SystemName"].ToString();
                item.FavoriteName = r["FavoriteName"].ToString();
                item.ParamString = r["ParamString"].ToString();
                item.URL = r["URL"].ToString();
                item.IcoURL = r["IcoURL"].ToString();

                retValue.Add(item);
            }
        }

        return retValue.ToArray();
    }
}
