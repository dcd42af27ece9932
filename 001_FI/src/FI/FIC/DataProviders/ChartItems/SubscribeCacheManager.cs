/*
 * Caches serialized objects in two stores. SetData and GetData use the host environment cache. The
 * Excel methods, removals and clears use the OBJECTCACHE table in the external database. Values
 * are JSON with type names, encoded as UTF-8 bytes. The static constructor tries to create the
 * table and starts a loop that never exits, deleting expired rows every four minutes. Write errors
 * are logged, and delete or clear errors are ignored. Reads return default(T) on a missing entry
 * or any failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Zenlanix.Data;
using System.Data;
using FI.FIC.Models;
using Newtonsoft.Json;

namespace FI.FIC.DataProviders.ChartItems
{
    /// <summary>
    /// Store the cells that can be combined in cache so that rendering might be improved.
    /// </summary>
    //RQC-1108
    public static class SubscribeCacheManager
    {
        /// <summary>
        /// Creation fails once the table exists; the static constructor ignores that error.
        /// </summary>
        const string CREATE_CACHETABLE_SQL = @"create table OBJECTCACHE(TOKEN nvarchar(150) not null,
                                                       CREATETIME datetime null default getdate(),
                                                       CHARTIID uniqueidentifier null,
                                                       DATATABLEIID uniqueidentifier null,
                                                       LASTACCESSTIME datetime null default getdate(),
                                                       EXPIRATION datetime not null,
                                                       REFNUM int default 1,
                                                       DATA varbinary(max) null,
                                                       constraint PK_OBJECTCACHE primary key nonclustered (TOKEN))";

        const string ROOT_NAME = "VALRITRA";
        const string ROOT_NAMESPACE = "VALRITRA.FIC";
        const string CLEAR_CACHE_SQL = @"DELETE FROM OBJECTCACHE WHERE EXPIRATION<GETDATE()";
        /// <summary>
        /// The row is deleted and then inserted, so a token has at most one row. Its expiry is the
        /// current server time plus the given number of seconds.
        /// </summary>
        const string SET_DATA_SQL = @"DELETE FROM OBJECTCACHE WHERE TOKEN={0}; INSERT INTO OBJECTCACHE(TOKEN,EXPIRATION,CHARTIID,DATATABLEIID,DATA) VALUES({1},DATEADD(SECOND,{2},GETDATE()),{3},{4},{5})";
        /// <summary>
        /// The access time and hit count are updated even for expired rows, but only unexpired data
        /// is returned. The token is passed twice because it fills two positions.
        /// </summary>
        const string GET_DATA_SQL = @"UPDATE OBJECTCACHE SET LASTACCESSTIME=GETDATE(),REFNUM=REFNUM+1 WHERE TOKEN={0};
                                            SELECT DATA FROM OBJECTCACHE  WHERE EXPIRATION>=GETDATE() AND TOKEN={1}";
        //for RQC-354
        const string Delete_Data_By_DataTableIID = @"DELETE FROM OBJECTCACHE WHERE DATATABLEIID={0}";
        //for RQC-354
        const string Delete_Data_By_ChartIID = @"DELETE FROM OBJECTCACHE WHERE CHARTIID={0}";
        const string Delete_Data_By_ChartIIDs = @"DELETE FROM OBJECTCACHE WHERE CHARTIID in ({0})";

        static SubscribeCacheManager()
        {
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(CREATE_CACHETABLE_SQL);
            }
            catch
            { }

            // Starts the cleanup loop once per process, on first use of this class.
            ThreadPool.QueueUserWorkItem((obj) => { GC(); });
        }

        private static byte[] SerializeDataContract(object obj)
        {
            return null;
        }

        private static object DeserializeDataContract(Type type, byte[] buffer)
        {
            return null;
        }

        private static byte[] SerializeData(object obj)
        {
            // Storing every type name lets DeserializeData rebuild the concrete runtime types, not
            // just the declared T. Null members are left out of the JSON.
            var STRIGN_TO_NULL_SETTINGS = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                TypeNameHandling = TypeNameHandling.All
            };


            string textSerialized = JsonConvert.SerializeObject(obj, Formatting.Indented, STRIGN_TO_NULL_SETTINGS);
            return Encoding.UTF8.GetBytes(textSerialized);
        }

        private static T DeserializeData<T>(byte[] buffer)
        {
            string textSerialized = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            return JsonConvert.DeserializeObject<T>(textSerialized,
                                    new JsonSerializerSettings
                                    {
                                        TypeNameHandling = TypeNameHandling.All,
                                    });
            
        }

        public static void SetExcelData(string token, object data,
                                        int timeoutseconds)
        {
            if (string.IsNullOrEmpty(token))
            { return; }
            // Storing null removes any existing entry for the token.
            if (data == null)
            { RemoveData(token); return; }

            try
            {
                // The chart and data table IIDs are stored as Guid.Empty. DeleteDataByChart and
                // DeleteDataByDataTable return early on Guid.Empty, so these rows go only by
                // expiry, RemoveData or Clear.
                byte[] dataBuffer = SerializeData(data);
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(SET_DATA_SQL,
                                                                        token, token, timeoutseconds, Guid.Empty, Guid.Empty, dataBuffer);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("ERROR", "FIC", "SubscribeCacheManager.SetExcelData", ex.Message, ex.ToString());
            }
        }

        public static void SetData(string token, object data,
                                            int timeoutseconds, string chartIID, string dataTableIID)
        {
            if (string.IsNullOrEmpty(token))
            { return; }
            if (data == null)
            { RemoveData(token); return; }

            try
            {
                byte[] dataBuffer = SerializeData(data);
                // The chart and data table IIDs are not passed on here; only the token and timeout
                // reach the host cache.
                FICHostEnvironment.SetCacheData(token, dataBuffer, timeoutseconds, false, DateTime.Now);
            }
            catch (Exception ex)
            {
                FICHostEnvironment.WriteLog("ERROR", "FIC", "SubscribeCacheManager.SetData", ex.Message, ex.ToString());
            }
        }

        public static T GetExcelData<T>(string token)
        {
            if (string.IsNullOrEmpty(token))
            { return default(T); }

            try
            {
                object buffer = (new FISqlConnection(FICParams.FICExtDbConnectionString)).GetRC1BySQL(GET_DATA_SQL, token, token);
                // A missing row, or an expired one that the select filtered out, returns
                // default(T) instead of failing.
                if (buffer == null || Convert.IsDBNull(buffer))
                { return default(T); }

                return DeserializeData<T>((byte[])buffer);
            }
            catch
            {
                return default(T);
            }
        }

        public static T GetData<T>(string token)
        {
            if (string.IsNullOrEmpty(token))
            { return default(T); }

            try
            {
                DateTime dt = DateTime.Now;
                object buffer = FICHostEnvironment.GetCacheData(token,false,ref dt);
                if (buffer == null || Convert.IsDBNull(buffer))
                { return default(T); }
                // A wrong buffer type or bad JSON throws, and the catch below turns that into
                // default(T).
                return DeserializeData<T>((byte[])buffer);
            }
            catch
            {
                return default(T);
            }
        }


        private static void GC()
        {
            while (true)
            {
                ClearCache();
                // Sleeps 4 minutes between passes; ClearCache ignores its own errors, so the loop
                // keeps running.
                Thread.Sleep(4 * 60 * 1000);
            }
        }

        public static void ClearCache()
        {
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(CLEAR_CACHE_SQL);
            }
            catch { }
        }

        public static void RemoveData(string token)
        {
            if (string.IsNullOrEmpty(token))
            { return; }
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL("DELETE FROM OBJECTCACHE WHERE TOKEN={0}", token);
            }
            catch { }
        }

        //for RQC-354
        public static void Clear()
        {
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL("DELETE FROM OBJECTCACHE");
            }
            catch { }

        }

        //for RQC-354
        public static void DeleteDataByChart(Guid chartIID)
        {
            if (chartIID == Guid.Empty)
            { return; }
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(Delete_Data_By_ChartIID, chartIID);
            }
            catch { }
        }
        //for RQC-354
        public static void DeleteDataByCharts(string chartIIDs)
        {
            if (string.IsNullOrEmpty(chartIIDs))
            { return; }
            var ids = new List<string>();
            // Accepts IIDs with or without single quotes, each separated by a comma. Entries that
            // are not GUIDs are dropped. For example, 'x','{guid}' keeps only the second,
            // rewritten as '{guid}'. If none parse, nothing is deleted.
            foreach (string item in chartIIDs.Split(','))
            {
                Guid id;
                if (Guid.TryParse(item.Trim().Trim('\''), out id))
                    ids.Add(string.Format("'{0}'", id));
            }
            // Only GUID strings rebuilt from parsing reach the IN list built by string.Format.
            if (ids.Count == 0)
            { return; }
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(string.Format(Delete_Data_By_ChartIIDs, string.Join(",", ids)));
            }
            catch { }
        }

        //for RQC-354 
        public static void DeleteDataByDataTable(Guid dataTableIID)
        {
            if (dataTableIID == Guid.Empty)
            { return; }
            try
            {
                (new FISqlConnection(FICParams.FICExtDbConnectionString)).ExecSQL(Delete_Data_By_DataTableIID, dataTableIID);
            }
            catch { }
        }
    }
}
