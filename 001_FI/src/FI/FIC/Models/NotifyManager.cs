/*
 * Keeps an in-memory, id-ordered buffer of object-change messages and tells subscribers through
 * OnNotify when new ones arrive. Loading, unloading and message posting are all queued through
 * AddTask and run one at a time on a single thread-pool worker, so these steps never overlap.
 * While a connection is open, messages are inserted into the msg table and read back in id order.
 * A SqlDependency on the read query triggers the next read when the table changes. Without a
 * connection, messages are numbered and buffered locally instead. Readers call EnumNotify with the
 * last id they saw to walk the newer messages.
 */
using FI.FIC.Contracts;
using FI.FIC.Contracts.DataObjects.Enumeration;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;

namespace FI.FIC.Models
{
    /// <summary>
    /// 缓存数据变化情况
    /// </summary>

    public static class NotifyManager
    {

        #region 信息传递消息管理
        /// <summary>
        /// Pending work in FIFO order. The entry being run stays at index 0 until it finishes, so
        /// the count tells AddTask whether a worker is already active.
        /// </summary>
        static List<Action> _lstTask = new List<Action>();

        /// <summary>
        /// Worker loop. It runs the head task outside the lock so AddTask is not blocked, ignores
        /// any exception the task throws, then removes it. It exits once the list is empty, and the
        /// next AddTask starts a new worker.
        /// </summary>
        private static void TaskThread()
        {
            while (true)
            {
                Action atn;
                lock (_lstTask)
                {
                    atn = _lstTask.First();
                }
                try
                {
                    atn();
                }
                catch (Exception)
                {
                }
                // Removal and the empty check share one lock with AddTask. A task added just after
                // the last one finishes therefore sees a count of 1 and starts a fresh worker
                // rather than being left behind.
                lock (_lstTask)
                {
                    _lstTask.RemoveAt(0);
                    if (_lstTask.Count == 0) break;
                }
            }
        }

        /// <summary>
        /// 增加操作任务
        /// </summary>
        /// <param name="action"></param>
        internal static void AddTask(Action action)
        {
            lock (_lstTask)
            {
                _lstTask.Add(action);
                // Only the add that takes the list from empty to one item starts a worker; later
                // adds are picked up by the running loop.
                if (_lstTask.Count == 1)
                    ThreadPool.QueueUserWorkItem(obj => TaskThread());
            }
        }
        #endregion
        #region 消息通知

        #region 数据库操作
        /// <summary>
        /// Read on each use, so it always reflects the current
        /// FICHostEnvironment.FICDbConnectionString.
        /// </summary>
        private static string strCon { get { return FICHostEnvironment.FICDbConnectionString; } }
        /// <summary>
        /// 删除消息列表中的异步消息
        /// </summary>
        private static void AdjustBuffer()
        {
            lock (_lstMsg)
            {
                var count = _lstMsg.Count;
                // Trims only once the buffer reaches MAXNUM, then keeps the newest MAXNUM / 2
                // entries. With 2000 entries, 1000 are dropped; with 2300 entries, 1300 are
                // dropped, leaving 1000 either way.
                if (count >= MAXNUM)
                {
                    count -= MAXNUM / 2;
                    _lstMsg.RemoveRange(0, count);
                }
            }
        }

        /// <summary>
        /// Open connection while in database mode; null means OnAddMsg numbers and buffers messages
        /// in memory.
        /// </summary>
        private static SqlConnection _conn;
        /// <summary>
        /// 执行查询
        /// </summary>
        private static string sql
        {
            get
            {
                // Fetches only rows newer than the last buffered id (0 when the buffer is empty),
                // oldest first, so appending them keeps the buffer in id order.
                return "SELECT msg.id,msg.val FROM dbo.msg WHERE msg.id>" + Ver.ToString() + " order by msg.id asc";
            }
        }

