/*
 * Stores imported license files in a database table and serves a cached CompanyLic built from it.
 * An import parses the file through LicenseHelper and rewrites a company row keyed by COMPANY_DBID
 * that holds the ID and name joined by SPLIT_CHAR. For each verified block it marks that module's
 * rows deleted, removes any row with the same license ID, and inserts the block, all in one
 * transaction. Reading loads the company row and the non-deleted rows, re-verifies every stored
 * block and checks it against its own columns. The result sits in a static field shared by every
 * instance, guarded by SycObj and cleared by an import or by Refresh.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Zenlanix.Data;

namespace Zenlanix.Security.License
{
    public class LicenseManager
    {
        /// <summary>
        /// LICID of the company row; SELECT_COMPANY_SQL and SELECT_LICENSE_SQL repeat the same
        /// literal, so all three must change together.
        /// </summary>
        const string COMPANY_DBID = "00000000-0000-0000-0000-000000000000";

        const string LIC_TABLE_NAME = "LHLICINFO_001";
        const string LHLICINFO_MSSQL = 
            @"create table LHLICINFO_001(LICID nvarchar(50) not null, MODULEID nvarchar(50) not null, MODULEVER nvarchar(20) null, STARTDATE datetime, EXPIRATION datetime, IMPORTDATE datetime default getdate(), LICDATA varbinary(max), DELETED int default 0, constraint PK_LHLICINFO_001 primary key(LICID)) ";
        const string LHLICINFO_ORA = 
                   "create table LHLICINFO_001(LICID nvarchar2(50) not null, MODULEID nvarchar2(50) not null, MODULEVER nvarchar2(20) null, STARTDATE date, EXPIRATION date, IMPORTDATE date default sysdate, LICDATA BLOB, DELETED int default 0, constraint PK_LHLICINFO_001 primary key(LICID))";



        const string INSERT_SQL_SHORT = "insert into LHLICINFO_001(LICID,MODULEID,LICDATA,DELETED) values({0},{1},{2},0)";
        const string INSERT_SQL_FULL = "insert into LHLICINFO_001(LICID,MODULEID,MODULEVER,STARTDATE,EXPIRATION,LICDATA,DELETED) values({0},{1},{2},{3},{4},{5},0)";
        const string DELETE_SQL = "delete from LHLICINFO_001  where LICID={0}";
        /// <summary>
        /// Soft-deletes every row of a module, so after an import only the newly inserted row for
        /// that module keeps DELETED=0.
        /// </summary>
        const string UPDATE_SQL = "update LHLICINFO_001 set DELETED=1 where MODULEID={0}";
        const string SELECT_COMPANY_SQL = "select * from LHLICINFO_001 where LICID='00000000-0000-0000-0000-000000000000'";
        const string SELECT_LICENSE_SQL = "select * from LHLICINFO_001 where DELETED=0 and LICID<>'00000000-0000-0000-0000-000000000000'";
        /// <summary>
        /// Separates company ID and name in the company row's LICDATA; LoadLicenseFromDB splits on
        /// it and takes the first two parts.
        /// </summary>
        const char SPLIT_CHAR = (char)0xAA;

        /// <summary>
        /// Static, so one cached result is shared by all instances whatever connection string each
        /// was given.
        /// </summary>
        static CompanyLic _LicenseInfo = null;
        static object SycObj = new object();

        readonly string DBString = "";


        /// <summary>
        /// Every exception from CreateTable is swallowed, so construction succeeds whether the
        /// table already exists or creation fails for another reason.
        /// </summary>
        public LicenseManager( string dbstring )
        {
            DBString = dbstring;
            try
            {
                CreateTable();
            }
            catch
            {
 
            }
        }

        void CreateTable()
        {
            FISqlConnection db = new FISqlConnection(DBString);
            db.ExecSQL(LHLICINFO_MSSQL);
        }

        LicenseInfo ExtractLicenseInfo( System.Data.DataRow dr )
        {
            try
            {
                // A stored row counts only if its block verifies and its LICID, MODULEID and
                // MODULEVER match the signed values case-insensitively. Its dates must also match
                // to the day through yyyy-MM-dd, so values differing only in time of day still
                // agree. A null MODULEVER gives an empty string and matches only an empty Version.
                // Any exception, such as casting a null date, yields null.
                var item = LicenseHelper.DecryptLicenseInfo((byte[])dr["LICDATA"]);
                if (item == null)
                {
                    return null;
                }

                //check if it is the correct license
                if (string.Compare( dr["LICID"].ToString(), item.ID.ToString(), true) != 0) return null;
                if ( string.Compare( dr["MODULEID"].ToString(), item.ModuleID.ToString(), true) != 0) return null;
                if ( string.Compare(dr["MODULEVER"].ToString(), item.Version, true) != 0) return null;

                DateTime st = (DateTime)dr["STARTDATE"];
                if (string.Compare(st.ToString("yyyy-MM-dd"),
                    item.StartDate.ToString("yyyy-MM-dd"),true) != 0) return null;

                st = (DateTime)dr["EXPIRATION"];
                if (string.Compare(st.ToString("yyyy-MM-dd"),
                    item.Expiration.ToString("yyyy-MM-dd"), true) != 0) return null;

                return item;

            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Returns null when no company row exists or its data does not split into at least two
        /// parts. License rows must then match the company exactly, and only the first valid row
        /// met for each ModuleID is kept; the query has no ORDER BY.
        /// </summary>
        private CompanyLic LoadLicenseFromDB()
        {
            CompanyLic cli = null;

            FIDbAccess db = new FISqlConnection(DBString);
            
            var dt = db.GetDataTableBySQL(SELECT_COMPANY_SQL);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            try
            {
                Byte[] arr = (Byte[])dt.Rows[0]["LICDATA"];

                string[] arrstr = System.Text.Encoding.UTF8.GetString(arr).Split(SPLIT_CHAR);
                cli = new CompanyLic();
                cli.CompanyID = arrstr[0];
                cli.CompanyName = arrstr[1];
            }
            catch
            {
                return null;
            }
            dt = db.GetDataTableBySQL(SELECT_LICENSE_SQL);

            foreach (System.Data.DataRow dr in dt.Rows)
            {
                var item = ExtractLicenseInfo(dr);
                if (item == null) continue;
                if (string.Compare(cli.CompanyID, item.CompanyID) == 0 && string.Compare(cli.CompanyName, item.CompanyName) == 0)
                {
                    if (!cli.Exists(item.ModuleID)) cli.Licenses.Add(item);
                }
            }
            return cli;
        }

        public void ImportLicense(string filename)
        {
            using( FileStream fs =  new FileStream( filename, FileMode.Open, FileAccess.Read ))
            {
                byte[] buffer = new byte[fs.Length];
                // Reads the whole file and passes it to ImportLicense(byte[]).
                fs.Read( buffer, 0, (int)fs.Length );
                ImportLicense( buffer );
            }
        }

        public void ImportLicense(byte[] buffer)
        {
            byte[] companyid, companyname;
            byte[][] licData;

            try
            {
                // Uses the same outer layout as LicenseHelper.LoadLicense; a parse failure becomes
                // FIException code 8.
                LicenseHelper.ExtractLicenseInfo(buffer, out companyid, out companyname, out licData);
            }
            catch (Exception e)
            {
                throw new FIException(8u, LicenseHelper.INVALIDLICENSE, e);
            }

            string sid = System.Text.Encoding.UTF8.GetString(companyid);
            string sname = System.Text.Encoding.UTF8.GetString(companyname);
            string extstr = sid + SPLIT_CHAR + sname;

            //Prepare the data
            using (FIDbTransaction trans = new FISqlTransaction( this.DBString ))
            {
                //save the company ID and company name
                trans.ExecSQL(DELETE_SQL, COMPANY_DBID);
                // The company row is replaced first, but Commit is reached only after every block
                // below has passed; an invalid block throws before it.
                trans.ExecSQL(INSERT_SQL_SHORT, COMPANY_DBID, COMPANY_DBID, System.Text.Encoding.UTF8.GetBytes(extstr));

                //save the license data
                for( int i = 0; i < licData.Length; i++ )
                {
                    // Per block: mark the module's rows deleted, delete any row with this license
                    // ID, then insert the block with DELETED=0. Reimporting the same license
                    // therefore replaces its row, and a new license for a module supersedes older
                    // ones. The raw signed block is stored so it can be verified again on load.
                    var item = LicenseHelper.DecryptLicenseInfo( licData[i] );
                    if (item == null)
                    {
                        throw new FIException(8u, LicenseHelper.INVALIDLICENSE, null);
                    }

                    if (string.Compare(sid, item.CompanyID) != 0 || string.Compare(sname, item.CompanyName) != 0)
                    {
                        throw new FIException(8u, LicenseHelper.DIFFERENTCOMPANYIDORNAME, null);
                    }

                    //disable the other licenses for the specified moduleid
                    trans.ExecSQL(UPDATE_SQL, item.ModuleID.ToString() );

                    //delete the record if it is already existed
                    trans.ExecSQL(DELETE_SQL, item.ID.ToString());

                    //insert record
                    trans.ExecSQL(INSERT_SQL_FULL, item.ID.ToString(), item.ModuleID.ToString(), item.Version, item.StartDate, item.Expiration, licData[i]);
                }

                //Commit The Change
                trans.Commit();
            }

            // Clearing the cache after the commit makes the next LicenseInfo read reload from the
            // database.
            lock (SycObj)
            {
                _LicenseInfo = null;
            }
        }

        /// <summary>
        /// Double-checked locking loads the cache at most once. A load that throws or returns null
        /// is replaced by an empty CompanyLic with empty ID and name, and that empty result is also
        /// cached, so it is not retried until Refresh or an import clears it.
        /// </summary>
        CompanyLic GetLicenseInfo()
        {
            if (_LicenseInfo == null)
            {
                lock (SycObj)
                {
                    if (_LicenseInfo == null)
                    {
                        try
                        {
                            _LicenseInfo = LoadLicenseFromDB();
                        }
                        catch
                        {
                            _LicenseInfo = null;
                        }
                        if (_LicenseInfo == null)
                        {
                            _LicenseInfo = new CompanyLic();
                            _LicenseInfo.CompanyID = string.Empty;
                            _LicenseInfo.CompanyName = string.Empty;
                        }
                    }
                }
            }
            return _LicenseInfo;
        }

        public CompanyLic LicenseInfo
        {
            get
            {
                return GetLicenseInfo();
            }
        }

        /// <summary>
        /// Refresh License Cache
        /// </summary>
        public void Refresh()
        {
            lock (SycObj)
            {
                _LicenseInfo = null;
            }
            
        }


    }
}
