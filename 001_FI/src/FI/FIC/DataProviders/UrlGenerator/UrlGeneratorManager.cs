/*
 * Manages URL generator plug-ins: stores uploaded plug-in assemblies and their generator records
 * in the database, lists and deletes them, and hands out live IUrlGenerator instances. Plug-in
 * code is loaded in a private AppDomain through a UrlGeneratorAssembly proxy.
 * SetUrlGeneratorAssembly creates or reuses that domain, and every use ends with Unload, which
 * restarts a one-shot timer so the domain is unloaded only after two minutes without use.
 * lockObject guards the domain, proxy and timer, and calls that use the proxy hold it for the
 * whole call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using FI.FIC.Contracts.DataObjects.BaseObject;
using FI.FIC.Models;
using Zenlanix;
using VALRITRA.FI.UrlGenerator;
using BaseObject = FI.FIC.Contracts.DataObjects.BaseObject;


namespace FI.FIC.DataProviders.UrlGenerator
{
    public class UrlGeneratorManager
    {
        /// <summary>
        /// The plug-in domain; null when none exists.
        /// </summary>
        private AppDomain _domain;
        private Timer _timer;
        /// <summary>
        /// Idle time in milliseconds (two minutes) before TimerDispose unloads the domain.
        /// </summary>
        private const int _delay = 120000;
        /// <summary>
        /// Proxy to the UrlGeneratorAssembly instance in _domain; null after the domain is
        /// unloaded.
        /// </summary>
        private UrlGeneratorAssembly urlGeneratorAssembly;

        public BaseObject.UrlGenerator[] GetUrlGeneratorByAssembly(byte[] rawAssembly)
        {
            try
            {
                // Reuses the live plugin domain, or creates one when there is none, so no
                // earlier domain is left untracked.
                List<UrlGenerator> gens;
                // The lock is held across setup and the proxy call, so TimerDispose cannot unload
                // the domain in between. SetUrlGeneratorAssembly takes the same lock again, which
                // Monitor allows for the thread that already owns it.
                lock (lockObject)
                {
                    SetUrlGeneratorAssembly();
                    gens = urlGeneratorAssembly.GetUrlGeneratorByAssembly(rawAssembly);
                }
                var allGens = new List<BaseObject.UrlGenerator>();
                foreach (var item in gens)
                {
                    // Copies each entry into the contract type; AssemblyId is not copied.
                    BaseObject.UrlGenerator itemN = new BaseObject.UrlGenerator()
                    {
                        UrlGeneratorID = item.UrlGeneratorID,
                        Name = item.Name,
                        Description = item.Description,
                        RunDLL = item.RunDLL,
                        FullClassName = item.FullClassName,
                        Version = item.Version,
                        OrderIndex = item.OrderIndex,
                        Params = item.Params.ToList()
                    };
                    allGens.Add(itemN);
                }
                return allGens.ToArray();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs on both success and failure, so the idle timer restarts after every
                // listing.
                Unload();
            }
            return null;
        }


        public DataTable GetUrlGenerators(string userID)
        {
            // Rows come back sorted by OrderIndex, the position assigned when they were saved.
            var sql = @"select [UrlGeneratorID],[Name],[Description],[RunDLL],[FullClassName],[Version],[OrderIndex],[AssemblyID] from UrlGenerator order by orderindex";
            return ManagerBase.FICDbAccess.GetDataTableBySQL(sql);
        }

        public IUrlGenerator GetIUrlGenerator(string urlGeneratorId)
        {
            IUrlGenerator urlGenerator;
            // The cache is checked under its own lock, but the database load runs outside it. Two
            // threads that miss the same ID may both load it, and the later store wins.
            lock (dicUrlGenerator)
            {
                if (dicUrlGenerator.TryGetValue(urlGeneratorId, out urlGenerator))
                {
                    return urlGenerator;
                }
            }
            urlGenerator = LoadFromDataBase(urlGeneratorId);
            // A null result is not cached, so an unknown ID queries the database on every call.
            if (urlGenerator != null)
            {
                lock (dicUrlGenerator)
                {
                    dicUrlGenerator[urlGeneratorId] = urlGenerator;
                }
            }
            return urlGenerator;
        }

        private IUrlGenerator LoadFromDataBase(string urlGeneratorId)
        {
            IUrlGenerator urlGenerator = null;
            try
            {
                //取出assembly 文件
                string sql =
                    @"select urlgeneratorfile.*, urlgenerator.fullclassname from urlgeneratorfile 
                                            left join urlgenerator on urlgeneratorfile.iid = urlgenerator.assemblyid
                                            where urlgenerator.urlgeneratorid={0}";
                // The ID fills the {0} placeholder; only the first row's Content and fullclassname
                // are used.
                DataTable dt = ManagerBase.FICDbAccess.GetDataTableBySQL(sql, urlGeneratorId);
                if (dt != null && dt.Rows.Count > 0)
                {
                    var rawDatas = (byte[])dt.Rows[0]["Content"];
                    lock (lockObject)
                    {
                        SetUrlGeneratorAssembly();
                        urlGenerator = urlGeneratorAssembly.GetIUrlGenerator(rawDatas, dt.Rows[0]["fullclassname"].ToString());
                    }
                }
                return urlGenerator;
            }
            finally
            {
                // Restarts the idle timer even when no row matched or loading threw.
                Unload();
            }
        }

        private void Unload()
        {

            lock (lockObject)
            {
                // The timer is created once without a due time and armed by the Change call below.
                // Each call moves the deadline to _delay from now with no repeat period (-1), so
                // the domain is unloaded only after 120000 ms in which no call reaches here.
                if (_timer == null)
                {
                    _timer = new Timer(TimerDispose);
                }
                //如果_delay时间内，前面的线程没有调用此方法，就会先执行dispose
                _timer.Change(_delay, -1);
            }
        }
        private void TimerDispose(object state)
        {
            lock (lockObject)
            {
                if (_timer != null)
                {
                    // The timer is disposed and cleared, so the next Unload creates a new one.
                    _timer.Dispose();
                    _timer = null;
                }
                if (_domain != null)
                {
                    try
                    {
                        // Unload failures are swallowed so that the fields below are still reset.
                        AppDomain.Unload(_domain);
                    }
                    catch
                    {
                    }
                    _domain = null;
                }
                // Clearing the proxy makes the next SetUrlGeneratorAssembly build a new domain.
                urlGeneratorAssembly = null;
            }
        }

        private void SetUrlGeneratorAssembly()
        {
            // The new domain shares this application's base directory and probes its bin folder,
            // so it can load the assembly that defines UrlGeneratorAssembly.
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                PrivateBinPath = "bin"
            };
            lock (lockObject)
            {
                // A live domain is reused: generators cached from it must stay usable.
                if (_domain != null && urlGeneratorAssembly != null)
                {
                    return;
                }
                // A domain without a proxy is unloaded and replaced, so at most one plug-in domain
                // is tracked.
                if (_domain != null)
                {
                    try
                    {
                        AppDomain.Unload(_domain);
                    }
                    catch
                    {
                    }
                    _domain = null;
                    urlGeneratorAssembly = null;
                }
                _domain = AppDomain.CreateDomain("Url Generator Domain", null, setup);
            }
            try
            {
                Type type = typeof(UrlGeneratorAssembly);
                // Creates UrlGeneratorAssembly inside _domain and returns a proxy, so plug-in
                // bytes are loaded in that domain and released when it is unloaded. This runs
                // after the local lock is released, but both callers in this class already hold
                // lockObject around the call.
                urlGeneratorAssembly = (UrlGeneratorAssembly)_domain.CreateInstanceAndUnwrap(type.Assembly.GetName().FullName, type.FullName);
            }
            catch (Exception ex)
            {
                // Wraps any failure in the same error code the proxy uses and passes the original
                // exception along.
                throw FIError.Exception(1694630166, ex);
            }
        }

        public void SaveUrlGenerator(byte[] gentorStream)
        {
            // Reading the assembly also goes through the plug-in domain and restarts its idle
            // timer.
            var gens = (GetUrlGeneratorByAssembly(gentorStream)).ToList();
            string sql = @"select UrlGeneratorID, Version, OrderIndex, AssemblyID from UrlGenerator";
            var dt = ManagerBase.FICDbAccess.GetDataTableBySQL(sql);
            Action actExecSql = null;
            DataRow dr = null;
            var assemblyGuid = Guid.Empty;


            // First pass: the first uploaded generator whose ID already exists (compared
            // case-insensitively) decides which stored assembly this upload replaces.
            foreach (var item in gens)
            {
                dr = null;
                foreach (DataRow r in dt.Rows)
                {
                    if (string.Equals(item.UrlGeneratorID.ToString(), r["UrlGeneratorID"].ToString(),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        dr = r;
                        break;
                    }
                }
                if (dr != null)
                {
                    break;//找到bui的guid，跳出，新插入的记录需要使用该guid
                }
            }
            var isInsert = true;
            // On a match, that row's AssemblyID is reused for the file and any new generator rows,
            // and the file is updated. Otherwise a new ID is made and the file is inserted, so an
            // assembly with no generators still inserts a file row.
            if (dr != null)
            {
                assemblyGuid = new Guid(dr["AssemblyID"].ToString());
                isInsert = false;
            }
            else
            {
                assemblyGuid = Guid.NewGuid();
            }
            foreach (var item in gens)
            {
                dr = null;
                foreach (DataRow r in dt.Rows)
                {
                    if (string.Equals(item.UrlGeneratorID.ToString(), r["UrlGeneratorID"].ToString(),
                        StringComparison.OrdinalIgnoreCase))
                    {
                        dr = r;
                        break;
                    }
                }
                //不允许安装版本低的
                if (dr != null)
                {
                    var version = dr["Version"].ToString();
                    Version newVer, oldVer;
                    if (Version.TryParse(item.Version, out newVer) && Version.TryParse(version, out oldVer)
                        ? newVer < oldVer
                        : string.Compare(item.Version, version, true) < 0)
                        throw FIError.Exception(1694658758, string.Format("The higher version of the generator [{0}] already exists.", item.Name));
                }
                String sql2 = "";
                BaseObject.UrlGenerator itu2 = item;
                if (dr != null)
                {
                    // Statements are only queued here and run once every generator has passed the
                    // version check, so a rejected upload writes nothing.
                    actExecSql += () =>
                                      {
                                          sql2 = @"update UrlGenerator set Name={0},Description={1},RunDLL={2},FullClassName={3},Version={4} where UrlGeneratorID={5}";
                                          ManagerBase.FICDbAccess.ExecSQL(sql2, itu2.Name, itu2.Description, itu2.RunDLL,
                                              itu2.FullClassName, itu2.Version, itu2.UrlGeneratorID.ToString());
                                          //删除URL源没有的参数
                                          var paramValues = new List<object> { itu2.UrlGeneratorID.ToString() };
                                          // Removes saved URL parameter values whose names the new
                                          // version no longer declares. BuildPlaceholders appends
                                          // the names after the ID in paramValues, and an empty
                                          // name list still yields one placeholder bound to an
                                          // empty string.
                                          sql2 = @"delete from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where UrlGeneratorID={0}) and ParamName not in (" + BuildPlaceholders(paramValues, itu2.Params) + ")";
                                          ManagerBase.FICDbAccess.ExecSQL(sql2, paramValues.ToArray());
                                      };
                }
                else
                {
                    actExecSql += () =>
                                      {
                                          sql2 = @"insert into UrlGenerator(UrlGeneratorID, Name, Description, RunDLL, FullClassName, Version, OrderIndex, AssemblyID) Values({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7})";
                                          // OrderIndex is the stored row count, so all generators
                                          // inserted in one upload share the same index.
                                          ManagerBase.FICDbAccess.ExecSQL(sql2, itu2.UrlGeneratorID.ToString(), itu2.Name, itu2.Description,
                                              itu2.RunDLL, itu2.FullClassName, itu2.Version, dt.Rows.Count, assemblyGuid);
                                      };
                }
            }
            if (actExecSql != null) actExecSql();

            // 保存文件表
            if (isInsert)
            {
                sql = @"insert into UrlGeneratorFile(Content, IID) Values({0},{1})";
            }
            else
            {
                sql = @"update UrlGeneratorFile set Content={0} where IID = {1}";
            }
            // The file row is written after the generator rows and is keyed by assemblyGuid.
            ManagerBase.FICDbAccess.ExecSQL(sql, gentorStream, assemblyGuid);
        }


        /// <summary>
        /// 得到被引用的插件
        /// </summary>
        /// <returns></returns>
        public string[] GetReferencedGenerator(string[] generatorIIs)
        {
            var references = new List<string>();
            // Null or empty input returns an empty array without running a query.
            if (generatorIIs == null || generatorIIs.Length == 0)
            {
                return references.ToArray();
            }
            var values = new List<object>();
            string str = BuildPlaceholders(values, generatorIIs);
            // Returns, once each, every given ID that at least one URL drill-down still uses.
            string sql = "select distinct UrlGeneratorID from DrilldownForUrl where UrlGeneratorID in(" + str + ")";
            references = ManagerBase.FICDbAccess.GetDataTableBySQL(sql, values.ToArray()).AsEnumerable().Select(r => r["UrlGeneratorID"].ToString()).ToList();
            return references.ToArray();
        }

        /// <summary>
        /// 批量删除URL生成器及其引用
        /// </summary>
        /// <returns></returns>
        public void DeleteUrlGeneratorFile(string[] generatorIIs)
        {
            var values = new List<object>();
            // Placeholder numbering continues across calls into one values list. For example, two
            // IDs give {0},{1}, then {2},{3}, then {4},{5}, with the IDs repeated three times in
            // values.
            string str1 = BuildPlaceholders(values, generatorIIs);
            string str2 = BuildPlaceholders(values, generatorIIs);
            string str3 = BuildPlaceholders(values, generatorIIs);
            string sql = "";
            // Order matters: parameter values are found through DrilldownForUrl before those rows
            // are deleted. After that, URL drill-downs left with no DrilldownForUrl row are
            // removed, along with assembly files no longer used by any generator.
            sql = @"delete from UrlGenerator where UrlGeneratorID in(" + str1 + @");
delete from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where UrlGeneratorID in (" + str2 + @"));
delete from DrilldownForUrl where UrlGeneratorID in (" + str3 + @");
delete from Drilldown where Type =" + ((int)DrilldownType.URL).ToString() + @" and IID not in (select distinct DrilldownIID from DrilldownForUrl);
delete from UrlGeneratorFile where IID not in (select distinct AssemblyID from UrlGenerator );
";
            ManagerBase.FICDbAccess.ExecSQL(sql, values.ToArray());

        }

        private static string BuildPlaceholders(List<object> values, IEnumerable<string> items)
        {
            var placeholders = new List<string>();
            foreach (string item in items)
            {
                // Each placeholder index is values.Count before the add, so numbering follows
                // whatever earlier calls appended. Example: values holding one ID, with items a
                // and b, gives "{1},{2}".
                placeholders.Add("{" + values.Count + "}");
                values.Add(item);
            }
            if (placeholders.Count == 0)
            {
                // An empty item list yields one placeholder bound to an empty string, so the SQL
                // "in ()" list is never empty.
                placeholders.Add("{" + values.Count + "}");
                values.Add(string.Empty);
            }
            return string.Join(",", placeholders.ToArray());
        }


        /// <summary>
        /// Cache of loaded generators keyed by generator ID using the default case-sensitive
        /// comparer; guarded by its own lock.
        /// </summary>
        readonly Dictionary<string, IUrlGenerator> dicUrlGenerator = new Dictionary<string, IUrlGenerator>();
        /// <summary>
        /// Guards _domain, _timer and urlGeneratorAssembly.
        /// </summary>
        readonly object lockObject = new object();
    }
}
