/*
 * Builds an HTML summary page for one piece of equipment found by its PIN. The vhStock query is
 * sent through a connector agent named in the EQUIPRDB data connection, and the first row it
 * returns fills an EquipBaseInfo. Warranty rows read from the IATC SQL connection are then added
 * as a nested table. Server info and both connection strings are built lazily into static fields
 * under locks and shared by every instance. ClientContext can be set only once per instance, and
 * CurrentUserID, which the scan log and the lookup gate both read, depends on it. Resource blobs
 * such as the login logo and its SHA-1 hash are served too.
 */
namespace FI.FIC.EquipService
{
    using FI.FIC;
    using FI.FIC.DataProviders.Manager;
    using FI.FIC.Models;
    using Zenlanix;
    using Zenlanix.Data;
    using System;
    using System.Data;
    using System.Net;
    using System.Security;
    using System.Security.Cryptography;

    internal class FIEquipService
    {
        /// <summary>
        /// The "?" marks where the PIN goes. The outer query groups the rows produced by the
        /// warranty left join back into one row per stock record, and LIST joins each warranty's
        /// code, start and end date with line feeds.
        /// </summary>
        private const string VHSTOCK = "\r\nSelect \tSUB.PIN,SUB.STOCK#,SUB.REG#,SUB.MAKE,SUB.MODEL,SUB.SOLD_TO,SUB.AMOUNT_PAID_VALUE,SUB.SALESDATE ,SUB.MODEL_YEAR,SUB.BUILD_CODES,LIST(SUB.code+' '+SUB.sd+' '+SUB.Ed,CHAR(10)) as 'WARRANTY_TYPE'\r\n   From\r\n(\r\n\tSELECT Distinct VhStock.Vin_No as PIN,\r\n\t\tVhStock.NO as 'STOCK#',\r\n\t\tVhStock.REGNO AS 'REG#',\r\n\t\tVhStock.MAKE, \r\n\t\tVhStock.MODEL,\r\n\t\tisnull((Select CASE \r\n                      \tWHEN  isnull(c.company_name,'') <> '' THEN c.company_name\r\n\t\tELSE c.name + ' ' + c.surname  \r\n                    \tEND from contact c where VHStock.OWNER = c.contact_code), case VhStock.USAGE\r\n \t\t  \t\t\t\t\t\t\twhen 'D' then 'Demo'\r\n   \t\t\t\t\t\t\t\t\twhen 'O' then 'On-Hold'\r\n  \t\t\t\t\t\t\t\t\t when 'L' then 'On-Loan'\r\n \t\t\t\t\t\t\t\t\t when 'R' then 'Rental'\r\n  \t\t\t\t\t\t\t\t\t when 'G' then 'Sold not Invoiced'\r\n   \t\t\t\t\t\t\t\t\twhen 'A' then 'Asset'\r\n   \t\t\t\t\t\t\t\t\twhen 'I' then 'Invoiced'\r\n   \t\t\t\t\t\t\t\t\twhen 'S' then 'Stock'\r\n   \t\t\t\t\t\t\t\t\tElse if VhStock.Stock_Status = 'P' then 'Pending' else 'In-Stock' endif\r\n\t\t\t\t\t\t\t\t\tend) as 'SOLD_TO',\r\n\t\tVHSTOCK.sales_value as 'AMOUNT_PAID_VALUE',\r\n\t\tCAST(VHStock.SALESDATE as Date) as SALESDATE ,\r\n\t\tVhStock.Year_Manuf AS 'MODEL_YEAR',\r\n\t\t(Select list(Code+' '+Description,char(10)) from vhstockaccess Where trim(description) <> '.' group by stock_no having VhStock.NO = VhStockAccess.Stock_No order by stock_no) as 'BUILD_CODES',\r\n\t\tW.code,\r\n\t\tw.sd,\r\n\t\tw.Ed\r\n\r\n\tFROM VhStock\r\n\r\n\t\r\n\tLeft Join (Select\r\n\t\tw.stock_no,\r\n\t\tltrim(rtrim((Select tc_description from codtyp where w.Code = code and type = 'wt'))) as code\r\n\t\t,CONVERT(varchar(10),w.Start_date,101) as sd\r\n\t\t,CONVERT(varchar(10),w.Ex_date,101) as ed\r\n\r\n\t\tFROM wkwarfl w \r\n\t\r\n\t\t) W\r\n \ton w.stock_no = VhStock.no\r\n)SUB\r\n\r\nWhere SUB.PIN = ?\r\n\r\nGroup By SUB.PIN,\r\n\tSUB.STOCK#,\r\n\tSUB.REG#,\r\n\tSUB.MAKE, \r\n\tSUB.MODEL,\r\n\tSUB.SOLD_TO,\r\n\tSUB.AMOUNT_PAID_VALUE,\r\n\tSUB.SALESDATE ,\r\n\tSUB.MODEL_YEAR,\r\n\tSUB.BUILD_CODES";
        /// <summary>
        /// This is the query GetEquipBaseInfoBySerialNumber runs. Its "?" is replaced by plain text
        /// substitution, so it must stay the only question mark in the string. AMOUNT_PAID_VALUE
        /// adds the summed sale values of the stock accessories to the sales value. COST sums the
        /// unit's own cost columns plus those of any stock whose attached_to points at this unit,
        /// with nulls counted as 0. Warranty codes that contain "Default" are blanked along with
        /// their dates.
        /// </summary>
        private const string vhStock = " \r\nSelect \tSUB.PIN,\r\n\tSUB.STOCK#,\r\n\tSUB.REG#,\r\n\tSUB.MAKE, \r\n\tSUB.MODEL,\r\n\tSUB.SOLD_TO AS 'SOLD_TO_STATUS',\r\n\tSUB.AMOUNT_PAID_VALUE + SUB.option_value as 'AMOUNT_PAID_VALUE',\r\n\tSUB.COST,\r\n\tSUB.SALESDATE ,\r\n\tSUB.MODEL_YEAR,\r\n\tSUB.BUILD_CODES,\r\n\tLIST(SUB.code+' '+SUB.sd+' '+SUB.Ed,CHAR(10)) as 'WARRANTY_TYPE_START_EXPIRATION'\r\n\r\nFrom\r\n(\r\n\tSELECT Distinct VhStock.Vin_No as PIN,\r\n\t\tVhStock.NO as 'STOCK#',\r\n\t\tVhStock.REGNO AS 'REG#',\r\n\t\tVhStock.MAKE, \r\n\t\tVhStock.MODEL,\r\n\t\tisnull((Select CASE \r\n                      \tWHEN  isnull(c.company_name,'') <> '' THEN c.company_name\r\n\t\tELSE c.name + ' ' + c.surname  \r\n                    \tEND from contact c where VHStock.OWNER = c.contact_code), case VhStock.USAGE\r\n \t\t  \t\t\t\t\t\t\twhen 'D' then 'Demo'\r\n   \t\t\t\t\t\t\t\t\twhen 'O' then 'On-Hold'\r\n  \t\t\t\t\t\t\t\t\t when 'L' then 'On-Loan'\r\n \t\t\t\t\t\t\t\t\t when 'R' then 'Rental'\r\n  \t\t\t\t\t\t\t\t\t when 'G' then 'Sold not Invoiced'\r\n   \t\t\t\t\t\t\t\t\twhen 'A' then 'Asset'\r\n   \t\t\t\t\t\t\t\t\twhen 'I' then 'Invoiced'\r\n   \t\t\t\t\t\t\t\t\twhen 'S' then 'Stock'\r\n   \t\t\t\t\t\t\t\t\tElse if VhStock.Stock_Status = 'P' then 'Pending' else 'In-Stock' endif\r\n\t\t\t\t\t\t\t\t\tend) as 'SOLD_TO',\r\n\t\tVHSTOCK.sales_value as 'AMOUNT_PAID_VALUE',\r\n\t\tOption_Value = isnull((Select SUM(sale_value) as Option_Value  from vhstockaccess a where a.stock_no = vhstock.no),0) ,\r\nCost = /*Unit_Cost*/ isnull(VhStock.wholesale,0) +\r\n            isnull(VhStock.retail,0) +\r\n            isnull(VhStock.predel_cost,0) +\r\n            isnull(VhStock.repair_cost,0) +\r\n            isnull(VhStock.rego_fees,0) +\r\n            isnull(VhStock.lot_fees,0) +\r\n            isnull(VhStock.transfer_fees,0) +\r\n            isnull(VhStock.other_cost,0) + \r\n/*Option_cost*/ isnull(VhStock.option_cost,0) + \r\n/*Other_Add_Ons_cost*/ isnull(VhStock.access_cost,0) +\r\n            isnull(VhStock.paint_cost,0) +\r\n            isnull(VhStock.trim_cost,0) +  \r\n            isnull(VhStock.charge_cost,0) +   \r\n            isnull(VhStock.after_market_cost,0) +\r\n/*attachment_cost*/ isnull( (select sum(isnull(vhs1.wholesale,0) +\r\n            isnull(vhs1.retail,0) +\r\n            isnull(vhs1.predel_cost,0) +\r\n            isnull(vhs1.repair_cost,0) +\r\n            isnull(vhs1.access_cost,0) +\r\n            isnull(vhs1.rego_fees,0) +\r\n            isnull(vhs1.lot_fees,0) +\r\n            isnull(vhs1.transfer_fees,0) +\r\n            isnull(vhs1.other_cost,0) +\r\n            isnull(vhs1.option_cost,0) +   \r\n            isnull(vhs1.paint_cost,0) +\r\n            isnull(vhs1.trim_cost,0) +  \r\n            isnull(vhs1.charge_cost,0) +   \r\n            isnull(vhs1.after_market_cost,0))\r\n            FROM vhstock vhs1\r\n            WHERE vhs1.attached_to = VhStock.no), 0),\r\n\t\tCAST(VHStock.SALESDATE as Date) as SALESDATE ,\r\n\t\tVhStock.Year_Manuf AS 'MODEL_YEAR',\r\n\t\t(Select list(Code+' '+Description,char(10)) from vhstockaccess Where trim(description) <> '.' group by stock_no having VhStock.NO = VhStockAccess.Stock_No order by stock_no) as 'BUILD_CODES',\r\n\t\tcase when W.code like '%Default%'  then ' ' Else W.code end as Code,\r\n\t\tcase when W.code like '%Default%'  then ' ' Else w.sd end as sd,\r\n\t\tcase when W.code like '%Default%'  then ' ' Else w.ed end as ed\r\n\r\n\tFROM VhStock\r\n\r\n\t\r\n\tLeft Join (Select\r\n\t\tw.stock_no,\r\n\t\tltrim(rtrim((Select tc_description from codtyp where w.Code = code and type = 'wt'))) as code\r\n\t\t,CONVERT(varchar(10),w.Start_date,101) as sd\r\n\t\t,CONVERT(varchar(10),w.Ex_date,101) as ed\r\n\r\n\t\tFROM wkwarfl w \r\n\t\r\n\t\t) W\r\n \ton w.stock_no = VhStock.no\r\n)SUB\r\n\r\nWhere SUB.PIN = ?\r\n\r\nGroup By SUB.PIN,\r\n\tSUB.STOCK#,\r\n\tSUB.REG#,\r\n\tSUB.MAKE, \r\n\tSUB.MODEL,\r\n\tSUB.SOLD_TO,\r\n\tSUB.AMOUNT_PAID_VALUE + SUB.option_value,\r\n\tSUB.COST,\r\n\tSUB.SALESDATE ,\r\n\tSUB.MODEL_YEAR,\r\n\tSUB.BUILD_CODES";
        /// <summary>
        /// {0} is filled with the serial number by GetDataTableBySQL. The left join keeps header
        /// rows that have no 'H' limit detail, and those rows carry a null LIMITVALUE.
        /// </summary>
        private const string warrantySql = "select h.WARTYPEDESC,WARNUMBER,STARTDATE,[EXPIREDATE],DEDUCTIBLECURRENCY,DEDUCTIBLE,d.LIMITVALUE from [JDWARRANTY_HEADER] h\r\nleft join JDWARRANTY_DETAIL d on d.MACHINEPIN=h.MACHINEPIN and d.WARTYPE=h.WARTYPE and d.LIMITTYPE='H'\r\n  where h.MACHINEPIN = {0}";
        /// <summary>
        /// Name of the DataConnection row whose stored connection string locates the connector
        /// agent for the stock query.
        /// </summary>
        private const string EQUIPDB = "Connector: EQUIPRDB";
        private static ServerInfo _ServerInfo = null;
        private static object _sycserver = new object();
        private static string _EQPDbConString = string.Empty;
        /// <summary>
        /// One lock guards both connection strings, so their first loads never run at the same
        /// time.
        /// </summary>
        private static object sycdbstr = new object();
        private const string IATCDB = "IATC";
        private static string _IATCDbConString = string.Empty;
        /// <summary>
        /// Set at most once through ClientContext and read by CurrentUserID.
        /// </summary>
        private EquipClientContext _ClientContext;

