/*
 * Reads SharePoint sites, lists, list schemas and list data through client classes that take an
 * OAuth access token, and manages that token. GetSharePointInfoFromConnectionString builds the
 * connection info: tenant, client and secret come from an '@'-separated connection string, and the
 * token is parsed from the connection. An expired token is refreshed and written back to the data
 * connection. The site, list, schema and data calls then read the access token from that info.
 * GetSharePointTokenCode and GetSharePointToken drive a credential service's authorization-code
 * flow: first a request URL, then polling until the token request is no longer pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Newtonsoft.Json;
using FI.FIC.Contracts.DataObjects.BaseObject;

namespace FI.FIC.DataProviders.Manager
{
    /// <summary>
    /// SharePoint連結物件
    /// </summary>
    public struct SharePointInfoStruct
    {
        /// <summary>
        /// 租戶號碼
        /// </summary>
        public string TENANTID { get; set; }
        /// <summary>
        /// 應用程式號碼
        /// </summary>
        public string CLIENTID { get; set; }
        /// <summary>
        /// 秘密鍵
        /// </summary>
        public string SECRET { get; set; }


        /// <summary>
        /// 登入號碼
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// 登入資訊物件
        /// </summary>
        public OAuthToken OAuthToken { get; set; }
    }

    [Serializable]
    /// <summary>
    /// SharePoint Site連結物件
    /// </summary>
    public class SharePointSiteInfo
    {

    }

    /// <summary>
    /// SharePoint連結管理物件
    /// </summary>
    public class SharePointManager
    {
        /// <summary>
        /// 建構子
        /// </summary>
        public SharePointManager()
        {
        }


        /// <summary>
        /// 取得"MicrosoftGraph.Sites.SiteInfo"物件列表
        /// </summary>
        /// <param name="sp">MicrosoftGraph.SharePoint連結物件</param>
        /// <returns>回傳取得的SiteInfo物件</returns>
        public List<SiteInfo> GetSiteInfos(SharePointInfoStruct sp)
        {
            // The root site comes first, then public group team sites; either may be absent
            // without failing the call.
            var ret = new List<SiteInfo>();

            // sp.OAuthToken must be set: GetSharePointInfoFromConnectionString leaves it null when
            // the connection has no SharePointToken, and reading AccessToken from null throws.
            var siteClient = new SiteClient(sp.OAuthToken.AccessToken);
            var rootSite = siteClient.GetRootSite();

            if (rootSite != null)
            {
                ret.Add(rootSite);
            }

            var sites = siteClient.GetPublicGroupTeamSites();

            if (sites != null && sites.Count() > 0)
            {
                ret.AddRange(sites);
            }

            return ret;
        }

        /// <summary>
        /// 取得"Sites.ListInfo"物件列表
        /// </summary>
        /// <param name="siteID">Site號碼</param>
        /// <param name="sp">MicrosoftGraph.SharePoint連結物件</param>
        /// <returns>回傳取得的ListInfo物件</returns>
        public List<ListInfo> GetListInfos(string siteID, SharePointInfoStruct sp)
        {
            var siteClient = new SiteClient(sp.OAuthToken.AccessToken);
            var lists = siteClient.GetGenericLists(siteID, false);
            return lists.ToList();
        }

        /// <summary>
        /// 取得"Schema"結構
        /// </summary>
        /// <param name="siteID">Site號碼</param>
        /// <param name="listID">List號碼</param>
        /// <param name="sp">MicrosoftGraph.SharePoint連結物件</param>
        /// <returns>回傳取得的"Schema"結構物件</returns>
        public DataTable GetSchemaTable(string siteID, string listID, SharePointInfoStruct sp)
        {
            var listClient = new ListClient(sp.OAuthToken.AccessToken);
            var columnTypeTable = CreateSchemaTable();
            var listInfo = listClient.GetCustomerListInfo(siteID, listID);
            // A missing list, or one with no columns, yields an empty schema table that has only
            // the column definitions.
            if (listInfo != null && listInfo.Columns.Length > 0)
            {
                foreach (var item in listInfo.Columns)
                {
                    DataRow dr = columnTypeTable.NewRow();
                    // ColumnName holds the display name and ColumnID the internal name, matching
                    // GetSharePointData, which renames data columns to their display names.
                    dr["ColumnName"] = item.DisplayName;
                    dr["ColumnID"] = item.Name;
                    // Stores the type's full name, for example "System.Decimal" for a number
                    // column.
                    dr["DataType"] = GetColumnType(item).ToString();
                    // Every column gets the same size, precision, scale and nullability whatever
                    // its type, stored as strings because every schema column is typed string.
                    dr["ColumnSize"] = 4000;
                    dr["NumericPrecision"] = -1;
                    dr["NumericScale"] = 6;
                    dr["AllowDBNull"] = false;
                    columnTypeTable.Rows.Add(dr);
                }
            }

            return columnTypeTable;
        }

        /// <summary>
        /// 取得 <see cref="ColumnInfo"/> 的類別。
        /// </summary>
        /// <param name="columnType">欄位類型物件</param>
        /// <returns>回傳取得的欄位物件</returns>
        private Type GetColumnType(ColumnInfo columnType)
        {
            // Checks run in order boolean, date-time, number, so a column flagged as more than one
            // takes the first match; all other columns map to string.
            if (columnType.IsBoolean)
                return typeof(bool);

            if (columnType.IsDataTime)
                return typeof(DateTime);

            if (columnType.IsNumber)
                return typeof(decimal);

            return typeof(string);
        }



        /// <summary>
        /// 建立"Schema"結構
        /// </summary>
        /// <returns>回傳"Schema"結構物件</returns>
        private DataTable CreateSchemaTable()
        {
            return new DataTable()
            {
                Columns =
                {
                    { "ColumnName", typeof(string) },
                    { "ColumnID", typeof(string) },
                    { "DataType", typeof(string) },
                    { "ColumnSize", typeof(string) },
                    { "NumericPrecision", typeof(string) },
                    { "NumericScale", typeof(string) },
                    { "AllowDBNull", typeof(string) },

                }
            };
        }

        /// <summary>
        /// 取得SharePoint中繼資料
        /// </summary>
        /// <param name="siteID">SiteID號碼</param>
        /// <param name="listID">ListID號碼</param>
        /// <param name="sp">SharePoint連結物件</param>
        /// <returns>回傳取得的中繼資料</returns>
        public DataTable GetSharePointData(string siteID, string listID, SharePointInfoStruct sp)
        {
            var listClient = new ListClient(sp.OAuthToken.AccessToken);
            var data = listClient.GetCustomerListData(siteID, listID);
            var listInfo = data.Item1;
            var dataTable = data.Item2;

            // Each data column whose name equals a list column's internal name is renamed to that
            // column's display name. Columns with no match keep their names. A display name
            // already used by another column makes the rename throw DuplicateNameException.
            foreach (ColumnInfo columnInfo in listInfo.Columns)
            {
                string columnName = columnInfo.Name;
                string displayName = columnInfo.DisplayName;
                foreach (DataColumn dataColumn in dataTable.Columns)
                {
                    if (dataColumn.ColumnName.Equals(columnName))
                    {
                        dataColumn.ColumnName = displayName;
                        break;
                    }
                }
            }

            return dataTable;
        }

        /// <summary>
        /// 透過連結字串取得SharePoint連結物件
        /// </summary>
        /// <param name="conn">資料連結物件</param>
        /// <returns>回傳取得的SharePoint連結物件</returns>
        public SharePointInfoStruct GetSharePointInfoFromConnectionString(FDataConnection conn)
        {
            // This sets the allowed protocols for the whole process, not just for this call.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            SharePointInfoStruct ret = default(SharePointInfoStruct);

            if (!string.IsNullOrEmpty(conn.ConnectionString))
            {
                // Expects "tenant@client@secret". Empty segments are dropped, so fewer than three
                // segments make the indexing throw.
                var li = conn.ConnectionString.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
                ret.TENANTID = li[0];
                ret.CLIENTID = li[1];
                ret.SECRET = li[2];
            }

            if (!string.IsNullOrEmpty(conn.SharePointToken))
            {
                ret.OAuthToken = OAuthToken.Parse(conn.SharePointToken);

                // An expired token is replaced by a refreshed one, which UpdateSharePointToken
                // also saves. If the refresh yields nothing, OAuthToken becomes null.
                if (ret.OAuthToken.ExpirationTime <= DateTime.UtcNow)
                {
                    ret.OAuthToken = UpdateSharePointToken(conn.IID, ret, ret.OAuthToken.RefreshToken);
                }
            }


            return ret;
        }

        /// <summary>
        /// 更新SharePoint的驗證權杖 (OAuth 2.0 Access Token)
        /// </summary>
        /// <param name="dcIID">連線號碼</param>
        /// <param name="info">SharePoint連線物件</param>
        /// <param name="refreshToken">更新密碼</param>
        /// <returns>回傳取得的OAuth權限物件</returns>
        public OAuthToken UpdateSharePointToken(string dcIID, SharePointInfoStruct info, string refreshToken)
        {
            var msidpClient = new MSIDPClient(info.TENANTID, info.CLIENTID);
            var oAuthToken = msidpClient.RefreshAccessToken(info.SECRET, refreshToken); //TokenRequestResult

            // On success, the new token's raw text is written back to the data connection
            // identified by dcIID, so later loads parse a current token. On a null result nothing
            // is stored.
            if (oAuthToken != null)
            {
                FIC.Models.DataConnectionManager.UpdateDataConnectionSharePointToken(dcIID, oAuthToken.Token.RawText);
                return oAuthToken.Token;
            }

            return null;
        }


        /// <summary>
        /// 取得登入金鑰 (OAuth 2.0 Access Token)
        /// </summary>
        /// <param name="code">代碼</param>
        /// <returns>回傳取得的登入金鑰</returns>
        public string GetSharePointToken(string code)
        {
            // A null service address returns null, while a missing token result returns an empty
            // string, so callers can tell the two cases apart.
            var ret = FICParams.ForesightCredentialServiceAddress;

            if (ret != null)
            {
                var credentialServiceAuthProvider = new AzureAuthProvider(ret);
                var ret2 = credentialServiceAuthProvider.GetTokenRequestResult(code);

                if (ret2 != null)
                {
                    // Polls once a second with no limit while the status is Pending, and the
                    // calling thread stays blocked for the whole wait.
                    while (ret2.Status == AuthorizationCodeRequestStatus.Pending)
                    {
                        System.Threading.Thread.Sleep(1000);

                        ret2 = credentialServiceAuthProvider.GetTokenRequestResult(code);
                    }

                    // The final result is serialized whatever its non-pending status is.
                    return JsonConvert.SerializeObject(ret2);

                }

                return "";

            }

            return null;
        }

        /// <summary>
        /// 透過Foresight.Service.Credential.Azure.AzureAuthProvider取得登入網址
        /// </summary>
        /// <param name="tenantId">租戶號碼</param>
        /// <param name="clientId">應用程式號碼</param>
        /// <param name="secret">秘密鍵</param>
        /// <param name="url">網址</param>
        /// <returns>回傳取得的登入網址</returns>
        public string GetSharePointTokenCode(string tenantId, string clientId, string secret, string url)
        {
            var ret = FICParams.ForesightCredentialServiceAddress;
            if (ret != null)
            {
                // Returns the request URL result serialized to JSON. The offline_access scope asks
                // for a refresh token, the kind UpdateSharePointToken later uses.
                return JsonConvert.SerializeObject
                    (
                        new AzureAuthProvider(ret).CreateAuthcodeRequestUrl
                        (
                            tenantId,
                            clientId,
                            secret,
                            url,
                            new string[] { "openid", "profile", "offline_access", "User.Read", "email", "Sites.Read.All", "Group.Read.All" }
                        )
                    );
            }
            // Reached only when no credential service address is configured.
            return null;
        }
    }
}
