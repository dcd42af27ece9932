/*
 * Wraps one connector client, built in the constructor from a server address, a token and the
 * company ID of the installed license. It exposes the client's agent lists, queries, schema
 * lookups, LDAP calls and file downloads. Several calls pass an FIException from the client
 * through FindConnectorException, which maps known connector error codes to FIC error codes and
 * keeps the original as the inner exception. Query methods take a QueryCommand from
 * CreateQueryCommand, and a non-empty Reserve makes them build the schema locally from the
 * returned columns. Static helpers parse an agent connection string and read connector settings
 * from the host's additional parameters.
 */
using Zenlanix;
using Zenlanix.Data;
using Zenlanix.Data.Connector.Client;
using Zenlanix.Data.Connector.DataObjects;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models;
using System;
using System.Collections.Generic;
using System.Data;





using FI.FIC.Contracts.DataObjects.BLObject;

namespace FI.FIC.DataProviders.Manager
{
    /// <summary>
    /// 表示构建连接器相关参数及调用连接器基本方法
    /// </summary>
    public class ConnectorManager
    {
        /// <summary>
        /// 表示连接器客户端。
        /// </summary>
        private FIConnector connector;


        /// <summary>
        /// 表示获取当前的公司ID
        /// </summary>
        /// <returns>返回当前的公司ID</returns>
        private string GetCompanyID()
        {
            // The FIC license takes precedence over FRS; with neither installed the company ID is
            // an empty string.
            string companyID;
            if (FICHostEnvironment.FICInstalled)
                companyID = FICLicense.CompanyID;
            else if (FICHostEnvironment.FRSInstalled)
                companyID = FRSLicense.CompanyID;
            else
                companyID = "";
            return companyID;
        }


        /// <summary>
        /// 表示初始化 Foresight.FI.Connector.Client.ConnectorClient 类的新实例。
        /// </summary>
        public ConnectorManager()
        {
            //使用授权文件中的公司ID
            Dictionary<string, string> dParams = FICHostEnvironment.GetAdditionalParameter();
            // The additional parameters must contain ConnectorServer and ConnectorToken, otherwise
            // the dictionary indexer throws.
            string companyID = GetCompanyID();
            connector = new FIConnector(dParams["ConnectorServer"], companyID, dParams["ConnectorToken"]);
        }

        /// <summary>
        /// 表示初始化 Foresight.FI.Connector.Client.ConnectorClient 类的新实例。
        /// </summary>
        public ConnectorManager(string server, string token)
        {
            //使用授权文件中的公司ID
            string companyID = GetCompanyID();
            // Works like the parameterless constructor, except that the server and token come from
            // the caller.
            connector = new FIConnector(server, companyID, token);
        }

        /// <summary>
        /// 获取异常信息对象
        /// </summary>
        /// <param name="ex">原始异常信息</param>
        /// <returns>返回异常信息对象</returns>
        public static FIException FindConnectorException(FIException ex)
        {
            // Any code not listed below, such as 600014 or 600015, keeps the generic connector
            // error code. The message is carried over and the original exception becomes the inner
            // exception.
            uint errorCode = (uint)FICErrorCode.Fic_Error_DataProvider_ConnectorError;
            switch (ex.ErrorCode)
            {
                case 600010:
                    errorCode = 1696595987u;
                    break;
                case 600011:
                    errorCode = 1696595988u;
                    break;
                case 600012:
                    errorCode = 1696595989u;
                    break;
                case 600013:
                    errorCode = 1696595990u;
                    break;
                case 600016:
                    errorCode = 1696595991u;
                    break;
                case 600017:
                    errorCode = 1696595992u;
                    break;
                case 600018:
                    errorCode = 1696595993u;
                    break;
                case 600019:
                    errorCode = 1696596000u;
                    break;
                case 600020:
                    errorCode = 1696596001u;
                    break;
                case 600021:
                    errorCode = 1696596002u;
                    break;
                case 600022:
                    errorCode = 1696596003u;
                    break;
                case 600023:
                    errorCode = 1696596004u;
                    break;
                case 600024:
                    errorCode = 1696596005u;
                    break;
                case 600025:
                    errorCode = 1696596006u;
                    break;
                case 600026:
                    errorCode = 1696596007u;
                    break;
                case 600027:
                    errorCode = 1696596008u;
                    break;
                case 600028:
                    errorCode = 1696596009u;
                    break;
                case 600029:
                    errorCode = 1696596016u;
                    break;
                case 600030:
                    errorCode = 1696596017u;
                    break;
                case 600031:
                    errorCode = 1696596018u;
                    break;

            }
            return new FIException(errorCode, ex.Message, ex);
        }