        /// <summary>
        /// Uses double-checked locking, so only one thread builds the shared instance. Both version
        /// fields stay empty strings.
        /// </summary>
        private static ServerInfo ServerInfo
        {
            get
            {
                if (_ServerInfo == null)
                {
                    lock (_sycserver)
                    {
                        if (_ServerInfo == null)
                        {
                            _ServerInfo = new ServerInfo();
                            _ServerInfo.CompanyID = FICLicense.CompanyID;
                            _ServerInfo.CompanyName = FICLicense.CompanyName;
                            _ServerInfo.Edition = FICHostEnvironment.ProductEdition;
                            _ServerInfo.FICVersion = "";
                            _ServerInfo.FIVersion = "";
                        }
                    }
                }
                return _ServerInfo;
            }
        }

        /// <summary>
        /// An empty result is not cached, so when the EQUIPRDB row is missing or blank, every
        /// access queries the DataConnection table again.
        /// </summary>
        private static string EQPDbString
        {
            get
            {
                if (string.IsNullOrEmpty(_EQPDbConString))
                {
                    lock (sycdbstr)
                    {
                        if (string.IsNullOrEmpty(_EQPDbConString))
                        {
                            _EQPDbConString = GetDataConnectionString(EQUIPDB);
                        }
                    }
                }
                return _EQPDbConString;
            }
        }

