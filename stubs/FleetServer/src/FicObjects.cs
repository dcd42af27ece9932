// Fleet server stand-in: the Fleet's FIC objects (011's IFICObjectProvider) for the site's contractor
// database (setting ContractorDb): the workspaces and charts that FIC saved in the FIC database which
// that database's SYSPARAMS names (FICSysDBName, on the same server), for its company (CompanyID) only.
// It reads the tables FIC's own code writes (WorkSpace, Chart: IsPublic is the level, 0 private) with
// SQL that takes values as parameters.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Zenlanix.Fleet.Services.FIC;

namespace FleetStub
{
    public sealed class FicObjects
    {
        readonly string connectionString;

        public FicObjects(string contractorDb)
        {
            connectionString = contractorDb;
        }

        /// <summary>
        /// Runs GetWorkSpaces (companyid, keyword, includeprivate, assetid) and GetCharts (companyid, keyword,
        /// assetid): the public ones (workspaces also the private ones when asked for) whose name holds the
        /// keyword (any case; all for none), by name. FIC ties no workspace or chart to an asset: the asset
        /// ID is not used. False for every other method.
        /// </summary>
        public bool TryCall(MethodInfo m, object[] a, out object result)
        {
            result = null;
            if (m.DeclaringType != typeof(IFICObjectProvider)) return false;
            bool charts = m.Name == "GetCharts", includePrivate = !charts && (bool)a[2];
            var rows = Read((string)a[0], charts ? "select IID,ChartName,ChartNotes from Chart where @p0=1 or IsPublic<>0 order by ChartName"
                : "select IID,WSPName,WSPDescription from WorkSpace where @p0=1 or IsPublic<>0 order by WSPName", includePrivate ? 1 : 0)
                .Where(r => string.IsNullOrEmpty((string)a[1]) || r[1].IndexOf((string)a[1], StringComparison.OrdinalIgnoreCase) >= 0);
            if (charts)
                result = rows.Select(r => new FICChartInfo { ID = r[0], Name = r[1], ChartNotes = r[2] }).ToArray();
            else
                result = rows.Select(r => new FICWorkspaceInfo { ID = r[0], Name = r[1], Description = r[2] }).ToArray();
            return true;
        }

        // The rows of the company's FIC database (none for another company or no FIC database), as text.
        List<string[]> Read(string companyid, string sql, object value)
        {
            var rows = new List<string[]>();
            var b = new SqlConnectionStringBuilder(connectionString);
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();
                var cmd = new SqlCommand("select PARAMNAME,PARAMVALUE from SYSPARAMS where PARAMNAME in (@p0,@p1)", conn);
                cmd.Parameters.AddWithValue("@p0", "CompanyID");
                cmd.Parameters.AddWithValue("@p1", "FICSysDBName");
                var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) p[r.GetString(0)] = Convert.ToString(r[1]);
                if (!p.TryGetValue("CompanyID", out var company) || !string.Equals(company, companyid, StringComparison.OrdinalIgnoreCase)
                    || !p.TryGetValue("FICSysDBName", out var fic) || string.IsNullOrWhiteSpace(fic))
                    return rows;
                b.InitialCatalog = fic;
            }
            using (var conn = new SqlConnection(b.ToString()))
            {
                conn.Open();
                var cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@p0", value);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) rows.Add(new[] { Convert.ToString(r[0]), Convert.ToString(r[1]), Convert.ToString(r[2]) });
            }
            return rows;
        }
    }
}
