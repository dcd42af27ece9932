/*
 * Reads and deletes the DataSource registry, and merges several registered sources into one new
 * budget table. Creating a merge target happens in a fixed order: a new DATASOURCE row is inserted
 * first, then inside one data transaction the physical table is created, and rows are read from
 * every listed source and summed by key. YTD and QTD totals are then computed and the result is
 * bulk-inserted. The three instance fields carry the working state between these steps, so
 * `MergeDataSoure` is the only entry point that sets them up correctly, and one instance should
 * not run two merges at once.
 */
using Zenlanix.Data;
using Zenlanix.ServiceModel;
using FI.FIC.Contracts.DataObjects.FRS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace FI.FIC.FrsCalculator
{
    public class DataSourceManager
    {
        /// <summary>
        /// Month totals per department|location|full account|year key, mapping month number to the
        /// summed MTD amount; `CalcTotal` reads it to build YTD and QTD, and it is set to null once
        /// those are written.
        /// </summary>
        Dictionary<string, Dictionary<int, decimal>> dicDatas;
        /// <summary>
        /// One pending output row per key plus month; its MTDAmount is the running sum across all
        /// sources, and the other columns come from the first source row seen for that key.
        /// </summary>
        Dictionary<string, DataRow> dicDataRows;
        /// <summary>
        /// In-memory copy of the target table's columns, filled only in `CalcYtdAndQtd` and then
        /// bulk-copied; `InitDataTable` must run before `CreateDataNewRow`, which calls `NewRow` on
        /// it.
        /// </summary>
        DataTable _dtDatas;

        public static GLDataSource[] LoadDataSource()
        {
            List<GLDataSource> dataSourceList = new List<GLDataSource>();
            // Every registered source, ordered by orderid, so callers and `GetDataSourceString`
            // see them in display order.
            DataTable dt = FRPTService.GetDataTableBySQL(@"select ID,SrcName,TableName,Filter,Assembly,TypeName from DataSource order by orderid");
            foreach (DataRow dr in dt.Rows)
            {
                GLDataSource ds = new GLDataSource()
                {
                    ID = RPTPubFun.GetFieldIntValue(dr["ID"]),
                    Name = RPTPubFun.GetFieldStringValue(dr["SrcName"]),
                    Tablename = RPTPubFun.GetFieldStringValue(dr["TableName"]),
                    Filter = RPTPubFun.GetFieldStringValue(dr["Filter"]),
                    AssemblyName = RPTPubFun.GetFieldStringValue(dr["Assembly"]),
                    TypeName = RPTPubFun.GetFieldStringValue(dr["TypeName"])
                };
                dataSourceList.Add(ds);
            }
            return dataSourceList.ToArray();
        }

        internal static GLDataSource GetDataSource(int i)
        {
            // Reloads the whole list on each call and scans it; when no ID matches, the caller
            // gets a built-in GL source with ID 0 on table MonthlyData instead of null.
            foreach (GLDataSource ds in LoadDataSource())
            {
                if (ds.ID == i)
                    return ds;
            }
            return new GLDataSource() { ID = 0, Name = "GL", Tablename = "MonthlyData" };
        }

        internal static GLDataSource GetDataSource(string name)
        {
            foreach (GLDataSource ds in LoadDataSource())
            {
                // The name match is ordinal and ignores case, so "gl" finds "GL"; the fallback
                // below is the same ID 0 GL/MonthlyData source as in the ID overload.
                if (string.Compare(name, ds.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    return ds;
            }
            return new GLDataSource() { ID = 0, Name = "GL", Tablename = "MonthlyData" };
        }

        internal static GLDataSource[] LoadDataSourceForPull()
        {
            List<GLDataSource> dataSourceList = new List<GLDataSource>();
            // Only IDs below 100; merged budget sources always get IDs of 101 or more, so they are
            // left out here.
            DataTable dt = FRPTService.GetDataTableBySQL(@"select ID,SrcName,TableName,Filter,Assembly,TypeName from DataSource where ID<100 order by orderid");
            foreach (DataRow dr in dt.Rows)
            {
                GLDataSource ds = new GLDataSource()
                {
                    ID = RPTPubFun.GetFieldIntValue(dr["ID"]),
                    Name = RPTPubFun.GetFieldStringValue(dr["SrcName"]),
                    Tablename = RPTPubFun.GetFieldStringValue(dr["TableName"]),
                    Filter = RPTPubFun.GetFieldStringValue(dr["Filter"]),
                    AssemblyName = RPTPubFun.GetFieldStringValue(dr["Assembly"]),
                    TypeName = RPTPubFun.GetFieldStringValue(dr["TypeName"])
                };
                dataSourceList.Add(ds);
            }
            return dataSourceList.ToArray();
        }

        public static string GetDataSourceString()
        {
            GLDataSource[] ds = LoadDataSource();
            // The two characters are separators: c1 joins an ID to its name and c2 joins entries,
            // e.g. sources (1,"GL") and (2,"Plan") give "1ªGL«2ªPlan"; no sources give "".
            char c1 = 'ª';
            char c2 = '«';
            string xml = "";
            foreach (GLDataSource ds1 in ds)
            {
                string xml1 = ds1.ID + c1.ToString() + ds1.Name;
                // Each entry contains at least the ID and c1, so it is never empty, and `xml ==
                // ""` is true only before the first entry is added.
                if (xml == "") xml = xml1;
                else xml += c2 + xml1;
            }
            return xml;
        }

        internal static GLDataSource LoadDataSource(int ID)
        {
            // Single-row lookup; when the ID is not found the returned object has ID 0 and empty
            // other fields, which `DeleteDataSource` then treats as a protected ID.
            DataTable dtGL = FRPTService.GetDatatable(@"select ID,SrcName,TableName,Filter,Assembly,TypeName from DataSource where ID={0}", ID);
            GLDataSource gl = new GLDataSource();
            if (dtGL.Rows.Count > 0)
            {
                gl.ID = RPTPubFun.GetFieldIntValue(dtGL.Rows[0]["ID"]);
                gl.Name = RPTPubFun.GetFieldStringValue(dtGL.Rows[0]["SrcName"]);
                gl.Tablename = RPTPubFun.GetFieldStringValue(dtGL.Rows[0]["TableName"]);
                gl.Filter = RPTPubFun.GetFieldStringValue(dtGL.Rows[0]["Filter"]);
                gl.AssemblyName = RPTPubFun.GetFieldStringValue(dtGL.Rows[0]["Assembly"]);
                gl.TypeName = RPTPubFun.GetFieldStringValue(dtGL.Rows[0]["TypeName"]);
            }
            else
            {
                gl.ID = 0;
            }
            return gl;
        }

        /// <summary>
        /// 是否可以删除
        /// </summary>
        /// <param name="ledgerID"></param>
        /// <returns></returns>
        static bool CanDelete(int ledgerID)
        {
            // -1 always passes; for any other ID, deletion is allowed only when no TABLECOLS row
            // refers to it as LEDGERID.
            if (ledgerID == -1) return true;
            return FRPTService.GetRC1Int(string.Format("SELECT COUNT(*) FROM TABLECOLS WHERE LEDGERID={0}", ledgerID)) == 0;
        }

        public static void DeleteDataSource(int id)
        {
            GLDataSource info = LoadDataSource(id);
            // IDs below 100, including the 0 returned for a missing row, are never deleted; only
            // rows created by the merge path (101 and up) can be removed.
            if (info.ID < 100) return;
            // A source with no table name is left untouched, and neither its row nor any table is
            // removed.
            if (!string.IsNullOrEmpty(info.Tablename))
            {
                if (!CanDelete(info.ID))
                {
                    // Thrown while the source is still referenced from TABLECOLS, before anything
                    // has been deleted.
                    throw new Exception("BGT003");
                }
                // The registry row is deleted first, and the physical table is dropped afterwards
                // by a separate call, only if it exists as a user table.
                FRPTService.ExecSQL(string.Format("delete from DataSource where ID={0}", info.ID));

                //DROP TABLE 
                string sqlDropTables = string.Format(@"if exists (select 1 from  sysobjects where  id = object_id('{0}') and type = 'U')
                                            drop table [{0}];", info.Tablename);
                FRPTService.ExecDataSQL(sqlDropTables);
            }
        }

        #region 合并数据

        /// <summary>
        /// 合并实际数据
        /// </summary>
        /// <param name="dataSources"></param>
        /// <param name="ledgerID"></param>
        public  void MergeDataSoure(List<string> dataSources, string ledgerID)
        {
            //生成数据源数据库表
            string tableName = GetDataSourceDBTableName(ledgerID);
            // Fresh maps for each merge, so totals from an earlier call on the same instance are
            // not carried over.
            dicDatas = new Dictionary<string, Dictionary<int, decimal>>();
            dicDataRows = new Dictionary<string, DataRow>();
           
            // Must run before `InitDatas`, because `CreateDataNewRow` builds rows from `_dtDatas`.
            InitDataTable();

            // The DATASOURCE row was inserted above, before this transaction began, so a rollback
            // here does not remove it; it is deleted separately when the merge fails.
            using (FISqlTransaction tran = FRPTService.BeginDataDbTransaction())
            {
                try
                {
                    //创建表
                    CreateTable(tableName, tran);

                    //初始化数据
                    InitDatas(dataSources, tran);

                    //计算YTD和QTD
                    CalcYtdAndQtd(tableName, tran);

                    // Table creation, the bulk insert and the index changes all become visible
                    // only at this commit.
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Rollback errors are swallowed so that the registry cleanup below and the
                        // rethrow still happen.
                        tran.Rollback();
                    }
                    catch (Exception) { }                 
                    try
                    {
                        // Removes the registry row inserted by `GetDataSourceDBTableName`, matched
                        // by the generated table name, so a failed merge does not leave a name
                        // that would make a retry throw BCL072.
                        FRPTService.ExecSQL(@"DELETE FROM DATASOURCE WHERE TableName={0}", tableName);
                    }
                    catch (Exception) { }
                    throw ex;
                }
                finally
                {
                    // The connection is closed whether the merge succeeds or fails.
                    tran.Connection.Close();
                }
            }           
        }      

        /// <summary>
        /// 创建表
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="tran"></param>
        void CreateTable(string tableName, FISqlTransaction tran)
        {
            #region SQL
            // Creates the table only when no user table with that name exists; its column names
            // mirror the ones `InitDataTable` builds, which the bulk copy writes into.
            string sql = string.Format(@"if not exists (select 1 from  sysobjects where  id = object_id('{0}') and type = 'U')
                                                CREATE TABLE [{0}](
	                                            [LocationID] [varchar](50) NULL,
	                                            [DepartmentID] [varchar](50) NULL,
	                                            [Account] [varchar](30) NULL,
	                                            [SubAccount] [varchar](12) NULL,
	                                            [AYear] [int] NOT NULL,
	                                            [AMonth] [int] NOT NULL,
	                                            [YTDAmount] [numeric](14, 2) NOT NULL,
	                                            [MTDAmount] [numeric](14, 2) NOT NULL,
	                                            [QTDAmount] [numeric](14, 2) NULL,
	                                            [Comment] [varchar](254) NULL,
	                                            [AYM] [varchar](10) NULL,
	                                            [FullAccount] [varchar](30) NULL,
	                                            [SRC] [int] NULL,
	                                            [OriAccount] [varchar](50) NULL,
	                                            [OriDepartmentID] [varchar](50) NULL,
	                                            [OriLocationID] [varchar](50) NULL,
	                                            [OriSubAccount] [varchar](50) NULL,
	                                            [OriFullAccount] [varchar](50) NULL
                                            ) ON [PRIMARY]"
                                    , tableName);
            #endregion
            FRPTService.ExecSQL(sql, tran);
        }

        /// <summary>
        /// 根据帐套id获取数据字段 
        /// </summary>
        /// <param name="ledgerID"></param>
        /// <returns></returns>
        string GetDataSourceTableName(string ledgerID)
        {
            #region SQL
            string sql = @"SELECT TableName FROM DATASOURCE WHERE SrcName={0}";
            #endregion

            // Used as an existence check: a non-empty result means a source with this SrcName is
            // already registered.
            return FRPTService.GetRC1String(sql, ledgerID);
        }

        /// <summary>
        /// 根据id返回数据表字段
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        string GetDataSourceTableName(int id)
        {
            #region SQL
            string sql = @"SELECT TableName FROM DATASOURCE WHERE ID={0}";
            #endregion

            // Resolves a source ID to its physical table; an empty result makes `InitDatas` skip
            // that source.
            return FRPTService.GetRC1String(sql, id);
        }

        /// <summary>
        /// 根据帐套id生成数据表字段
        /// </summary>
        /// <returns></returns>
        string GetDataSourceDBTableName(string ledgerID)
        {
            #region SQL
            string sql = @"SELECT MAX(ID) AS ID,MAX(ORDERID) AS ORDERID FROM DATASOURCE";
            #endregion
            string tableName;
            // A ledger name may be registered only once, so an existing match aborts with BCL072
            // before anything is inserted.
            string gLTableName = GetDataSourceTableName(ledgerID);
            if (!string.IsNullOrEmpty(gLTableName))
            {
                throw new Exception("BCL072");
            }
            DataTable dt = FRPTService.GetDatatable(sql);
            if (dt.Rows.Count > 0)
            {
                // New IDs are the next odd number above the current maximum, floored at 100: max
                // 57 becomes 100 and then 101, max 101 gives 103, and max 104 gives 105. Merged
                // sources therefore always sit at 101 or above, outside the range that
                // `LoadDataSourceForPull` and `DeleteDataSource` protect.
                int id = Convert.ToInt32(dt.Rows[0]["ID"]);
                if (id < 100)
                {
                    id = 100;
                }
                id = id % 2 == 0 ? id + 1 : id + 2;
                int orderID = Convert.ToInt32(dt.Rows[0]["ORDERID"]) + 1;
                // Table names are "BUDGET_" plus a GUID with hyphens removed (32 hex digits), so
                // each merge gets a table name distinct from existing ones.
                string dataSourceTableName = "BUDGET_" + Guid.NewGuid().ToString().Replace("-", "");
                #region SQL
                sql = @"INSERT INTO DATASOURCE (ID,SrcName,OrderID,TableName) VALUES ({0},{1},{2},{3})";
                #endregion

                // This insert runs outside the merge transaction, which is why `MergeDataSoure`
                // deletes the row itself on failure.
                FRPTService.ExecSQL(sql, id, ledgerID, orderID, dataSourceTableName);
                tableName = dataSourceTableName;
            }
            else
            {
                throw new Exception(@"Data error!");
            }
            return tableName;
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="dataSources"></param>
        /// <param name="tran"></param>
        private void InitDatas(List<string> dataSources, FISqlTransaction tran)
        {
            // Each entry is a source ID as text and is parsed with `Convert.ToInt32`, so
            // non-numeric entries throw; the same ID listed twice is read twice and counted twice.
            foreach (string dataSource in dataSources)
            {
                //获取对应数据表名称
                string tName = GetDataSourceTableName(Convert.ToInt32(dataSource));
                if (!string.IsNullOrEmpty(tName))
                {
                    // The source is read through the merge transaction, so the whole table is
                    // loaded into memory at once.
                    DataTable sourceTable = tran.GetDataTableBySQL(string.Format(@"select * from [{0}]", tName));
                    if (sourceTable.Rows.Count > 0)
                    {
                        foreach (DataRow dr in sourceTable.Rows)
                        {
                            string departmentID = dr["DepartmentID"].ToString();
                            string locationID = dr["LocationID"].ToString();
                            string fullAccount = dr["FullAccount"].ToString();
                            string ayear = dr["AYear"].ToString();
                            int amonth = Convert.ToInt32(dr["AMonth"].ToString());
                            decimal mtdAmount = Convert.ToDecimal(dr["MTDAmount"]);
                            // The key leaves out Account and SubAccount except through
                            // FullAccount, so rows that share department, location, full account
                            // and year are combined even when they come from different sources.
                            string strKey = GetDataKey(departmentID, locationID, fullAccount, ayear);


                            string rowKey = GetDataRowKey(strKey, amonth);
                            // Same key and month: only MTDAmount is added to the first row. If
                            // source A has month 2 MTD 10 and source B has month 2 MTD 5 for the
                            // same key, the output row has 15, and its Account and Ori* columns
                            // come from A.
                            if (dicDataRows.ContainsKey(rowKey))
                            {
                                DataRow nr = dicDataRows[rowKey];
                                nr["MTDAmount"] = Convert.ToDecimal(nr["MTDAmount"]) + mtdAmount;
                              
                            }
                            else
                            {
                                dicDataRows.Add(rowKey, CreateDataNewRow(dr));
                            }

                            // The same amount also goes into the per-key month map, so month sums
                            // here equal the MTD of the matching pending row, which `CalcTotal`
                            // relies on.
                            if (dicDatas.ContainsKey(strKey))
                            {
                                if (dicDatas[strKey].ContainsKey(amonth))
                                {
                                    dicDatas[strKey][amonth] = dicDatas[strKey][amonth] + mtdAmount;
                                }
                                else
                                {
                                    dicDatas[strKey].Add(amonth, mtdAmount);
                                }
                            }
                            else
                            {
                                Dictionary<int, decimal> temp = new Dictionary<int, decimal>();
                                temp.Add(amonth, mtdAmount);
                                dicDatas.Add(strKey, temp);
                            }
                        }                    
                    }
                }
            }
        }

        /// <summary>
        /// 创建新数据行
        /// </summary>
        /// <param name="r"></param>
        /// <returns></returns>
        DataRow CreateDataNewRow(DataRow r)
        {
            // The row is detached: it is held only in `dicDataRows` until `CalcYtdAndQtd` adds it
            // to `_dtDatas`.
            DataRow newRow = _dtDatas.NewRow();
            newRow["Account"] = r["Account"];
            newRow["SubAccount"] = r["SubAccount"];
            newRow["AMonth"] = r["AMonth"];
            newRow["AYear"] = r["AYear"];
            newRow["AYM"] = r["AYM"];
            newRow["Comment"] = "";
            newRow["DepartmentID"] = r["DepartmentID"];
            newRow["LocationID"] = r["LocationID"];
            newRow["FullAccount"] = r["FullAccount"];
            // Comment and SRC are fixed rather than copied, so merged rows do not keep the
            // source's SRC value.
            newRow["SRC"] = 0;            
            newRow["OriAccount"] = r["OriAccount"];
            newRow["OriSubAccount"] = r["OriSubAccount"];
            newRow["OriFullAccount"] = r["OriFullAccount"];
            newRow["OriDepartmentID"] = r["OriDepartmentID"];
            newRow["OriLocationID"] = r["OriLocationID"];
            newRow["MTDAmount"] = r["MTDAmount"];
            // YTD and QTD are placeholders, overwritten in `CalcYtdAndQtd` once every source has
            // been summed.
            newRow["YTDAmount"] = 0;
            newRow["QTDAmount"] = 0;
            return newRow;
        }

        /// <summary>
        /// 初始化数据表
        /// </summary>
        void InitDataTable()
        {
            _dtDatas = new DataTable();
            // Every column is typed string, so numbers and amounts are kept as text here; later
            // code such as `Convert.ToInt32(dr["AMonth"])` parses them back.
            _dtDatas.Columns.Add("LocationID", typeof(string));
            _dtDatas.Columns.Add("DepartmentID", typeof(string));
            _dtDatas.Columns.Add("Account", typeof(string));
            _dtDatas.Columns.Add("SubAccount", typeof(string));
            _dtDatas.Columns.Add("AYear", typeof(string));
            _dtDatas.Columns.Add("AMonth", typeof(string));
            _dtDatas.Columns.Add("YTDAmount", typeof(string));
            _dtDatas.Columns.Add("MTDAmount", typeof(string));
            _dtDatas.Columns.Add("QTDAmount", typeof(string));
            _dtDatas.Columns.Add("Comment", typeof(string));
            _dtDatas.Columns.Add("AYM", typeof(string));
            _dtDatas.Columns.Add("FullAccount", typeof(string));
            _dtDatas.Columns.Add("SRC", typeof(string));           
            _dtDatas.Columns.Add("OriAccount", typeof(string));
            _dtDatas.Columns.Add("OriDepartmentID", typeof(string));
            _dtDatas.Columns.Add("OriLocationID", typeof(string));
            _dtDatas.Columns.Add("OriSubAccount", typeof(string));
            _dtDatas.Columns.Add("OriFullAccount", typeof(string));
        }

        /// <summary>
        /// 计算YTD和QTD
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="tran"></param>
        private void CalcYtdAndQtd(string tableName, FISqlTransaction tran)
        {
            foreach (KeyValuePair<string, DataRow> kv in dicDataRows)
            {
                // Detached rows join the table only now, after all sources have been summed, so
                // each key and month appears once.
                _dtDatas.Rows.Add(kv.Value);
            }

            foreach (DataRow dr in _dtDatas.Rows)
            {
                int from, to;
                decimal ytd, qtd;
                // The stored month is a string and must parse as an integer here, or the merge
                // fails and rolls back.
                int month = Convert.ToInt32(dr["AMonth"]);
                //获取qtd月份范围
                CalcQTDMonth(month, out from, out to);
                //添加key
                string key = GetDataKey(dr["DepartmentID"].ToString(), dr["LocationID"].ToString(), dr["FullAccount"].ToString(),
                    dr["AYear"].ToString());
                //计算总数
                CalcTotal(month, from, key, out ytd, out qtd);
                dr["QTDAmount"] = qtd;
                dr["YTDAmount"] = ytd;
            }

            // After this the month map is gone, so `CalcTotal` only works between `InitDatas` and
            // this line; a new merge recreates it.
            dicDatas = null;
          
            //先删除索引，再批量插入数据
            DropBudgetDataIndexes(tableName, tran);
            // Indexes are dropped before the bulk insert and recreated after it. On a freshly
            // created table none exist yet, so the drop matters only when the table was already
            // there, since `CreateTable` skips existing ones.
            _dtDatas.TableName = tableName;
            tran.BulkCopy(_dtDatas, tableName);
            CreateBudgetDataIndexes(tableName, tran);
        }

        /// <summary>
        /// 数据主键
        /// </summary>
        /// <param name="departmentID"></param>
        /// <param name="locationID"></param>
        /// <param name="fullAccount"></param>
        /// <param name="ayear"></param>
        /// <returns></returns>
        string GetDataKey(string departmentID, string locationID, string fullAccount, string ayear)
        {
            // Joins with "|", e.g. ("D1","L1","4000","2") gives "D1|L1|4000|2"; it is shared by
            // `InitDatas` and `CalcYtdAndQtd`, so both must build it from the same column values.
            return departmentID + "|" + locationID + "|" + fullAccount + "|" + ayear;
        }

        /// <summary>
        /// 数据行主键
        /// </summary>
        /// <param name="key"></param>
        /// <param name="amonth"></param>
        /// <returns></returns>
        string GetDataRowKey(string key, int amonth)
        {
            // Adds the month to the data key, e.g. "D1|L1|4000|2|3", giving one pending output row
            // per month.
            return key + "|" + amonth.ToString();
        }

        /// <summary>
        /// 季度月份
        /// </summary>
        /// <param name="month"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        void CalcQTDMonth(int month, out int from, out int to)
        {
            // Maps a month to its calendar quarter, e.g. 8 gives 7..9; any value outside 1..12
            // falls into the first quarter, 1..3.
            switch (month)
            {
                case 1:
                case 2:
                case 3:
                    from = 1;
                    to = 3;
                    break;
                case 4:
                case 5:
                case 6:
                    from = 4;
                    to = 6;
                    break;
                case 7:
                case 8:
                case 9:
                    from = 7;
                    to = 9;
                    break;
                case 10:
                case 11:
                case 12:
                    from = 10;
                    to = 12;
                    break;
                default:
                    from = 1;
                    to = 3;
                    break;
            }
        }

        /// <summary>
        /// 计算YTD和QTD金额
        /// </summary>
        /// <param name="baseMonth"></param>
        /// <param name="fromMonth"></param>
        /// <param name="key"></param>
        /// <param name="ytd"></param>
        /// <param name="qtd"></param>
        void CalcTotal(int baseMonth, int fromMonth, string key, out decimal ytd, out decimal qtd)
        {
            // With no entry for the key, both totals stay 0.
            ytd = 0;
            qtd = 0;
            Dictionary<int, decimal> dic;
            if (dicDatas.TryGetValue(key, out dic))
            {
                foreach (KeyValuePair<int, decimal> kv in dic)
                {
                    // Sample month map {1:100, 4:20, 5:30, 6:40} with baseMonth 5 and fromMonth 4:
                    // YTD is 100+20+30 = 150 and QTD is 20+30 = 50, while month 6 is excluded from
                    // both because it lies after the base month.
                    if (kv.Key >= 1 && kv.Key <= baseMonth)
                    {
                        ytd += kv.Value;
                    }
                    if (kv.Key >= fromMonth && kv.Key <= baseMonth)
                    {
                        qtd += kv.Value;
                    }
                }
            }
        }

        /// <summary>
        /// 创建索引
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="tran"></param>
        void CreateBudgetDataIndexes(string tableName, FISqlTransaction tran)
        {
            // Each of the four nonclustered indexes (AYM, DepartmentID, FullAccount, LocationID)
            // is created only if it is missing, and runs inside the merge transaction, so a
            // rollback also undoes it.
            FRPTService.ExecSQL($@"
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_aymmd' AND object_id = OBJECT_ID('{tableName}'))
                        CREATE NONCLUSTERED INDEX [idx_aymmd] ON {tableName}([AYM]);
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_dptidmd' AND object_id = OBJECT_ID('{tableName}'))
                        CREATE NONCLUSTERED INDEX [idx_dptidmd] ON {tableName}([DepartmentID]);
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_fullaccount' AND object_id = OBJECT_ID('{tableName}'))
                        CREATE NONCLUSTERED INDEX [idx_fullaccount] ON {tableName}([FullAccount]);
                    IF NOT EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_locidmd' AND object_id = OBJECT_ID('{tableName}'))
                        CREATE NONCLUSTERED INDEX [idx_locidmd] ON {tableName}([LocationID]);
                ", tran);
        }

        /// <summary>
        /// 删除索引
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="tran"></param>
        void DropBudgetDataIndexes(string tableName, FISqlTransaction tran)
        {
            // Each index is dropped only if present, so running this on a table without them is a
            // no-op.
            FRPTService.ExecSQL($@"
                    IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_aymmd' AND object_id = OBJECT_ID('{tableName}'))
                        DROP INDEX [idx_aymmd] ON {tableName};
                    IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_dptidmd' AND object_id = OBJECT_ID('{tableName}'))
                        DROP INDEX [idx_dptidmd] ON {tableName};
                    IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_fullaccount' AND object_id = OBJECT_ID('{tableName}'))
                        DROP INDEX [idx_fullaccount] ON {tableName};
                    IF EXISTS (SELECT * FROM sys.indexes WHERE name = 'idx_locidmd' AND object_id = OBJECT_ID('{tableName}'))
                        DROP INDEX [idx_locidmd] ON {tableName};
                ", tran);
        }

        #endregion

    }
}
