// Fleet server stand-in: the Fleet's part for the site's contractor database (setting ContractorDb, a SQL
// Server connection string: the database of the site's DbConntionString). The users and assets of that
// database's company (its SYSPARAMS CompanyID) that the stand-in keeps are written into its USERS and
// MACHINES tables (the columns 018's own SQL reads) after each call: new and changed ones inserted or
// updated, deleted ones marked deleted (USERS.DELETED, MACHINES.ISDELETED). The company's group
// memberships are its USERGROUPMAP rows, which the site's group page writes too: SaveUserGroups writes a
// user's rows there, and a user's groups (whose rights he holds) are read from there. UserSettings.cs writes a
// user's asset groups, asset types and assets (USERMACHINEGROUPMAP, USERMACHINETYPEMAP, MACHINE_TYPE, USERMACHINEMAP)
// and system parameters (SYSPARAMS) through it. Its SQL takes values as
// parameters, sent through System.Data.SqlClient as the site sends its own.
// The company's job sites go into its JOBSITES likewise (JOBSITES.ISDELETED), and a job site's JOBSITEMACHINES rows are read (WorkOrders.cs).
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Zenlanix.Fleet.Services.Asset;
using Zenlanix.Fleet.Services.User;

namespace FleetStub
{
    public sealed partial class ContractorDb
    {
        /// <summary>An asset as the store keeps it, with the values other calls set on it under other names.</summary>
        public sealed class Row : AssetDetailInfo2
        {
            public string CompanyID { get; set; }
            public bool Hide { get; set; }
            public string AcquisitionType { get; set; }
            public string OdometerUOM { get; set; }
        }

        static readonly string[] UserColumns = { "USERIID", "USERID", "USERNAME", "USERTYPE", "EMAIL", "ACTIVE", "MOBILE", "BUSINESSPHONE", "NOTES", "CONTACTTYPE", "DELETED" };
        static readonly string[] MachineColumns = { "MACHINEID", "MACHINENAME", "MACHINENAME2", "VIN", "MAKEID", "MODELID", "TYPEID", "MAKEYEAR", "DESCRIPTION",
            "ENGINEHOURS", "ODOMETER", "ODOMETERUOM", "UNDERCARRIAGEHOURS", "HIDE", "ONROAD", "TELEMATICSENABLED", "EQCLASS", "COSTCENTER", "AQUISITIONTYPE", "ADDEDON", "ISDELETED" };

        readonly FleetStore store;
        readonly string connectionString;
        string company;
        // The rows written so far, by key: what is in the database of the items the store keeps.
        readonly Dictionary<string, object[]> users = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, object[]> machines = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);

        public ContractorDb(FleetStore store, string connectionString)
        {
            this.store = store;
            this.connectionString = connectionString;
        }

        /// <summary>Writes what changed in the company's users and assets since the last call; a failure is logged and tried again on the next.</summary>
        public void Sync(Action<string> log)
        {
            lock (users)
            {
                try
                {
                    using (var conn = new SqlConnection(connectionString))
                    {
                        if (Company(conn) == null) return;
                        var u = store.Find<UserInfo>(x => !string.IsNullOrEmpty(x.UID) && string.Equals(x.CompanyID, company, StringComparison.OrdinalIgnoreCase))
                            .ToDictionary(x => x.UID, UserRow, StringComparer.OrdinalIgnoreCase);
                        var m = store.Find<Row>(x => x.ID > 0 && (string.IsNullOrEmpty(x.CompanyID) || string.Equals(x.CompanyID, company, StringComparison.OrdinalIgnoreCase)))
                            .ToDictionary(x => x.ID.ToString(), MachineRow);
                        Write(conn, "USERS", UserColumns, users, u, "update USERS set DELETED=1 where USERIID=@p0");
                        Write(conn, "MACHINES", MachineColumns, machines, m, "update MACHINES set ISDELETED=1,DELETEDDATE=GETUTCDATE() where MACHINEID=@p0");
                        WriteJobSites(conn);
                    }
                }
                catch (Exception e)
                {
                    log?.Invoke("contractor database not written: " + e.Message);
                }
            }
        }

