/*
 * Keeps the bookkeeping for a local cache in a SQL Server database. The table FICLOCALCACHEOBJECT
 * holds one row per cached data table, with its creation and expiration times in UTC. SetCacheLog
 * creates that table when it is missing and rewrites the row, NeedLoad reads the row to decide
 * whether data must be reloaded, and UpdateCacheDataTable recomputes the expiration. BulkCopyTable
 * builds the cached copy itself and SetDataTableIndex indexes it. Most methods catch database
 * errors instead of letting them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FI.FIC.Contracts.DataObjects.BLObject;
using Zenlanix.Data;
using FI.FIC.Models;
using System.Data.SqlClient;
using System.Data;

namespace FI.FIC.DataProviders.HelpClass
{
    /// <summary>
    /// 缓存数据表的工具类
    /// </summary>
    public class CacheDataTableHelper
    {

        /// <summary>
        /// 查找其缓存数据表是否存在
        /// </summary>
        /// <param name="db">数据库访问句柄</param>
        /// <param name="dtName">缓存数据表名</param>
        /// <returns>true表示存在</returns>
        public static bool FindCacheDataTable(FIDbAccess db,string dtName)
        { 
            // Counts user tables (type 'U' in sysobjects) with exactly this name, passed as a
            // parameter placeholder; a failure here is not caught.
            int count=(int)db.GetRC1BySQL("select count(1) from sysobjects where type='U' and name={0}",dtName);
            return count > 0;
        }

        /// <summary>
        /// 是否需要重新加载
        /// </summary>
        /// <param name="db">数据库访问句柄</param>
        /// <param name="dt">要访问的数据表</param>
        /// <returns>true表示需要</returns>
        public static bool NeedLoad(FIDbAccess db, DataTableStructure dt,bool forceRefresh)
        {

            // Any failure of the first query, such as a missing FICLOCALCACHEOBJECT table, means
            // reload. forceRefresh is checked only after this query, so the query still runs when
            // a refresh is forced.
            bool hasCacheRecord;
            try
            {
                string sql = "select count(1) from FICLOCALCACHEOBJECT where [DataTableIID]={0}";
                hasCacheRecord = ((int)db.GetRC1BySQL(sql, dt.IID) > 0);
            }
            catch
            {
                //可能存在本地缓存表不存在
                return true;
            }
            //设定强制更新时
            if (forceRefresh)
            {
                return true;
            }

            bool isExpiration;
            try
            {
                if (hasCacheRecord)
                {
                    // Expiration is compared with getutcdate() because SetCacheLog stores
                    // CREATETIME and EXPIRATION in UTC.
                    string sql = "select count(1) from FICLOCALCACHEOBJECT where [DataTableIID]={0} and getutcdate()>[EXPIRATION]";
                    isExpiration = ((int)db.GetRC1BySQL(sql, dt.IID) > 0);
                }
                else
                {
                    isExpiration = false;
                }
            }
            catch
            {
                return true;
            }

            // Reload when there is no record or the record has expired; only an existing,
            // unexpired record returns false.
            if ((hasCacheRecord && isExpiration) || !hasCacheRecord)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 更新截止时间
        /// </summary>
        /// <param name="db">本地缓存数据库</param>
        /// <param name="dt">本地缓存数据表</param>
        public static void UpdateCacheDataTable(FIDbAccess db, DataTableStructure dt)
        {
            try
            {
                StringBuilder strBuild = new StringBuilder();
                // AppendFormat fills in only the refresh span, in whole seconds, and the {0} and
                // {1} appended next stay as placeholders for ExecSQL's parameters. For example, a
                // RefreshTimeSpan of 600 sets EXPIRATION to CREATETIME plus 600 seconds.
                strBuild.AppendFormat("UPDATE FICLOCALCACHEOBJECT SET [EXPIRATION]=DATEADD(SECOND,{0},CREATETIME)", (int)dt.RefreshTimeSpan);
                strBuild.Append(",[DataTableName]={0} WHERE [DataTableIID]={1}");
                db.ExecSQL(strBuild.ToString(), dt.DataTableName, dt.IID);
            }
            catch 
            { }
        }
         
        /// <summary>
        /// 返回当前的数据的更新时间
        /// </summary>
        /// <param name="db">本地缓存数据库</param>
        /// <param name="dtIID">本地缓存的表IID</param>
        /// <returns>返回当前的数据的更新时间</returns>
        public static DateTime GetCacheDataTableCacheTime(FIDbAccess db, string dtIID)
        {
            try
            {
                // Any error, such as a missing table, falls back to the current UTC time.
                return Convert.ToDateTime(db.GetRC1BySQL("select CreateTime from FICLOCALCACHEOBJECT where DataTableIID={0}", dtIID));
            }
            catch
            {
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// 设置表结构的Indexd
        /// </summary>
        /// <param name="db">缓存数据库</param>
        /// <param name="index">索引</param>
        /// <param name="dtName">创建索引的数据表</param>
        public static void SetDataTableIndex(FIDbAccess db, string index, string dtName)
        {
        	DataTableManager tManager = new DataTableManager();

            IEnumerable<IndexNode> r = tManager.GetIndexes(index);
            foreach (IndexNode indexDef in r)
            {
                try
                {
                    // Each index is created on its own with a 120-second timeout. A failing one is
                    // logged and the rest are still tried, and the timeout stays set on db
                    // afterwards.
                    db.CommandTimeout = 120;
                    db.ExecSQL(string.Format("create index [{0}] on [{1}]([{2}])", indexDef.Name, dtName, indexDef.Fields));
                }
                catch (Exception ex)
                {
                    //创建索引出错，记录日志，但忽略异常
                    FICHostEnvironment.WriteLogAsyc("Error", "FIC", "CreateIndex", ex.Message, ex.ToString());
                }
            }
        }

        /// <summary>
        /// 设置写入本地Cache的数据表记录
        /// </summary>
        /// <param name="db">本地缓存数据库</param>
        /// <param name="dt">本地缓存数据表</param>
        public static void SetCacheLog(FIDbAccess db, DataTableStructure dt)
        {
            try
            {
                string sqlCreate = @"
            if not exists (select 1
            from  sysobjects
           where  id = object_id('FICLOCALCACHEOBJECT')
            and   type = 'U')
            create table FICLOCALCACHEOBJECT (
   DataTableIID         varchar(50)     not null,
   DataTableName        nvarchar(100)     not null,
   CacheDataTableName   nvarchar(100)     not null,
   CREATETIME           datetime             null,
   EXPIRATION           datetime             null,
   constraint PK_FICLOCALCACHEOBJECT primary key (DataTableIID)
)
            ";
                db.ExecSQL(sqlCreate);

                DateTime UTCNow = DateTime.UtcNow;
                DateTime UTCAside;

                // Example: a RefreshTimeSpan of 3600 makes EXPIRATION one hour after CREATETIME.
                UTCAside = UTCNow.AddSeconds((int)dt.RefreshTimeSpan);
				string sqlInsert = @"insert into FICLOCALCACHEOBJECT(DataTableIID,DataTableName,CacheDataTableName,CREATETIME,EXPIRATION) 
                        values({0},{1},{2},{3},{4})";

                // Deleting first turns the insert into a replace by DataTableIID, which the
                // primary key on that column needs for a second write of the same table.
                db.ExecSQL("delete from FICLOCALCACHEOBJECT where DataTableIID={0}", dt.IID);
                db.ExecSQL(sqlInsert, dt.IID, dt.DataTableName, dt.CacheDataTableName, UTCNow, UTCAside);
            }
            catch(Exception ex)
            { }
        }


        /// <summary>
        /// 复制表数据
        /// </summary>
        /// <param name="dest"> 复制的目的地表名 </param>
        /// <param name="tb"> 要复制的数据表</param>
        /// <param name="schema">table的架构信息</param>
        public static void BulkCopyTable(string dest, DataTable tb, DataTable schema)
        {
            try
            {
                // Works on its own connection built from FICParams.FICExtDbConnectionString, not
                // on a FIDbAccess handle. The destination table is created from the data and
                // schema before any rows are copied.
                using (SqlConnection conn = new SqlConnection(FICParams.FICExtDbConnectionString))
                {
                    conn.Open();

                    SqlCommand cmd = new SqlCommand(FICUtility.GetCreateTableSQL(dest, tb, schema), conn);
                    cmd.ExecuteNonQuery();

                    SqlBulkCopy bulkCopy = new SqlBulkCopy(conn);
                    bulkCopy.DestinationTableName = string.Format("[{0}]", dest);
                    bulkCopy.BulkCopyTimeout = 180;
                    // Rows go to the server in batches of 2000, with a 180-second timeout for the
                    // whole copy.
                    bulkCopy.BatchSize = 2000;

                    try
                    {

                        bulkCopy.WriteToServer(tb);


                    }
                    catch
                    {
                        //如果不成功，把表删除了。
                        try
                        {
                            // A failed copy drops the partly filled table before rethrowing. The
                            // rethrow lands in the outer catch, so the caller gets no exception
                            // either way.
                            cmd.CommandText = string.Format("drop table [{0}]", dest);
                            cmd.ExecuteNonQuery();
                        }
                        catch
                        {
                        }
                        throw;
                    }
                }


            }
            catch
            {
            }
        }
    }
}
