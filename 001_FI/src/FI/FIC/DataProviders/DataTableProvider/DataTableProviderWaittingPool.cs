/*
 * Coordinates concurrent requests for the same data table by key. The first caller for a key is
 * told to load the data, and later callers get the same pool object and are told to wait or that
 * the data is ready, depending on its State. The pool object carries Data, State, Error and timing
 * fields for all callers of that key to share. Entries leave the pool through Remove, either at
 * once or after a delay on a thread-pool thread, and every dictionary access is serialized on
 * SycObj.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace FI.FIC.DataProviders.DataTableProvider
{
    /// <summary>
    /// 数据源等待池对象
    /// </summary>
    class DPWaittingPoolObject
    {
        public DataTable Data;
        public DPWattingPoolState State;
        public Exception Error;
        private int _RefCount;
        public int ReferenceCount { get { return _RefCount; } }
        /// <summary>
        /// Interlocked keeps concurrent increments and decrements from being lost, even when they
        /// happen outside the pool lock.
        /// </summary>
        public void Addref() { Interlocked.Increment(ref _RefCount); }
        public void Decref() { Interlocked.Decrement(ref _RefCount); }
        public string Key = string.Empty;
        public DateTime StartTime = DateTime.Now;
        public DateTime FinishTime = DateTime.Now;
    }

    static class DataTableProviderWaittingPool
    {
        private static readonly object SycObj = new object();
        private static readonly Dictionary<string, DPWaittingPoolObject> WaittingPool
            = new Dictionary<string, DPWaittingPoolObject>();

        //超时时间
        private const int EXPIRED_SECOND = 2;

        /// <summary>
        /// This is how many milliseconds Remove_ sleeps before dropping an entry, so the entry
        /// stays visible to Waitting for 5 seconds after Remove is called.
        /// </summary>
        private const int REMOVE_DELAY = 5 * 1000;

        #region 移除超时无用的数据
        /// <summary>
        /// 移除指定超时的数据
        /// </summary>
        /// <param name="key"></param>
        public static void Remove(string key)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(Remove_), key);
        }

        public static void Remove(string key,bool immediately)
        {
            if (immediately)
            {
                lock(SycObj)
                {
                    // Removing a key that is no longer in the pool does nothing, so a repeated or
                    // late removal has no effect.
                    WaittingPool.Remove(key.ToString());
                }
            }
            else
            {
                Remove(key);
            }
        }

        static void Remove_(object key)
        {
            // The sleep holds a thread-pool thread for the whole delay.
            Thread.Sleep(REMOVE_DELAY);
            lock (SycObj)
            {
                WaittingPool.Remove(key.ToString());
            }
        }
        #endregion


        #region 请求数据等待通语
        /// <summary>
        /// 请求数据获得请求方式
        /// </summary>
        /// <param name="key"></param>
        /// <param name="rst"></param>
        /// <returns></returns>
        public static DPWaittingPoolBehavor Waitting(string key, out DPWaittingPoolObject rst)
        {
            lock (SycObj)
            {
                //不存在，则创建
                if (!WaittingPool.TryGetValue(key, out rst))
                {
                    // The creator takes the first reference, so the count is 1, and each later
                    // caller for the key adds one more.
                    rst = new DPWaittingPoolObject() { Key = key };
                    rst.Addref();
                    WaittingPool.Add(key, rst);
                    return DPWaittingPoolBehavor.ToLoadData;
                }

                //已存在
                rst.Addref();
                if (rst.State == DPWattingPoolState.Loading)
                    return DPWaittingPoolBehavor.Waitting;

                //已加载
                return DPWaittingPoolBehavor.AlreadyPrepared;
            }



        }
        #endregion


    }

}