        /// <summary>
        /// The groups of a user of the database's company: his USERGROUPMAP rows, which the site's group page
        /// writes too; null for a user of another company.
        /// </summary>
        public string[] UserGroups(string companyid, string useriid)
        {
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return null;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (var r = Command(conn, "select GROUPID from USERGROUPMAP where USERIID=@p0", useriid).ExecuteReader())
                    {
                        var groups = new List<string>();
                        while (r.Read()) groups.Add(r.GetString(0));
                        return groups.ToArray();
                    }
                }
        }

        /// <summary>SaveUserGroups for the database's company: the user's USERGROUPMAP rows become the groups given; false for another company.</summary>
        public bool SaveUserGroups(string companyid, string useriid, string[] groupids)
        {
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return false;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (var tran = conn.BeginTransaction())
                    {
                        void Run(string sql, params object[] values) { var c = Command(conn, sql, values); c.Transaction = tran; c.ExecuteNonQuery(); }
                        Run("delete from USERGROUPMAP where USERIID=@p0", useriid);
                        foreach (var g in (groupids ?? new string[0]).Where(g => !string.IsNullOrEmpty(g)).Distinct(StringComparer.OrdinalIgnoreCase))
                            Run("insert into USERGROUPMAP(GROUPID,USERIID) values(@p0,@p1)", g, useriid);
                        tran.Commit();
                    }
                    return true;
                }
        }

        /// <summary>
        /// For the database's company: a user's rows of one of its user maps (USERMACHINEGROUPMAP GROUPID, USERMACHINETYPEMAP TYPEID,
        /// USERMACHINEMAP MACHINEID) become the values given; a MACHINE_TYPE row is written for each asset type given that has none.
        /// False for another company.
        /// </summary>
        public bool SaveUserMap(string companyid, string table, string column, string useriid, IEnumerable<object> values, IEnumerable<AssetType> types = null)
        {
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return false;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (var tran = conn.BeginTransaction())
                    {
                        void Run(string sql, params object[] v) { var c = Command(conn, sql, v); c.Transaction = tran; c.ExecuteNonQuery(); }
                        foreach (var t in types ?? new AssetType[0])
                            Run("if not exists(select 1 from MACHINE_TYPE where TYPEID=@p0) insert into MACHINE_TYPE(TYPEID,TYPENAME) values(@p0,@p1)", t.ID, t.Name);
                        Run("delete from " + table + " where USERIID=@p0", useriid);
                        foreach (var v in values.Distinct())
                            Run("insert into " + table + "(USERIID," + column + ") values(@p0,@p1)", useriid, v);
                        tran.Commit();
                    }
                    return true;
                }
        }

        /// <summary>SetSystemParams for the database's company: its SYSPARAMS row of the name holds the value (018 reads it there); false for another company.</summary>
        public bool SetSystemParam(string companyid, string name, string value)
        {
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return false;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    Command(conn, "if exists(select 1 from SYSPARAMS where PARAMNAME=@p0) update SYSPARAMS set PARAMVALUE=@p1 where PARAMNAME=@p0 " +
                        "else insert into SYSPARAMS(PARAMNAME,PARAMVALUE) values(@p0,@p1)", name, value).ExecuteNonQuery();
                    return true;
                }
        }

        /// <summary>The first column of the rows a query of the database's company gives, as text; null for another company.</summary>
        public string[] Values(string companyid, string sql, params object[] values)
        {
            lock (users)
                using (var conn = new SqlConnection(connectionString))
                {
                    if (!string.Equals(Company(conn), companyid, StringComparison.OrdinalIgnoreCase)) return null;
                    if (conn.State != System.Data.ConnectionState.Open) conn.Open();
                    using (var r = Command(conn, sql, values).ExecuteReader())
                    {
                        var res = new List<string>();
                        while (r.Read()) res.Add(Convert.ToString(r[0]));
                        return res.ToArray();
                    }
                }
        }

        // The database's company (its SYSPARAMS CompanyID), read once (the connection opened for it); null while it has none.
        string Company(SqlConnection conn)
        {
            if (company == null)
            {
                conn.Open();
                company = Convert.ToString(Command(conn, "select PARAMVALUE from SYSPARAMS where PARAMNAME=@p0", "CompanyID").ExecuteScalar());
                if (string.IsNullOrEmpty(company)) company = null;
            }
            return company;
        }

        // The user's level in the site's numbering (Common 1, Admin 2, SupperAdmin 3), which 018 reads from USERTYPE.
        static object[] UserRow(UserInfo x) => new object[]
        {
            x.UID, x.ID, x.Name, x.UserType >= UserTypes.SuperAdmin ? 3 : x.UserType >= UserTypes.Admin ? 2 : x.UserType >= UserTypes.Normal ? 1 : (int)x.UserType,
            x.Email, x.Active ? 1 : 0, x.Mobile, x.BusinessPhone, x.Remark, (int)x.ContactType, 0
        };

        static object[] MachineRow(Row x) => new object[]
        {
            x.ID, x.Name, x.Name2, x.VIN, x.MakeID, x.ModelID, x.TypeID, x.MakeYear, x.Description,
            x.EngineHours, x.Odometer, x.OdometerUnits ?? x.OdometerUOM, x.UnderCarriageHours, x.Hidden || x.Hide ? 1 : 0, x.OnRoad ? 1 : 0, x.TelematicsEnabled ? 1 : 0,
            x.EQClass, x.CostCenter, x.AquisitionType ?? x.AcquisitionType, x.AddedTime, 0
        };

        // Inserts or updates the rows that are new or changed, marks deleted those the store no longer keeps.
        void Write(SqlConnection conn, string table, string[] cols, Dictionary<string, object[]> written, Dictionary<string, object[]> now, string delete)
        {
            var changed = now.Where(r => !written.TryGetValue(r.Key, out var old) || !old.SequenceEqual(r.Value)).ToList();
            var gone = written.Keys.Where(k => !now.ContainsKey(k)).ToList();
            if (changed.Count == 0 && gone.Count == 0) return;
            if (conn.State != System.Data.ConnectionState.Open) conn.Open();
            string set = string.Join(",", cols.Skip(1).Select((c, i) => c + "=@p" + (i + 1)));
            string upsert = "if exists(select 1 from " + table + " where " + cols[0] + "=@p0) update " + table + " set " + set + " where " + cols[0] + "=@p0 " +
                "else insert into " + table + "(" + string.Join(",", cols) + ") values(" + string.Join(",", cols.Select((c, i) => "@p" + i)) + ")";
            foreach (var r in changed)
            {
                Command(conn, upsert, r.Value).ExecuteNonQuery();
                written[r.Key] = r.Value;
            }
            foreach (var k in gone)
            {
                Command(conn, delete, written[k][0]).ExecuteNonQuery();
                written.Remove(k);
            }
        }

        static SqlCommand Command(SqlConnection conn, string sql, params object[] values)
        {
            var cmd = new SqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }
    }
}