        /// <summary>
        /// 将连接器代理信息类的实例数组转为外部数据库连接器信息
        /// </summary>
        /// <param name="infos">连接器代理信息类的实例数组</param>
        /// <returns><paramref name="infos"/>的转换结果</returns>
        private List<AgentInformation> ConvertAgentInfo(AgentInfo[] infos)
        {
            // A null or empty array yields an empty list, never null; only ID and Name are copied.
            List<AgentInformation> result = new List<AgentInformation>();
            if (infos != null && infos.Length > 0)
            {
                foreach (AgentInfo info in infos)
                {
                    AgentInformation agentInfo = new AgentInformation();
                    agentInfo.ID = info.ID;
                    agentInfo.Name = info.Name;
                    result.Add(agentInfo);
                }
            }
            return result;
        }


        /// <summary>
        /// 获取连接器上所有的可用的代理列表
        /// </summary>
        /// <returns>返回连接器上所有的可用的代理列表</returns>
        public List<AgentInformation> GetConnectorAgent()
        {
            try
            {
                AgentInfo[] infos = connector.GetAgents();
                return ConvertAgentInfo(infos);
            }
            catch (FIException ex)
            {
                // A connector FIException is mapped by its code, and the general catch after it
                // wraps anything else with the generic connector error code, so this method hands
                // callers only FIExceptions.
                throw ConnectorManager.FindConnectorException(ex);
            }
            catch (Exception ex)
            {
                throw new Zenlanix.FIException((uint)FICErrorCode.Fic_Error_DataProvider_ConnectorError, ex.Message, ex);
            }
        }