        /// <summary>
        /// Only the first matching row is read. A missing row, DBNull or an empty value all give an
        /// empty string. Otherwise the stored text goes to
        /// DataTableSecurity.GetDCConnectionStringInfo, and that result's ConnectionString is
        /// returned.
        /// </summary>
        private static string GetDataConnectionString(string dcname)
        {
            System.Data.DataTable tb_conn = ManagerBase.FICDbAccess.GetDataTableBySQL("select ConnectionString from DataConnection where ConnectionName={0}", dcname);
            if (tb_conn.Rows.Count == 0)
            {
                return string.Empty;
            }
            string encstr = Convert.IsDBNull(tb_conn.Rows[0][0]) ? string.Empty : tb_conn.Rows[0][0].ToString();
            if (string.IsNullOrEmpty(encstr))
            {
                return string.Empty;
            }
            DCConnectionString a = DataTableSecurity.GetDCConnectionStringInfo(encstr);
            return a.ConnectionString;
        }

        /// <summary>
        /// Same lazy, retry-on-empty pattern as EQPDbString, for the IATC connection that the
        /// warranty query uses.
        /// </summary>
        private static string IATCDbString
        {
            get
            {
                if (string.IsNullOrEmpty(_IATCDbConString))
                {
                    lock (sycdbstr)
                    {
                        if (string.IsNullOrEmpty(_IATCDbConString))
                        {
                            _IATCDbConString = GetDataConnectionString(IATCDB);
                        }
                    }
                }
                return _IATCDbConString;
            }
        }

