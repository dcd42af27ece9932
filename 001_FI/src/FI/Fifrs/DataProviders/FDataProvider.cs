using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using FI.FIC;
using FI.FIC.Contracts.DataObjects.FRS;
using FI.FIC.FrsCalculator;
using FI.Fifrs.DataProviders.Common;
using Zenlanix.Data;

namespace FI.Fifrs.DataProviders
{
    /// <summary>
    /// Access to the ledger data providers of FRS: assemblies stored in table DataProvider_G5
    /// whose types implement IFifrsDataProvider (see GetProviderType). Imports write into the FRS
    /// data database.
    /// </summary>
    public static class FDataProvider
    {
        private static readonly Dictionary<string, Type> _ProviderTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The provider type of the ledger: the assembly and type set on its data source (table
        /// DataSource), or else the assembly named by SourceDataProvider_G5 with its first type
        /// that implements IFifrsDataProvider.
        /// </summary>
        private static Type GetProviderType(int ledgerid)
        {
            GLDataSource ds = DataSourceManager.GetDataSource(ledgerid);
            string assemblyname = ds == null ? "" : (ds.AssemblyName ?? "").Trim();
            string typename = ds == null ? "" : (ds.TypeName ?? "").Trim();
            if (assemblyname == "")
            {
                assemblyname = (FRSParam.FrsSourceDataProvider ?? "").Split(',')[0].Trim();
                typename = "";
            }
            if (assemblyname == "")
                return null;
            string key = assemblyname + "|" + typename;
            lock (_ProviderTypes)
            {
                Type t;
                if (_ProviderTypes.TryGetValue(key, out t))
                    return t;
                byte[] dll = FRPTService.FRSDB.GetRC1BySQL("select Content from DataProvider_G5 where Assembly={0}", assemblyname) as byte[];
                if (dll != null)
                {
                    foreach (Type type in Assembly.Load(dll).GetExportedTypes())
                    {
                        if (!type.IsAbstract && typeof(IFifrsDataProvider).IsAssignableFrom(type)
                            && (typename == "" || type.FullName == typename))
                        {
                            t = type;
                            break;
                        }
                    }
                }
                _ProviderTypes[key] = t;
                return t;
            }
        }

        /// <summary>
        /// The provider that serves the ledger, or null when none is set up.
        /// </summary>
        public static IFifrsDataProvider GetProvider(int ledgerid)
        {
            Type t = GetProviderType(ledgerid);
            return t == null ? null : (IFifrsDataProvider)Activator.CreateInstance(t);
        }

        /// <summary>
        /// The provider when it can also present transactions itself, else null.
        /// </summary>
        public static IFifrsDataProvider2 GetProvider2(int ledgerid)
        {
            return GetProvider(ledgerid) as IFifrsDataProvider2;
        }

        /// <summary>
        /// Replaces the monthly ledger values (MonthlyData) of the years fromyear to toyear by
        /// those the provider returns.
        /// </summary>
        public static void ImportGLValue(int fromyear, int toyear)
        {
            IFifrsDataProvider provider = GetProvider(0);
            if (provider == null)
                throw new Exception("No data provider is set up (SourceDataProvider_G5).");
            DataTable dt = provider.GetGLValues(fromyear, toyear);
            using (FISqlTransaction tran = new FISqlTransaction(FRSParam.FrsDataDbConnectionString))
            {
                tran.CommandTimeout = 300;
                tran.ExecSQL("delete from MonthlyData where AYear>={0} and AYear<={1}", fromyear, toyear);
                if (dt != null && dt.Rows.Count > 0)
                    tran.BulkCopy(dt, "MonthlyData");
                tran.Commit();
            }
        }

        /// <summary>
        /// Adds the rows of the spreadsheet tables (columns as in SPData) to SPDATA.
        /// </summary>
        public static void ImportSPData(DataTable[] tables)
        {
            if (tables == null)
                return;
            using (FISqlTransaction tran = new FISqlTransaction(FRSParam.FrsDataDbConnectionString))
            {
                tran.CommandTimeout = 300;
                foreach (DataTable dt in tables)
                {
                    if (dt != null && dt.Rows.Count > 0)
                        tran.BulkCopy(dt, "SPDATA");
                }
                tran.Commit();
            }
        }
    }
}
