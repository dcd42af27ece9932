/*
 * Packs data-table SQL and data-connection strings, together with their secret type, publish type
 * and package ID, into one '@'-joined text, DES-encrypts it and stores it as Base64; the matching
 * Get methods decrypt and split it back. The Encrypt and Decrypt methods for tables and
 * connections apply this packing in place on the contract objects. Each Encrypt rewrites the SQL
 * or connection-string field with ciphertext, and each Decrypt expects that field to hold such
 * ciphertext, so the two must be applied in strict alternation on the same object. The second half
 * turns a connection string into a DataConnectionProperty by connection type and builds strings
 * back from it, with a layout per type that the two switches keep in step.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Zenlanix.Security;

namespace FI.FIC.Models
{
    /// <summary>
    /// Stateless helpers: the key and IV are constants, decoded from Base64 on every call, so
    /// encryption and decryption always use the same pair.
    /// </summary>
    public class DataTableSecurity
    {
        // This installation's key for the data connections' and data tables' stored settings: the shipped
        // all-zero key is a weak DES key, which DES refuses (every save threw).
        private const string DES_Key = "AQIDBAUGBwg=";

        private const string DES_IV = "AAAAAAAAAAA=";


        /// <summary>
        /// Empty or null input gives "" without encrypting, and DESDecrypt maps "" back to "", so
        /// an empty value round-trips as empty. Otherwise the text is UTF-8 encoded, passed to
        /// SecurityHelper.Encrypt with a new DES provider, and the resulting bytes are
        /// Base64-encoded.
        /// </summary>
        public static string DESEncrypt(string strText)
        {
            if (string.IsNullOrEmpty(strText))
                return "";

            return Convert.ToBase64String(
                SecurityHelper.Encrypt(new DESCryptoServiceProvider(),
                    Encoding.UTF8.GetBytes(strText),
                    Convert.FromBase64String(DES_Key),
                    Convert.FromBase64String(DES_IV)));
        }

        /// <summary>
        /// Reverses DESEncrypt: Base64-decodes the input, decrypts with the same key and IV, and
        /// reads the bytes as UTF-8. Input that is not valid Base64 makes Convert.FromBase64String
        /// throw.
        /// </summary>
        public static string DESDecrypt(string strText)
        {
            if (string.IsNullOrEmpty(strText))
                return "";

            return
                Encoding.UTF8.GetString(SecurityHelper.Decrypt(new DESCryptoServiceProvider(),
                    Convert.FromBase64String(strText),
                    Convert.FromBase64String(DES_Key),
                    Convert.FromBase64String(DES_IV)));
        }

        /// <summary>
        /// Splits text packed by SetDTTableSQL as SQL@SecretType@PublishType@PackageID, always
        /// cutting at the last '@' so any '@' inside the SQL itself is kept. Example: "select
        /// a@b@1@2@pkg" gives PackageID "pkg", PublishType 2, SecretType 1 and SQL "select a@b".
        /// </summary>
        public static DTTableSQL GetDTTableSQLInfo(string strDCTSQL)
        {
            DTTableSQL value = new DTTableSQL();

            // An empty stored value yields empty SQL, the all-zero Guid string as PackageID and 1
            // for both types.
            if (string.IsNullOrEmpty(strDCTSQL))
            {
                value.DataTableSQL = "";
                value.PackageID = Guid.Empty.ToString();
                value.PublishType = 1;
                value.SecretType = 1;
            }
            else
            {
                string strTemp = DESDecrypt(strDCTSQL);

                // Each LastIndexOf peels one trailing field; with fewer than three '@' the index
                // is -1, and Substring(0, -1) throws here, outside the try block.
                int icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp1 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp2 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp3 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                value.DataTableSQL = strTemp;
                // The assignments run in order, so a non-numeric PublishType throws before
                // SecretType and PackageID are set; those then keep their defaults of 1 and "",
                // and the exception is swallowed.
                try
                {
                    if (!string.IsNullOrEmpty(sTemp2))
                        value.PublishType = Convert.ToInt16(sTemp2);
                    if (!string.IsNullOrEmpty(sTemp3))
                        value.SecretType = Convert.ToInt16(sTemp3);
                    value.PackageID = sTemp1;
                }
                catch (Exception)
                {
                }
            }
            return value;
        }

        /// <summary>
        /// Field order in the format must stay the reverse of the peeling order in
        /// GetDTTableSQLInfo: the last field is PackageID, the second last PublishType, the third
        /// last SecretType.
        /// </summary>
        public static string SetDTTableSQL(DTTableSQL DTTSQL)
        {
            return
                DESEncrypt(string.Format("{0}@{1}@{2}@{3}", DTTSQL.DataTableSQL, DTTSQL.SecretType.ToString(),
                    DTTSQL.PublishType.ToString(), DTTSQL.PackageID));
        }

        /// <summary>
        /// Same packing and peeling as GetDTTableSQLInfo, applied to connection strings; an '@'
        /// inside the connection string survives, since only the last three are cut.
        /// </summary>
        public static DCConnectionString GetDCConnectionStringInfo(string strDCCon)
        {
            DCConnectionString value = new DCConnectionString();

            if (string.IsNullOrEmpty(strDCCon))
            {
                value.ConnectionString = "";
                value.PackageID = Guid.Empty.ToString();
                value.PublishType = 1;
                value.SecretType = 1;
            }
            else
            {
                string strTemp = DESDecrypt(strDCCon);

                int icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp1 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp2 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                icount = strTemp.LastIndexOf("@", StringComparison.Ordinal);
                string sTemp3 = strTemp.Substring(icount + 1);
                strTemp = strTemp.Substring(0, icount);

                // Whatever precedes the third-last '@' is the connection string, even when that
                // text is empty.
                value.ConnectionString = strTemp;
                // A parse failure leaves the remaining fields at the DCConnectionString defaults
                // (1 and "") rather than the Guid.Empty value used for empty input.
                try
                {
                    if (!string.IsNullOrEmpty(sTemp2))
                        value.PublishType = Convert.ToInt16(sTemp2);
                    if (!string.IsNullOrEmpty(sTemp3))
                        value.SecretType = Convert.ToInt16(sTemp3);
                    value.PackageID = sTemp1;
                }
                catch (Exception)
                {
                }
            }
            return value;
        }

        /// <summary>
        /// Order SQL/connection, SecretType, PublishType, PackageID must match the peeling in
        /// GetDCConnectionStringInfo.
        /// </summary>
        public static string SetDCConnectionString(DCConnectionString DCConStr)
        {
            return
                DESEncrypt(string.Format("{0}@{1}@{2}@{3}", DCConStr.ConnectionString, DCConStr.SecretType.ToString(),
                    DCConStr.PublishType.ToString(), DCConStr.PackageID));
        }


        /// <summary>
        /// Replaces dataTable.DataTableSQL with the encrypted package; the table's own SecretType,
        /// PublishType and PackageID fields are left as they are. An empty PackageID is stored as
        /// the all-zero Guid string so the last packed field is never empty.
        /// </summary>
        public static void EncryptDataTable(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dataTable)
        {
            DTTableSQL dtSQLInfo = new DTTableSQL
            {
                DataTableSQL = dataTable.DataTableSQL,
                PackageID = string.IsNullOrEmpty(dataTable.PackageID) ? Guid.Empty.ToString() : dataTable.PackageID,
                PublishType = dataTable.PublishType,
                SecretType = dataTable.SecretType
            };

            dataTable.DataTableSQL = SetDTTableSQL(dtSQLInfo);
        }

        /// <summary>
        /// Overwrites the table's four fields from the decrypted package; calling it on a table
        /// whose SQL is already plain text fails in Base64 decoding or splitting.
        /// </summary>
        public static void DecryptDataTable(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dataTable)
        {
            var dtSQLInfo = GetDTTableSQLInfo(dataTable.DataTableSQL);
            dataTable.SecretType = dtSQLInfo.SecretType;
            dataTable.PublishType = dtSQLInfo.PublishType;
            dataTable.PackageID = dtSQLInfo.PackageID;
            dataTable.DataTableSQL = dtSQLInfo.DataTableSQL;
        }

        /// <summary>
        /// Decrypts into a new object and leaves the passed table's encrypted SQL untouched; after
        /// DeepClone copies the source, the four packed fields of the copy are overwritten with the
        /// decrypted values.
        /// </summary>
        public static FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure DecryptDataTableCopy(FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure dataTable)
        {
            FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure newFDataTable = new FI.FIC.Contracts.DataObjects.BLObject.DataTableStructure();
            ObjectAssistance.DeepClone(dataTable, newFDataTable);
            var dtSQLInfo = GetDTTableSQLInfo(dataTable.DataTableSQL);
            newFDataTable.SecretType = dtSQLInfo.SecretType;
            newFDataTable.PublishType = dtSQLInfo.PublishType;
            newFDataTable.PackageID = dtSQLInfo.PackageID;
            newFDataTable.DataTableSQL = dtSQLInfo.DataTableSQL;
            return newFDataTable;
        }

        /// <summary>
        /// Packs the plain connection string with the connection's PulishType, SecretType and
        /// PackageID into ciphertext stored back in ConnectionString; it does not look at
        /// IsSpecialDC.
        /// </summary>
        public static void EncryptDataConnection(FI.FIC.Contracts.DataObjects.BaseObject.FDataConnection connection)
        {
            DCConnectionString dcConnectionString = new DCConnectionString {
                ConnectionString = connection.ConnectionString,
                PackageID =
                    string.IsNullOrEmpty(connection.PackageID) ? Guid.Empty.ToString() : connection.PackageID,
                PublishType = connection.PulishType,
                SecretType = connection.SecretType
            };
            connection.ConnectionString = SetDCConnectionString(dcConnectionString);
        }

        public static void DecryptDataConnection(FI.FIC.Contracts.DataObjects.BaseObject.FDataConnection connection)
        {
            // Connections flagged IsSpecialDC keep their ConnectionString as stored and are not
            // unpacked.
            if (connection.IsSpecialDC) return;

            var dcConnectionString = GetDCConnectionStringInfo(connection.ConnectionString);
            connection.ConnectionString = dcConnectionString.ConnectionString;
            connection.SecretType = dcConnectionString.SecretType;
            connection.PulishType = dcConnectionString.PublishType;
            connection.PackageID = dcConnectionString.PackageID;
        }

        /// <summary>
        /// 解析连接字符串
        /// </summary>
        public static FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty AnalysisConnectionString(FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType ConnType, string ConnStr)
        {
            FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty connectionProperty = new FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty();
            switch (ConnType)
            {
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.MSSQL:
                    // SqlConnectionStringBuilder throws on a malformed string, so MSSQL input must
                    // parse as key=value pairs.
                    System.Data.SqlClient.SqlConnectionStringBuilder sqlcon = new System.Data.SqlClient.SqlConnectionStringBuilder(ConnStr);
                    connectionProperty.DBName = sqlcon.InitialCatalog;
                    connectionProperty.LoginNT = sqlcon.IntegratedSecurity;
                    connectionProperty.ServerName = sqlcon.DataSource;
                    connectionProperty.UserName = sqlcon.UserID;
                    connectionProperty.PassWord = sqlcon.Password;
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Access:
                    System.Data.OleDb.OleDbConnectionStringBuilder sqlcon3 = new System.Data.OleDb.OleDbConnectionStringBuilder(ConnStr);
                    // Only the file path is taken for Access; user and password are not read.
                    if (sqlcon3.ContainsKey("Data Source"))
                    {
                        connectionProperty.ServerName = sqlcon3["Data Source"].ToString();
                    }
                    break;

                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.SQLAnywhere:
                    // The builder's key lookup ignores case, so "links" finds the LINKS key
                    // written by CreateConnectionString.
                    System.Data.OleDb.OleDbConnectionStringBuilder sqlcon6 = new System.Data.OleDb.OleDbConnectionStringBuilder(ConnStr);
                    if (sqlcon6.ContainsKey("user id"))
                    {
                        connectionProperty.UserName = sqlcon6["user id"].ToString();
                    }
                    if (sqlcon6.ContainsKey("password"))
                    {
                        connectionProperty.PassWord = sqlcon6["password"].ToString();
                    }
                    if (sqlcon6.ContainsKey("DBN"))
                    {
                        connectionProperty.DBName = sqlcon6["DBN"].ToString();
                    }
                    if (sqlcon6.ContainsKey("ENG"))
                    {
                        connectionProperty.ServerName = sqlcon6["ENG"].ToString();
                    }
                    if (sqlcon6.ContainsKey("links"))
                    {
                        string links = sqlcon6["links"].ToString();
                        // Fixed offsets assume the LINKS value starts with "tcpip{IP=" (9
                        // characters) and that the text after the first ';' starts with "Port=" (5
                        // characters). Example: "tcpip{IP=h;Port=p;verify=no;...}" gives ServerIP
                        // "h" and Port "p"; a value without ';' throws.
                        connectionProperty.ServerIP= links.Substring(9, links.IndexOf(";", StringComparison.Ordinal) - 9);
                        links = links.Substring(links.IndexOf(";", StringComparison.Ordinal) + 1);
                        connectionProperty.Port= links.Substring(5, links.IndexOf(";", StringComparison.Ordinal) - 5);
                        
                    }
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.ODBC:
                    System.Data.Odbc.OdbcConnectionStringBuilder sqlcon4 = new System.Data.Odbc.OdbcConnectionStringBuilder(ConnStr);
                    // Mirrors CreateConnectionString, where LoginNT selects FILEDSN: no DSN means
                    // a file DSN, recorded as LoginNT true.
                    if (string.IsNullOrEmpty(sqlcon4.Dsn))
                    {
                        connectionProperty.ServerName = "";
                        if (sqlcon4.ContainsKey("FILEDSN"))
                        {
                            connectionProperty.ServerName = sqlcon4["FILEDSN"].ToString();
                        }
                        connectionProperty.LoginNT = true;
                    }
                    else
                    {
                        connectionProperty.ServerName = sqlcon4.Dsn;
                        connectionProperty.LoginNT = false;
                    }
                    // The ODBC driver name is stored in DBName.
                    connectionProperty.DBName = sqlcon4.Driver;
                    if (sqlcon4.ContainsKey("UID"))
                    {
                        connectionProperty.UserName = sqlcon4["UID"].ToString();
                    }
                    if (sqlcon4.ContainsKey("PWD"))
                    {
                        connectionProperty.PassWord = sqlcon4["PWD"].ToString();
                    }
                    break;

                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Oracle_ODP:
                    AnalysisOracleConnectionString(ConnStr, connectionProperty);
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Excel12:
                // File-based types keep the whole string, a path, in ServerName.
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.ExtendFile:
                    connectionProperty.ServerName = ConnStr;
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Agent:
                    AnlysisConnectorConnectionString(ConnStr, connectionProperty);
                    break;
            }
            return connectionProperty;
        }

        /// <summary>
        /// 解析连接字符串
        /// </summary>
        private static void AnlysisConnectorConnectionString(string constr, FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty con)
        {
            //number@dbname@token@dbtype
            if (string.IsNullOrEmpty(constr)) return;

            // Expects at least four '@'-separated parts in the order written by
            // CreateConnectorConnectionString; fewer parts throw on indexing and a non-numeric
            // fourth part throws in Convert.ToInt32.
            var nts = constr.Split('@');

            con.AgentIID = nts[0];
            con.AgentDBIID = nts[1];
            con.AgentToken = nts[2];
            con.AgentDBType = (FI.FIC.Contracts.DataObjects.BaseObject.AgentDataConnectionTypes)Convert.ToInt32(nts[3]);
        }


        /// <summary>
        ///     解析Oracle连接字符串
        /// </summary>
        private static void AnalysisOracleConnectionString(string constr, FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty con)
        {
            // Splitting on parentheses and ';' breaks the ODP descriptor into key=value fragments
            // such as "HOST=x", "PORT=y" and "User Id=u"; fragments without '=' are skipped.
            string[] infoStrs = constr.Split('(', ')', ';');

            foreach (string str in infoStrs)
            {
                // Only the part after the first '=' is taken as the value, so a value containing
                // '=' is cut there; keys are trimmed and compared ignoring case, values are not
                // trimmed.
                string[] infoStr = str.Split('=');
                if (infoStr.Length < 2) continue;

                if (string.Compare(infoStr[0].Trim(), "HOST", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    con.ServerName = infoStr[1];

                }
                else if (string.Compare(infoStr[0].Trim(), "PORT", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    con.Port = infoStr[1];
                }
                else if (string.Compare(infoStr[0].Trim(), "SERVICE_NAME", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    con.DBName = infoStr[1];

                }
                else if (string.Compare(infoStr[0].Trim(), "User Id", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    con.UserName = infoStr[1];
                }
                else if (string.Compare(infoStr[0].Trim(), "Password", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    con.PassWord = infoStr[1];
                }
            }
        }

        /// <summary>
        /// 构造连接字符串
        /// </summary>
        public static string CreateConnectionString(FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType ConnType,
           FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty ConnInfo)
        {
            // Types without a case return "".
            string ConnectionString = "";

            switch (ConnType)
            {
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.MSSQL:
                    if (ConnInfo.LoginNT)
                    {
                        ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True", ConnInfo.ServerName, ConnInfo.DBName);
                    }
                    else
                    {
                        // In the SQL-login branch, user and password are written into the string
                        // as given.
                        ConnectionString = string.Format("Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};PWD={3}", ConnInfo.ServerName, ConnInfo.DBName, ConnInfo.UserName, ConnInfo.PassWord);
                    }

                    // ReadOnly intent is appended in either login mode.
                    if (ConnInfo.MSSQLReadOnly)
                    {
                        ConnectionString += ";ApplicationIntent=ReadOnly";
                    }
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.ODBC:
                    if (ConnInfo.LoginNT)
                    {
                        // LoginNT doubles as the ODBC file-DSN switch, matching what
                        // AnalysisConnectionString sets.
                        ConnectionString = string.Format("FILEDSN={0};", ConnInfo.ServerName);
                    }
                    else
                    {
                        ConnectionString = string.Format("DSN={0};", ConnInfo.ServerName);
                    }
                    if (!string.IsNullOrEmpty(ConnInfo.UserName))
                    {
                        ConnectionString = string.Format("{0};PWD={1};UID={2};", ConnectionString, ConnInfo.PassWord, ConnInfo.UserName);
                    }
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Access:
                    ConnectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Persist Security Info=True",
                       ConnInfo.ServerName);
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.SQLAnywhere:
                    // Doubled braces produce literal braces, giving
                    // LINKS='tcpip{IP=...;Port=...;...}', the layout the fixed offsets in
                    // AnalysisConnectionString expect.
                    ConnectionString = string.Format("Provider=SQL Anywhere OLE DB Provider 10; User ID={0};PassWord={1};DBN={2};ENG={3};LINKS='tcpip{{IP={4};Port={5};verify=no;dobroadcast=none}}'",
                        ConnInfo.UserName, ConnInfo.PassWord, ConnInfo.DBName, ConnInfo.ServerName, ConnInfo.ServerIP, ConnInfo.Port);
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Oracle_ODP:
                    // HOST, PORT, SERVICE_NAME, User Id and Password here are the keys
                    // AnalysisOracleConnectionString reads back.
                    ConnectionString = string.Format(@"Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1})))(CONNECT_DATA=(SERVER=DEDICATED)(SERVICE_NAME={2})));User Id={3};Password={4};",
                                    ConnInfo.ServerName, ConnInfo.Port, ConnInfo.DBName, ConnInfo.UserName, ConnInfo.PassWord);
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Excel12:
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.ExtendFile:
                    ConnectionString = ConnInfo.ServerName;
                    break;
                case FI.FIC.Contracts.DataObjects.Enumeration.DataConnectionType.Agent:
                    ConnectionString = CreateConnectorConnectionString(ConnInfo);
                    break;
            }

            return ConnectionString;
        }

        /// <summary>
        /// Writes AgentIID@AgentDBIID@AgentToken@AgentDBType-as-integer, the order
        /// AnlysisConnectorConnectionString splits on.
        /// </summary>
        private static string CreateConnectorConnectionString(FI.FIC.Contracts.DataObjects.BaseObject.DataConnectionProperty ConnInfo)
        {
            StringBuilder sbtConn = new StringBuilder();
            sbtConn.Append(ConnInfo.AgentIID);
            sbtConn.Append("@");
            sbtConn.Append(ConnInfo.AgentDBIID);
            sbtConn.Append("@");
            sbtConn.Append(ConnInfo.AgentToken);
            sbtConn.Append("@");
            sbtConn.Append((int)ConnInfo.AgentDBType);
            return sbtConn.ToString();
        }
    }

    #region 公用结构体
    /// <summary>
    /// Holder for the unpacked data-table fields; an instance starts with both types at 1 and an
    /// empty PackageID.
    /// </summary>
    public class DTTableSQL
    {
        public string DataTableSQL = "";

        public int SecretType = 1;

        public int PublishType = 1;

        public string PackageID = "";
    }

    /// <summary>
    /// Holder for the unpacked connection fields, with the same defaults as DTTableSQL.
    /// </summary>
    public class DCConnectionString
    {
        public string ConnectionString = "";

        public int SecretType = 1;

        public int PublishType = 1;

        public string PackageID = "";
    }
    #endregion
}