        /// <summary>
        /// Case-insensitive membership test that returns false for an empty array.
        /// </summary>
        private static bool Exist(string[] ls, string v)
        {
            foreach (string s in ls)
            {
                if (string.Compare(s, v, true) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public EquipClientContext ClientContext
        {
            get
            {
                return this._ClientContext;
            }
            // Later assignments are ignored once a context is set, so it can't be replaced or
            // cleared. Assigning null leaves the property open for a later value.
            set
            {
                if (this._ClientContext == null)
                {
                    this._ClientContext = value;
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no context is set or the host knows no user for its
        /// LoginIID.
        /// </summary>
        protected string CurrentUserID
        {
            get
            {
                if (_ClientContext != null)
                {
                    var userinfo = FICHostEnvironment.GetUserByIID(_ClientContext.LoginIID);
                    if (userinfo != null)
                    {
                        return userinfo.ID;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// The userIID argument and the UserID taken from the client context are stored side by
        /// side, and they need not belong to the same user. The timestamp is UTC.
        /// </summary>
        public void WriteScanLog(string userIID, string vin, string latitude, string longitude)
        {
            try
            {
                var userid = CurrentUserID;
                string s = "insert into ScanLog(UserIID,UserID,Vin,Latitude,Longitude,LogTime) values ({0},{1},{2},{3},{4},{5})";               
                ManagerBase.FICExtDbAccess.ExecSQL(s, userIID,userid,vin,latitude, longitude, DateTime.UtcNow);
            }
            catch (Exception ex)
            {
                // Failures are swallowed, so the caller never sees them. The log keeps the inputs
                // and a fresh UTC time joined with semicolons.
                FICHostEnvironment.WriteLog(typeof(FIEquipService).Name, "Error", "WriteScanLog", userIID + ";" + vin + ";" + latitude + ";" + longitude + ";" + DateTime.UtcNow.ToString(), ex.ToString());

            }
        }

        public string GetEquipBaseInfoBySerialNumber(string serialnumber)
        {
            // The license is checked before anything else, and an invalid one throws FIException
            // with code 8.
            if (!FICLicense.HasValidLicense())
            {
                throw new Zenlanix.FIException(8, "Invalid license", null);
            }
            // For the user "ctest" only serial "1234" is looked up. Any other serial returns the
            // same empty string as an unknown PIN.
            if (string.Equals(CurrentUserID, "ctest", StringComparison.OrdinalIgnoreCase)
                && serialnumber != "1234")
            {
                return string.Empty;
            }

            EquipBaseInfo equipBase = null;
            var agentinfo = ConnectorManager.GetAgentInfoFromConnectionString(EQPDbString);
            // Single quotes are doubled and the value is wrapped in quotes. For example, AB'12
            // becomes 'AB''12'.
            string sql = vhStock.Replace("?", "'"+serialnumber.Replace("'","''")+"'");
            var connectorManager = new ConnectorManager();
            var tb = connectorManager.GetConnectorDataTable(connectorManager.CreateQueryCommand(sql, agentinfo.AgentIID, agentinfo.AgentDbIID, agentinfo.AgentToken));
            // Only the first row is used, and column names must match the aliases in vhStock, such
            // as SOLD_TO_STATUS and COST.
            if (tb != null && tb.Rows.Count > 0)
            {
                DataRow r = tb.Rows[0];
                equipBase = new EquipBaseInfo();
                equipBase.PIN = this.ReadString(r["PIN"]);
                equipBase.StockNo = this.ReadString(r["STOCK#"]);
                equipBase.RegNo = this.ReadString(r["REG#"]);
                equipBase.Make = this.ReadString(r["MAKE"]);
                equipBase.Model = this.ReadString(r["MODEL"]);
                equipBase.SoldTo = this.ReadString(r["SOLD_TO_STATUS"]);
                equipBase.AmountPaid = this.ReadDouble(r["AMOUNT_PAID_VALUE"]);
                equipBase.SalesDate = this.ReadDateTime(r["SALESDATE"]);
                equipBase.ModelYear = this.ReadString(r["MODEL_YEAR"]);
                equipBase.BuidCodes = this.ReadString(r["BUILD_CODES"]);
                equipBase.Cost = this.ReadDouble(r["COST"]);
            }

            // The warranty query runs only after a stock row is found. Otherwise the method
            // returns an empty string.
            if (equipBase != null)
            {
                FIDbAccess dbAccess = new FISqlConnection(IATCDbString);
                tb = dbAccess.GetDataTableBySQL(warrantySql, serialnumber);
                // Opens a row that spans both columns of the outer info table and holds the
                // warranty sub-table header.
                string s1 = "<tr><td colspan=\"2\" style=\"border-bottom: none; padding: 0\">\r\n<table class=\"sub-content\"><tr><th>Warranty Type</th>\r\n<th>Number</th>\r\n<th>Start Date</th>\r\n<th>Expiration Date</th>\r\n<th>Days Remaining (may be estimate)</th>\r\n<th>Hours Limit</th>\r\n<th>Deductible Amount</th></tr>";
                if (tb != null && tb.Rows.Count > 0)
                {
                    foreach (DataRow r in tb.Rows)
                    {
                        // A null expiry date reads as DateTime.MinValue, so its difference is
                        // negative and the remaining-days cell shows 0.
                        DateTime dt = this.ReadDateTime(r["EXPIREDATE"]);
                        double amt = this.ReadDouble(r["DEDUCTIBLE"]);
                        // Uses local time. An expiry 10.7 days ahead gives 10.7, which the cast
                        // truncates to 10.
                        double diff = (dt - DateTime.Now).TotalDays;
                        // WARNUMBER goes through int.Parse, so "000123" is shown as 123 and text
                        // that isn't a number throws. The deductible is shown as currency, a dash,
                        // and the amount to two decimals (for example USD-250.00), or as N/A when
                        // it is 0 or less.
                        s1 += "<tr><td>" + WebUtility.HtmlEncode(this.ReadString(r["WARTYPEDESC"])) + "</td>\r\n<td>" + int.Parse(this.ReadString(r["WARNUMBER"])).ToString() + "</td>\r\n<td>" + this.ReadDateTime(r["STARTDATE"]).ToShortDateString() + "</td>\r\n<td>" + dt.ToShortDateString() + "</td>\r\n<td>" + (diff > 0 ? ((int) diff) : 0).ToString() + "</td>\r\n<td>" + WebUtility.HtmlEncode(r["LIMITVALUE"]?.ToString()) + "</td>\r\n<td>" + (amt > 0 ? WebUtility.HtmlEncode(this.ReadString(r["DEDUCTIBLECURRENCY"])) + "-" + amt.ToString("n2") : "N/A") + "</td>";
                    }
                }
                // Closes the nested table and the spanning row even when no warranty rows were
                // found.
                s1 += "</table></td></tr>";

                // Text fields are HTML-encoded, while numbers and dates use the current culture's
                // formats. A missing sales date prints as the short form of DateTime.MinValue.
                string s = "<!DOCTYPE html>\r\n\r\n<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>\r\n<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\" />\r\n<style type=\"text/css\">\r\nbody { margin: 0; padding: 0; font-family: Helvetica }\r\n.info, .sub-content { width: 100%; table-layout: fixed; border: 0; margin: 0; border-collapse: collapse; border-spacing: 0 }\r\n.info tr td { padding: 6px; text-align: left; border-bottom: 1px solid #c8c8c8 }\r\n.info tr td:first-child { width: 36%; color: #507ee4; border-right: 1px solid #c8c8c8 }\r\n.info tr td.right { text-align: right }\r\n@media only screen\r\nand (min-device-width: 768px)\r\nand (max-device-width: 1024px) {\r\n  .sub-content { font-size: 0.9em }\r\n}\r\n@media only screen\r\nand (min-device-width: 320px) {\r\n  .sub-content { font-size: 0.7em }\r\n}\r\n.sub-content tr td, .sub-content tr th { color: black !important; border-right: 1px solid #c8c8c8; padding: 0 2px }\r\n.sub-content tr th { background: #e0e0e0; border-bottom: 1px solid #c8c8c8 }\r\n.sub-content tr td:last-child { border-right: none }\r\n</style>" +
                    "</head>\r\n<body>" +
                    "<table class=\"info\">\r\n<tr><td>PIN</td><td>" + WebUtility.HtmlEncode(equipBase.PIN) + "</td></tr>\r\n<tr><td>STOCK #</td><td>" + WebUtility.HtmlEncode(equipBase.StockNo) + "</td></tr>\r\n<tr><td>REG #</td><td>" + WebUtility.HtmlEncode(equipBase.RegNo) + "</td></tr>\r\n<tr><td>MAKE</td><td>" + WebUtility.HtmlEncode(equipBase.Make) + "</td></tr>\r\n<tr><td>MODEL</td><td>" + WebUtility.HtmlEncode(equipBase.Model) + "</td></tr>\r\n<tr><td>SOLD TO / STATUS</td><td>" + WebUtility.HtmlEncode(equipBase.SoldTo) + "</td></tr>\r\n" +
                    "<tr><td>AMOUNT PAID / VALUE</td><td class=\"right\">" + equipBase.AmountPaid.ToString("n2") + "</td></tr>\r\n" +
                    "<tr><td>COST</td><td class=\"right\">" + equipBase.Cost.ToString("n2") + "</td></tr>\r\n" +
                    "<tr><td>SALES DATE</td><td>" + equipBase.SalesDate.ToShortDateString() + "</td></tr>\r\n<tr><td>MODEL YEAR</td><td>" + WebUtility.HtmlEncode(equipBase.ModelYear) + "</td></tr>\r\n<tr><td>BUILD CODES</td><td>" + WebUtility.HtmlEncode(equipBase.BuidCodes) + "</td></tr>\r\n" + s1 + "</table></body></html>";

                return s;
            }

            return "";
        }

        /// <summary>
        /// DBNull gives an empty string. Any other value goes through Convert.ToString.
        /// </summary>
        private string ReadString(object obj)
        {
            if (obj != DBNull.Value)
            {
                return Convert.ToString(obj);
            }
            return string.Empty;
        }

        private double ReadDouble(object obj)
        {
            if (obj != DBNull.Value)
            {
                return Convert.ToDouble(obj);
            }
            return 0;
        }

        /// <summary>
        /// DBNull gives DateTime.MinValue, which callers rely on for the remaining-days and
        /// sales-date fallbacks.
        /// </summary>
        private DateTime ReadDateTime(object obj)
        {
            if (obj != DBNull.Value)
            {
                return Convert.ToDateTime(obj);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Returns the shared, lazily built instance, so every service object sees the same values.
        /// </summary>
        public ServerInfo GetServerInformation()
        {
            return ServerInfo;
        }

        public void WriteLog(string logtype, string source, string message, string detail)
        {
            FICHostEnvironment.WriteLog(typeof(FIEquipService).Name, logtype, source, message, detail);
        }

        /// <summary>
        /// Reads the ResourceData row named CustomerLogo.
        /// </summary>
        public byte[] GetLoginLogo()
        {
            return GetResourceData("CustomerLogo");
        }

        /// <summary>
        /// Any exception, including a stored value that is not a byte array, gives null, the same
        /// as a missing row or DBNull.
        /// </summary>
        public byte[] GetResourceData(string resname)
        {
            try
            {
                object obj = ManagerBase.FICDbAccess.GetRC1BySQL("select Data from ResourceData where Name={0}", resname);
                if (Convert.IsDBNull(obj) || obj == null)
                {
                    return null;
                }
                return (byte[])obj;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null when no logo is stored. Otherwise it returns the 20-byte SHA-1 of the logo
        /// bytes, which changes whenever the stored logo changes.
        /// </summary>
        public byte[] GetLoginLogoHash()
        {
            byte[] bf = GetLoginLogo();
            if (bf == null)
            {
                return null;
            }
            SHA1Managed sh1 = new SHA1Managed();
            return sh1.ComputeHash(bf);
        }
    }
}