        /// <summary>
        /// 将连接器代理数据库信息类的实例数组转为外部数据库连接器数据库信息
        /// </summary>
        /// <param name="infos">连接器代理数据库信息类的实例数组</param>
        /// <returns><paramref name="infos"/>的转换结果</returns>
        private List<AgentDataConnectionInfo> ConvertAgentDbConnectionInfo(AgentDbConnectionInfo[] infos)
        {
            // As with agents, null or empty input gives an empty list; ID, Name and ConnectionType
            // are copied.
            List<AgentDataConnectionInfo> result = new List<AgentDataConnectionInfo>();
            if (infos != null && infos.Length > 0)
            {
                foreach (AgentDbConnectionInfo info in infos)
                {
                    AgentDataConnectionInfo agentDbInfo = new AgentDataConnectionInfo();
                    agentDbInfo.ID = info.ID;
                    agentDbInfo.Name = info.Name;
                    agentDbInfo.ConnectionType = info.ConnectionType;
                    result.Add(agentDbInfo);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取连接器代理中可用的数据库列表
        /// </summary>
        /// <param name="agentIID">代理ID</param>
        /// <returns>返回连接器代理中可用的数据库列表</returns>
        public List<AgentDataConnectionInfo> GetConnectorAgentDb(string agentIID)
        {
            try
            {
                // Only FIException is mapped here; other exceptions reach the caller unchanged.
                AgentDbConnectionInfo[] infos = connector.GetDbConnections(agentIID);
                return ConvertAgentDbConnectionInfo(infos);
            }
            catch (FIException ex)
            {
                throw ConnectorManager.FindConnectorException(ex);
            }
        }

        /// <summary>
        /// 通过连接器获取数据表的结构，用以获取其列名
        /// </summary>
        /// <param name="command">使用连接器的基本数据查询信息</param>
        /// <returns>返回数据表的框架结构</returns>
        public System.Data.DataTable GetSchemaTable(QueryCommand command)
        {
            try
            {
                DateTime time;
                DataTable schemaTable = null;
                // With an empty Reserve the connector returns the schema through its out
                // parameter. Otherwise the data is fetched and GetExcelSchemaTable builds a schema
                // from its columns.
                if (string.IsNullOrEmpty(command.Reserve))
                {
                    connector.GetDatatable(command, out time, out schemaTable);
                }
                else
                {
                    System.Data.DataTable tmpdt = connector.GetDatatable(command, out time);
                    // Only the columns of the fetched table are used here; its rows are not
                    // returned.
                    schemaTable = GetExcelSchemaTable(tmpdt);
                }
                
                return schemaTable;
            }
            catch (FIException ex)
            {
                throw ConnectorManager.FindConnectorException(ex);
            }
        }

        private DataTable GetExcelSchemaTable(DataTable data)
        {
            //获取大题结构
            DataTable schemaTable = this.CreateExcelSchemaTable();
            // Adds one row per data column, with size, precision and scale set to the fixed values
            // 4000, -1 and 6 rather than read from the data. DataType holds the CLR type name,
            // such as System.String. A null or column-less table gives an empty schema that still
            // has the six columns.
            if (data != null && data.Columns.Count > 0)
            {
                foreach (DataColumn clm in data.Columns)
                {
                    DataRow row = schemaTable.NewRow();
                    row["ColumnName"] = clm.ColumnName;
                    row["DataType"] = clm.DataType.ToString();
                    row["ColumnSize"] = 4000;
                    row["NumericPrecision"] = -1;
                    row["NumericScale"] = 6;
                    row["AllowDBNull"] = clm.AllowDBNull;
                    schemaTable.Rows.Add(row);
                }
            }
            return schemaTable;
        }

        private DataTable CreateExcelSchemaTable()
        {
            // All six columns are typed string, so the numbers and flags written by
            // GetExcelSchemaTable are stored as their text.
            DataTable table1 = new DataTable();
            DataColumn column1 = new DataColumn("ColumnName", typeof(string));
            DataColumn column2 = new DataColumn("DataType", typeof(string));
            DataColumn column3 = new DataColumn("ColumnSize", typeof(string));
            DataColumn column4 = new DataColumn("NumericPrecision", typeof(string));
            DataColumn column5 = new DataColumn("NumericScale", typeof(string));
            DataColumn column6 = new DataColumn("AllowDBNull", typeof(string));
            table1.Columns.Add(column1);
            table1.Columns.Add(column2);
            table1.Columns.Add(column3);
            table1.Columns.Add(column4);
            table1.Columns.Add(column5);
            table1.Columns.Add(column6);
            return table1;
        }

        /// <summary>
        /// 通过连接器获取数据表的结构，用以获取其列名
        /// </summary>
        /// <param name="sql">查询的SQL语句</param>
        /// <param name="info">连接器的基本配置信息</param>
        /// <returns>返回数据表的框架结构</returns>
        public System.Data.DataTable GetSchemaTable(string sql, AgentInfoStruct info)
        {
            DateTime time;
            // Sends the SQL with maxRow 0 and the agent data from info, and returns the
            // connector's DataTable as it comes; exceptions are not mapped here.
            QueryCommand command = CreateQueryCommand(sql, info.AgentIID, info.AgentDbIID, info.AgentToken, false, 0, false, "");
            return connector.GetDatatable(command, out time);
        }


        /// <summary>
        /// 表示获取连接器中的数据表
        /// </summary>
        /// <param name="command">使用连接器的基本数据查询信息</param>
        /// <returns>返回数据表</returns>
        public System.Data.DataTable GetConnectorDataTable(QueryCommand command)
        {
            try
            {
                DateTime time;
                DataTable table = connector.GetDatatable(command, out time);
                // DateTime.MinValue means the connector reported no refresh time; any other value
                // is attached to the returned table as the "RefreshTime" extended property.
                if (time != DateTime.MinValue)
                    table.ExtendedProperties.Add("RefreshTime", time);

                return table;
            }
            catch (FIException ex)
            {
                throw ConnectorManager.FindConnectorException(ex);
            }
        }

        /// <summary>
        /// 使用连接器进行数据查询，并返回查询结果及Schema信息
        /// </summary>
        /// <param name="command">使用连接器的基本数据查询信息</param>
        /// <param name="schemaTable">输出Schema信息</param>
        /// <returns>返回Query，表示查询结果</returns>
        public System.Data.DataTable GetConnectorDataTableAndSchemaTable(QueryCommand command, out System.Data.DataTable schemaTable)
        {
            try
            {
                DateTime time;
                DataTable dataTable;
                if (string.IsNullOrEmpty(command.Reserve))
                {
                     // schemaTable is assigned on both branches, as an out parameter must be
                     // before the method returns.
                     dataTable = connector.GetDatatable(command, out time,out schemaTable);
                }
                else
                {
                    //使用动态表头时，去连接器获取标题解析和数据剥离的结果：
                    dataTable= connector.GetDatatable(command, out time);
                    //使用原表头的列个数扩展schema表列：
                    schemaTable = GetExcelSchemaTable(dataTable);
                }

                // Same refresh-time rule as GetConnectorDataTable, applied to the data table only.
                if (time != DateTime.MinValue)
                    dataTable.ExtendedProperties.Add("RefreshTime", time);

                return dataTable;
            }
            catch (FIException ex)
            {
                throw ConnectorManager.FindConnectorException(ex);
            }
        }

        /// <summary>
        /// 新建使用连接器的基本数据查询信息
        /// </summary>
        /// <param name="sql">查询SQL语句</param>
        /// <param name="agentIID">连接器Agent的IID</param>
        /// <param name="agentDbIID">连接器Agent的DBIID</param>
        /// <param name="agentToken">连接器Agent的验证字符串</param>
        /// <param name="twoPhaseExecute">是否两阶段查询</param>
        /// <param name="maxRow">允许返回的最大行数</param>
        /// <param name="allowCache">是否允许缓存</param>
        /// <returns>返回使用连接器的基本数据查询信息</returns>
        public QueryCommand CreateQueryCommand(string sql, string agentIID, string agentDbIID, string agentToken, bool twoPhaseExecute = false, int maxRow = -1, bool allowCache = false, string reserve = "")
        {
            // The defaults are single-phase execution, no cache and an empty Reserve; maxRow is
            // passed through exactly as given.
            QueryCommand command = new QueryCommand();
            command.MaxRows = maxRow;
            command.AgentID = agentIID;
            command.DbConnectionID = agentDbIID;
            command.AccessToken = agentToken;
            command.Command = sql;
            command.TwoPhaseExecute = twoPhaseExecute;
            command.AllowCache = allowCache;
            command.Reserve = reserve;
            return command;
        }

        /// <summary>
        /// 创建Excel标题规则格式字符串
        /// </summary>
        /// <param name="name">表名</param>
        /// <param name="fileName">文件名</param>
        /// <returns></returns>
        public string CreateReserveXml(string name, string fileName)
        {
            // {0} takes the sheet name passed as name, and {1} takes the file name. Both are
            // XML-escaped before insertion.
            return string.Format("<?xml version=\"1.0\" encoding=\"UTF-8\"?><root><ExcelFileName>{1}</ExcelFileName><ExcelSheet>{0}</ExcelSheet></root>", System.Security.SecurityElement.Escape(name), System.Security.SecurityElement.Escape(fileName));
        }

        /// <summary>
        /// 根据指定的连接字符串返回相应的连接器代理信息
        /// </summary>
        /// <param name="connStr">连接字符串</param>
        /// <returns>相应的连接器代理信息</returns>
        public static AgentInfoStruct GetAgentInfoFromConnectionString(string connStr)
        {
            AgentInfoStruct agentInfo = new AgentInfoStruct();
            if (!string.IsNullOrEmpty(connStr))
            {
                // Expects four '@'-separated parts: agent IID, agent database IID, token and the
                // numeric connection type, so no part may itself contain '@'. For example,
                // "a@b@c@2" gives AgentIID "a", AgentDbIID "b", AgentToken "c" and type value 2.
                // Fewer than four parts throw. Null or empty input returns the default struct with
                // null strings.
                string[] strArray = connStr.Split('@');
                agentInfo.AgentIID = strArray[0];
                agentInfo.AgentDbIID = strArray[1];
                agentInfo.AgentToken = strArray[2];
                agentInfo.AgentDbType = (AgentDataConnectionTypes)Convert.ToInt32(strArray[3]);
            }
            return agentInfo;
        }


        /// <summary>
        /// 读取授权文件中的配置信息
        /// 服务器地址、token以及LDAP代录用户使用的连接使用的代理ID及代理Token
        /// </summary>
        /// <returns>返回授权文件中的配置信息</returns>
        public static ConnectorConfigStruct GetConnectorConfigs()
        {
            ConnectorConfigStruct config = new ConnectorConfigStruct();
            // All four keys must be present in the additional parameters, otherwise the dictionary
            // lookup throws.
            var dParams = FICHostEnvironment.GetAdditionalParameter();
            config.ConnectorServer = dParams["ConnectorServer"];
            config.ConnectorToken = dParams["ConnectorToken"];
            config.LdapAgentID = dParams["LdapAgentID"];
            config.LdapAgentToken = dParams["LdapAgentToken"];
            return config;
        }

        /// <summary>
        /// 通过连接器LDAP验证用户
        /// </summary>
        /// <param name="agentId">连接器的代理ID</param>
        /// <param name="agentToken">连接器的代理TOKEN</param>
        /// <param name="userId">用户名</param>
        /// <param name="pwd">密码</param>
        /// <returns>返回当前的LDAP验证用户信息</returns>
        public LdapUserInfo LdapAuthenticateByConnector(string agentId, string agentToken, string userId, string pwd)
        {
            LdapUserInfo tJsonLdapUser = null;
            try
            {
                // An FIException from the connector counts as a failed login and leaves the result
                // null; other exceptions propagate.
                tJsonLdapUser = this.connector.LdapAuthenticate(agentId, agentToken, userId, pwd);
            }
            catch (FIException)          //认证失败
            {

            }
            return tJsonLdapUser;
        }

        /// <summary>
        /// 用户搜索
        /// </summary>
        /// <param name="agentId">连接器代理ID</param>
        /// <param name="agentToken">连接器代理Token</param>
        /// <param name="username">搜索的关键字</param>
        /// <returns>返回相应的搜索结果</returns>
        public LdapUserInfo[] SearchLdapUsers(string agentId, string agentToken,string username)
        {
            LdapUserInfo[] tJsonLdapUser = null;
            try
            {
                // Any failure is rethrown as an FIException with the search-failed code and a
                // fixed message key, keeping the original as the inner exception.
                tJsonLdapUser = this.connector.SearchLdapUsers(agentId, agentToken, username);
            }
            catch(Exception ex)
            {
                throw new Zenlanix.FIException((uint)FICErrorCode.Fic_Error_DataProvider_SearchLdapUsersFailed, "VALRITRA_EXCEPTION_E0X65027018", ex);
            }
            return tJsonLdapUser;
        }

        /// <summary>
        /// 获取当前连接器中的所有表及视图对象
        /// </summary>
        /// <param name="info">连接器的代理信息</param>
        /// <returns>返回当前连接器中的表及视图对象</returns>
        public KeyValuePair<string, string>[] GetDataBaseTableAndView(AgentInfoStruct info)
        {
            // The client takes the token before the database ID, which differs from the field
            // order of AgentInfoStruct; no exception mapping is applied.
            return this.connector.GetDatabaseObjects(info.AgentIID, info.AgentToken, info.AgentDbIID);
        }

        /// <summary>
        /// 获取连接器中指定表或视图的所有字段
        /// </summary>
        /// <param name="info">连接器的代理信息</param>
        /// <param name="tableName">表名或视图名</param>
        /// <returns>返回指定表或视图的所有字段</returns>
        public DataTable GetTableAndViewFields(AgentInfoStruct info, string tableName)
        {
            // Uses the same argument order as GetDataBaseTableAndView, with the table or view name
            // last.
            return this.connector.GetSchemaTable(info.AgentIID, info.AgentToken, info.AgentDbIID, tableName);
        }

        /// <summary>
        /// 从连接器获取本机的Excel文件
        /// </summary>
        /// <param name="excelAgentIID">代理ID</param>
        /// <param name="excelAgentDBIID">代理数据库ID</param>
        /// <param name="excelAgentToken">代理token</param>
        /// <param name="fileName">文件名（带扩展名）</param>
        /// <returns>返回二进制的Excel文件</returns>
        public byte[] GetConnectorExcelFiles(string fileName, string excelAgentIID, string excelAgentDBIID, string excelAgentToken)
        {
            DateTime time;
            // fileName comes first in this method but last among the identifiers passed to
            // DownloadFile. The download time is discarded and only the file bytes are returned.
            DownloadFileResult result = this.connector.DownloadFile(excelAgentIID, excelAgentToken, excelAgentDBIID, fileName, false, out time);
            return result.Data;
        }

        /// <summary>
        /// 从连接器获取本机的Excel文件
        /// </summary>
        /// <param name="fileName">文件名（带扩展名）</param>
        /// <returns>返回二进制的Excel文件</returns>
        public byte[] GetConnectorExcelFiles(string fileName)
        {
            DateTime time;
            // Uses the Excel agent settings from FRSParam instead of values supplied by the
            // caller.
            DownloadFileResult result = this.connector.DownloadFile(FRSParam.ExcelAgentIID, FRSParam.ExcelAgentToken, FRSParam.ExcelAgentDBIID, fileName, false, out time);
            return result.Data;
        }

    }

    /// <summary>
    /// 表示连接器连接代理相关的信息
    /// </summary>
    public struct AgentInfoStruct
    {
        /// <summary>
        /// 获取或设置连接器的代理ID
        /// </summary>
        public string AgentIID { get; set; }

        /// <summary>
        /// 获取或设置连接器的代理数据库ID
        /// </summary>
        public string AgentDbIID { get; set; }

        /// <summary>
        /// 获取或设置连接器的代理token
        /// </summary>
        public string AgentToken { get; set; }

        /// <summary>
        /// 获取或设置连接器的代理数据库类型
        /// </summary>
        public AgentDataConnectionTypes AgentDbType { get; set; }
    }

    /// <summary>
    /// 表示连接器相关的信息及使用LDAP相关的代理
    /// </summary>
    public struct ConnectorConfigStruct
    {
        /// <summary>
        /// 获取或设置连接器服务器地址
        /// </summary>
        public string ConnectorServer { get; set; }

        /// <summary>
        /// 获取或设置连接器服务器token
        /// </summary>
        public string ConnectorToken { get; set; }

        /// <summary>
        /// 获取或设置LDAP的代理ID
        /// </summary>
        public string LdapAgentID { get; set; }

        /// <summary>
        /// 获取或设置LDAP的代理token
        /// </summary>
        public string LdapAgentToken { get; set; }
    }

}