        /// <summary>
        /// 消息预处理
        /// </summary>
        /// <param name="msg"></param>
        /// <returns>true 放弃消息 false 继续消息
        /// </returns>
        private static bool OnPreTranslateMessage(ObjectChangedMessage msg)
        {
            if (PreTranslateMessage != null)
                PreTranslateMessage(msg);
            // The hook sees every message, even those then dropped. A catalog at or above GCP_Ser
            // is dropped and never buffered.
            return msg.ObjectCatalog >= EMObjectChangedCatalog.GCP_Ser;
        }

        /// <summary>
        /// Runs one read and returns how many messages it buffered, without notifying. The
        /// SqlDependency is attached before the command executes so the notification covers this
        /// query. Errors from creating it are ignored, and the read still happens.
        /// </summary>
        private static int ReadMsg(SqlCommand cmd)
        {
            try
            {
                var dep = new SqlDependency(cmd);
                // _dep marks the newest subscription; each read replaces it.
                _dep = dep;
                dep.OnChange += (sender, e) =>
                {
                    // The change is handled on the task queue, and only if no newer read has
                    // replaced this dependency since, so a stale notification does not start a
                    // duplicate read.
                    AddTask(() =>
                    {
                        if (object.ReferenceEquals(_dep, dep))
                            ReadMsg();
                    });
                };
            }
            catch (Exception)
            {
            }
            var cnt = 0;
            SqlDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    try
                    {
                        // Column 1 holds the message text and column 0 its id, which becomes
                        // AutoIncrease and so the value Ver and EnumNotify work with. A row that
                        // fails to parse is skipped on its own.
                        var msg = ObjectChangedMessage.Parse(reader.GetString(1));
                        msg.AutoIncrease = (reader.GetValue(0) as IConvertible).ToInt64(null);
                        if (OnPreTranslateMessage(msg)) continue;
                        // Added under the _lstMsg lock so that readers never see the list mid-change.
                        lock (_lstMsg)
                        {
                            _lstMsg.Add(msg);
                        }
                        cnt++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception )
            {
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return cnt;
        }

        /// <summary>
        /// Reads with a fresh command built from the current Ver, which also registers a new
        /// dependency for the next change. Only when something was buffered does it trim and raise
        /// OnNotify.
        /// </summary>
        private static int ReadMsg()
        {
            int cnt = ReadMsg(new SqlCommand(sql, _conn));
            if (cnt > 0)
            {
                AdjustBuffer();
                FireNotify();
            }
            return cnt;
        }

        /// <summary>
        /// 监视连接状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnStateChange(object sender, StateChangeEventArgs e)
        {
            // A Closed state while _conn is still set means the connection dropped, and queuing
            // UnLoad then Load reconnects. OnUnLoad clears _conn and detaches this handler before
            // closing, so its own Close does not land here.
            if (_conn != null && e.CurrentState == ConnectionState.Closed)
            {
                UnLoad();
                Load();
            }
        }

        /// <summary>
        /// Runs on the task queue. It starts the dependency listener, opens the connection and does
        /// the first read, which registers the first dependency but raises no OnNotify. Any failure
        /// leaves _conn null, which puts OnAddMsg in memory mode.
        /// </summary>
        private static void OnLoad()
        {
            try
            {
                SqlDependency.Start(strCon);
                _conn = new SqlConnection(strCon);
                SqlCommand cmd = new SqlCommand(sql, _conn);
                _conn.Open();
                ReadMsg(cmd);
                _conn.StateChange += OnStateChange;
            }
            catch (Exception )
            {
                _conn = null;
            }
        }
        private static void OnUnLoad()
        {
            try
            {
                SqlDependency.Stop(strCon);
            }
            catch (Exception )
            {
            }
            // Clearing _conn before closing means any OnAddMsg run after this uses memory mode.
            var conn = _conn;
            _conn = null;
            if (conn != null)
            {
                conn.StateChange -= OnStateChange;
                conn.Close();
            }
        }
        #endregion

        #region 变化源存储列

        /// <summary>
        /// Buffer limit for AdjustBuffer and for the table trimming in OnAddMsg, where MAXNUM / 2
        /// (1000) is both the range kept and the step between trims.
        /// </summary>
        private static readonly int MAXNUM = 2000;
        /// <summary>
        /// Buffered messages in ascending AutoIncrease order; every access locks this list.
        /// </summary>
        private static List<ObjectChangedMessage> _lstMsg = new List<ObjectChangedMessage>();

        /// <summary>
        /// 当前版本
        /// </summary>
        public static long Ver
        {
            get
            {
                lock (_lstMsg)
                {
                    // Highest buffered id, or 0 when empty. It is the lower bound for the next
                    // database read and the base for local numbering.
                    return _lstMsg.Count > 0 ? _lstMsg.Last().AutoIncrease : 0;
                }
            }
        }

        #endregion


        /// <summary>
        /// 枚举消息
        /// </summary>
        public static Action OnNotify;

        /// <summary>
        /// Called on the task-queue thread, outside the _lstMsg lock, after new messages are
        /// buffered.
        /// </summary>
        private static void FireNotify()
        {
            if (OnNotify != null)
                OnNotify();
        }

        /// <summary>
        /// Calls func on each buffered message with AutoIncrease greater than v, oldest first,
        /// until func returns false or the buffer ends. The _lstMsg lock is held throughout, so
        /// func runs under it. Passing 0 walks the whole buffer; passing Ver or more calls nothing.
        /// </summary>
        public static void EnumNotify(long v, Func<ObjectChangedMessage, bool> func)
        {
            lock (_lstMsg)
            {
                var count = _lstMsg.Count;

                if (count == 0) return;

                long stop = _lstMsg[count - 1].AutoIncrease;
                // Ids rise by at least one per entry, so no entry before count - (stop - v) can
                // exceed v. This gives a lower bound, clamped to 0 when v is far behind. Example:
                // ids 1001..2000 (count 1000) and v = 1500 give start = 1000 - 500 = 500.
                int start = Math.Max((int)(count - (stop - v)), 0);
                var index = count;

                // Binary search for the first entry with AutoIncrease > v; finding v itself ends
                // it at the next index. In the example, the range narrows from [500, 1000) to
                // index 500, whose id is 1501.
                while (start < index)
                {
                    int mid = (start + index) / 2;
                    stop = _lstMsg[mid].AutoIncrease;
                    if (v < stop)
                    {
                        index = mid;
                        continue;
                    }
                    start = mid + 1;
                    if (v == stop) break;
                }
                while (start < count)
                {
                    if (!func(_lstMsg[start])) break;
                    start++;
                }
            }
        }

        /// <summary>
        /// Load and UnLoad only queue their work, so they return at once and run in call order
        /// alongside message posts.
        /// </summary>
        public static void Load()
        {
            AddTask(OnLoad);
        }

        public static void UnLoad()
        {
            AddTask(OnUnLoad);
        }

        /// <summary>
        /// 预转换消息
        /// </summary>
        public static Action<ObjectChangedMessage> PreTranslateMessage;
        private static void OnAddMsg(ObjectChangedMessage msg)
        {
            // Memory mode numbers the message Ver + 1. A dropped message is not added, so the next
            // one gets the same number.
            if (_conn == null)
            {
                lock (_lstMsg)
                {
                    msg.AutoIncrease = Ver + 1;
                    if (OnPreTranslateMessage(msg)) return;
                    _lstMsg.Add(msg);
                }
                AdjustBuffer();
                FireNotify();
                return;
            }
            // Database mode: the insert and the @@identity select run as one batch, so the reader
            // returns the new row's id.
            SqlCommand cmd = new SqlCommand("insert msg(val) values(@val);select @@identity", _conn);
            cmd.Parameters.Add(new SqlParameter("@val", msg.ToString()));
            SqlDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    var cvt = reader.GetValue(0) as IConvertible;
                    if (cvt != null)
                    {
                        var v = cvt.ToInt64(null);
                        // Every MAXNUM / 2 ids once past MAXNUM, rows older than the last 1000 are
                        // deleted. Id 3000 deletes ids below 2000; id 3500 deletes nothing.
                        if (v > MAXNUM && (v % (MAXNUM / 2)) == 0)
                        {
                            cmd = new SqlCommand("delete msg where id<" + (v - MAXNUM / 2), _conn);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // The message reaches the buffer only through this read, together with any rows
            // inserted by others since Ver.
            ReadMsg();
        }
        /// <summary>
        /// Batch form of OnAddMsg. The enumerable is walked here on the task thread, not when
        /// AddMsg was called.
        /// </summary>
        private static void OnAddMsg(IEnumerable<ObjectChangedMessage> ms)
        {
            if (_conn == null)
            {
                int cnt = 0;
                lock (_lstMsg)
                {
                    long v = Ver;
                    foreach (var msg in ms)
                    {
                        // Each message takes the next number before the filter, so a dropped one
                        // leaves a gap. From Ver 10, three messages with the second dropped are
                        // buffered as ids 11 and 13.
                        msg.AutoIncrease = ++v;
                        if (OnPreTranslateMessage(msg)) continue;
                        _lstMsg.Add(msg);
                        cnt++;
                    }
                }
                if (cnt > 0)
                {
                    AdjustBuffer();
                    FireNotify();
                }
                return;
            }
            // One command is reused, with only the parameter value changed per message.
            SqlCommand cmd = new SqlCommand("insert msg(val) values(@val);select @@identity", _conn);
            SqlParameter pm = new SqlParameter();
            pm.ParameterName = "@val";
            cmd.Parameters.Add(pm);

            long? gid = null;
            int cnt_ = 0;
            foreach (var msg in ms)
            {
                cnt_++;
                SqlDataReader reader = null;
                try
                {
                    pm.Value = msg.ToString();
                    reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        var cvt = reader.GetValue(0) as IConvertible;
                        if (cvt != null)
                        {
                            var v = cvt.ToInt64(null);
                            // gid stays null until an id hits the trimming step (above MAXNUM and
                            // a multiple of 1000). From then on it follows each later id, so the
                            // single delete after the loop uses the last id. Example: ids 2999,
                            // 3000 and 3001 give gid 3001 and delete ids below 2001.
                            if (!gid.HasValue)
                            {
                                if (v > MAXNUM && (v % (MAXNUM / 2)) == 0)
                                    gid = v;
                            }
                            else
                            {
                                gid = v;
                            }
                        }
                    }
                }
                catch (Exception )
                {
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }
            if (gid.HasValue)
            {
                cmd = new SqlCommand("delete msg where id<" + (gid - MAXNUM / 2), _conn);
                cmd.ExecuteNonQuery();
            }
            // cnt_ counts attempted inserts, failed ones included, so one read follows any
            // non-empty batch.
            if (cnt_ > 0)
            {
                ReadMsg();
            }

        }

        /// <summary>
        /// 添加消息
        /// </summary>
        /// <param name="msg"></param>
        public static void AddMsg(ObjectChangedMessage msg)
        {
            // Both AddMsg overloads queue the work, so messages are stored in call order and never
            // concurrently with Load or UnLoad.
            AddTask(() => OnAddMsg(msg));
        }

        public static void AddMsg(IEnumerable<ObjectChangedMessage> ms)
        {
            AddTask(() => OnAddMsg(ms));
        }
        /// <summary>
        /// post 事件
        /// </summary>
        /// <param name="catalog"></param>
        /// <param name="type"></param>
        /// <param name="key"></param>
        public static void PostNotify(EMObjectChangedCatalog catalog, EMObjectChangedType type, string key)
        {
            // Posts with an empty ClientIdentity.
            AddMsg(new ObjectChangedMessage { ObjectCatalog = catalog, ObjectType = type, ObjectKey = key, ClientIdentity = "" });
        }

        public static void PostNotify(EMObjectChangedCatalog catalog, EMObjectChangedType type, Guid id)
        {
            // The Guid's default hyphenated text form becomes the key.
            PostNotify(catalog, type, id.ToString());
        }

        #endregion

        /// <summary>
        /// Most recent SqlDependency; ReadMsg compares against it to ignore notifications from
        /// replaced ones.
        /// </summary>
        private static SqlDependency _dep = null;
    }
}
