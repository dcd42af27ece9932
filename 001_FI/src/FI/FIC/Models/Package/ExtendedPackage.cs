/*
 * Extension methods that move data between SQL Server and ADO.NET DataSets inside an
 * FISqlTransaction, and that build package export data. Each database helper creates a SqlCommand
 * from the transaction's connection and enlists it in the transaction. It then builds SQL text
 * from table, column or property names, with positional parameters for the values, and executes
 * it. The entity helpers (Add, Update, Delete, Save, GetObject) find the key through a primary-key
 * attribute on T and read values through DataHelper.GetObjectMapping. GetExportObjectData first
 * reads object IIDs per kind from an input DataSet and fetches each kind's tables in SQL batches;
 * it then gathers category IDs from the fetched rows, so categories are fetched last.
 */
using Zenlanix.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace FI.FIC.Models.Package
{
    public static partial class ExtendedPackage
    {
        /// <summary>
        /// Reads a DataSet from XML bytes that carry their own schema, so tables and column types
        /// come from the bytes. A null or zero-length array yields null, not an empty DataSet, so
        /// callers must check for null.
        /// </summary>
        public static DataSet ToDataSet(this byte[] data)
        {
            if(data != null && data.Length > 0 )
            {
                var ds = new DataSet();
                using (var ms = new System.IO.MemoryStream(data))
                {
                    // ReadSchema takes table and column definitions from the inline schema, which
                    // ToBytes always writes, so the two methods round-trip a DataSet.
                    ds.ReadXml(ms, XmlReadMode.ReadSchema);
                }
                return ds;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Serializes a DataSet to XML bytes with its schema embedded; a null DataSet yields null,
        /// mirroring ToDataSet.
        /// </summary>
        public static byte[] ToBytes(this DataSet ds)
        {
            byte[] result;
            if (ds!=null)
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    // WriteSchema keeps column types; without it ToDataSet would read every column
                    // back as a string.
                    ds.WriteXml(ms, XmlWriteMode.WriteSchema);
                    result = ms.ToArray();
                }
            }
            else
            {
                return null;
            }
            return result;
        }
        /// <summary>
        /// A package counts as third-party when its Contructor value differs from
        /// FICLicense.CompanyID; a null package is treated as not third-party.
        /// </summary>
        public static bool IsThirdParty(this FI.FIC.Contracts.DataObjects.BaseObject.PackageInfo package)
        {
            if (package!=null)
            {
                return package.Contructor != FICLicense.CompanyID;
            }
            return false;
        }
        /// <summary>
        /// Runs arbitrary SQL inside the transaction and returns every result set; Fill adds one
        /// table per result set, named Table, Table1 and so on.
        /// </summary>
        public static DataSet GetDataSetBySQL(this FISqlTransaction db, string sql)
        {
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            // SqlClient refuses to execute a command on a connection with a pending local
            // transaction unless the command's Transaction is set, so every helper here assigns it
            // before executing.
            cmd.Transaction = (SqlTransaction)db.Transaction;
            cmd.CommandText = sql;
            // Uses the transaction's CommandTimeout instead of the SqlCommand default of 30
            // seconds.
            cmd.CommandTimeout = db.CommandTimeout;
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataSet result = new DataSet();
            adapter.Fill(result);
            return result;
        }
        /// <summary>
        /// Maps a DataColumn's CLR type to the SqlDbType used for adapter parameters. Any type not
        /// listed, such as string, long or double, falls back to NVarChar, so a long column is sent
        /// as NVarChar and converted by the server.
        /// </summary>
        private static SqlDbType ConvertType(Type t)
        {
            if (t == typeof(int))
            {
                return SqlDbType.Int;
            }
            else if (t == typeof(bool))
            {
                return SqlDbType.Bit;
            }
            else if (t == typeof(Guid))
            {
                return SqlDbType.UniqueIdentifier;
            }
            else if (t == typeof(byte[]))
            {
                return SqlDbType.VarBinary;
            }
            else if (t == typeof(DateTime))
            {
                // DateTime2 is used because it accepts the whole .NET DateTime range, while
                // SqlDbType.DateTime starts at the year 1753.
                return SqlDbType.DateTime2;
            }
            else if (t == typeof(decimal))
            {
                return SqlDbType.Decimal;
            }
            return SqlDbType.NVarChar;
        }
        /// <summary>
        /// Inserts the table's rows through a SqlDataAdapter that has only an InsertCommand. Update
        /// runs that insert once per row in the Added state, so rows meant for insertion must not
        /// have been accepted. A Modified or Deleted row makes the adapter throw, because it has no
        /// update or delete command. The return value is the number of rows affected.
        /// </summary>
        public static int SaveDataTable(this FISqlTransaction db, DataTable table, params string[] ignores)
        {
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            var fields = new List<string>();
            var fieldValues = new List<string>();
            for (var i = 0; i < table.Columns.Count; i++)
            {
                var col = table.Columns[i];
                // Ignored names are matched case-sensitively. Ignored columns are left out of the
                // insert, so the database supplies their values, for example an identity or a
                // default.
                if (!ignores.Contains(col.ColumnName))
                {
                    fields.Add("[" + col.ColumnName + "]");
                    // Parameters are named by column index, not by their position in the field
                    // list. With three columns and the second one ignored, the values are @p0 and
                    // @p2.
                    var value = "@p" + i;
                    fieldValues.Add(value);
                    var p = new System.Data.SqlClient.SqlParameter(value, ConvertType(col.DataType));
                    // SourceColumn makes the adapter copy each row's value for this column into
                    // the parameter before every insert.
                    p.SourceColumn = col.ColumnName;
                    cmd.Parameters.Add(p);
                }
            }
            // The table and column names are wrapped in brackets, so names containing spaces or
            // reserved words still work.
            cmd.CommandText = "insert into [" + table.TableName + "](" + string.Join(",", fields) + ") values(" + string.Join(",", fieldValues) + ")";

            var adapter = new SqlDataAdapter()
            {
                InsertCommand = cmd
            };
            // Returns the total number of rows the adapter's commands affected.
            return adapter.Update(table);
        }

        /// <summary>
        /// 将数据表格存储到数据库（存在则更新，不存在则新建）
        /// </summary>
        /// <param name="table"></param>
        /// <param name="key"></param>
        /// <param name="ignores"></param>
        /// <returns></returns>
        public static int SaveDataTableWithKey(this FISqlTransaction db, DataTable table, string key, params string[] ignores)
        {
            //insert
            var insertCmd = (SqlCommand)db.Connection.CreateCommand();
            // The insert, update and delete commands all share the one transaction, so all of the
            // adapter's row changes commit or roll back together.
            insertCmd.Transaction = (SqlTransaction)db.Transaction;
            //update
            var updateCmd = (SqlCommand)db.Connection.CreateCommand();
            updateCmd.Transaction = (SqlTransaction)db.Transaction;
            //delete
            var deleteCmd = (SqlCommand)db.Connection.CreateCommand();
            deleteCmd.Transaction = (SqlTransaction)db.Transaction;
            // One pass over the columns builds all three statements. Insert and update parameters
            // are named @p plus the column name, unlike the index naming in SaveDataTable.
            var insertFields = new List<string>();
            var insertFieldValues = new List<string>();
            var updateFields = new List<string>();
            for (var i = 0; i < table.Columns.Count; i++)
            {
                var col = table.Columns[i];
                if (!ignores.Contains(col.ColumnName))
                {
                    // The key column is matched case-insensitively. It is kept out of the SET
                    // list, so the update never changes the key, and it becomes the delete
                    // command's only parameter.
                    if(string.Compare(col.ColumnName, key, true)!=0)
                    {
                        updateFields.Add("[" + col.ColumnName + "]=@p" + col.ColumnName);
                    }
                    else
                    {
                        // The delete parameter is named from the key argument, not the column
                        // name, so it always matches the "=@p" + key text in the delete's WHERE
                        // clause.
                        var p0 = new System.Data.SqlClient.SqlParameter("@p" + key, ConvertType(col.DataType));
                        p0.SourceColumn = col.ColumnName;
                        deleteCmd.Parameters.Add(p0);
                    }
                    insertFields.Add("[" + col.ColumnName + "]");
                    var value = "@p" + col.ColumnName;
                    insertFieldValues.Add(value);
                    #region insert 参数
                    {
                        // Each command gets its own SqlParameter object, because one parameter
                        // instance cannot belong to two commands' collections; adding it twice
                        // throws.
                        var p = new System.Data.SqlClient.SqlParameter(value, ConvertType(col.DataType));
                        p.SourceColumn = col.ColumnName;
                        insertCmd.Parameters.Add(p);
                    }
                    #endregion
                    #region update 参数
                    {
                        var p = new System.Data.SqlClient.SqlParameter(value, ConvertType(col.DataType));
                        p.SourceColumn = col.ColumnName;
                        updateCmd.Parameters.Add(p);
                    }
                    #endregion
                }
            }
            //insert
            insertCmd.CommandText = "insert into [" + table.TableName + "](" + string.Join(",", insertFields) + ") values(" + string.Join(",", insertFieldValues) + ")";
            //update
            updateCmd.CommandText = "update [" + table.TableName + "] set " + string.Join(",", updateFields) + " where [" + key + "]=@p" + key ;
            //delete
            deleteCmd.CommandText = "delete from [" + table.TableName + "] where [" + key + "]=@p" + key;

            var adapter = new SqlDataAdapter()
            {
                InsertCommand = insertCmd,
                UpdateCommand = updateCmd,
                DeleteCommand = deleteCmd
            };
            // The adapter picks the command from each row's RowState, not from a lookup in the
            // database: Added rows are inserted, Modified rows updated and Deleted rows deleted,
            // while Unchanged rows are skipped. A row loaded and then edited is updated, and a row
            // created with NewRow is inserted.
            return adapter.Update(table);
        }

        /// <summary>
        /// Finds a public instance property on T marked FIDatatablePrimaryKey and returns the first
        /// one the scan meets. The column name comes from the property's single
        /// FIDatatableColumnMappingAttribute, or from a new attribute built from the property name.
        /// When no property is marked, both the result and pi are null, and the callers treat that
        /// as an error.
        /// </summary>
        private static FIDatatableColumnMappingAttribute GetPrimaryKey<T>(out PropertyInfo pi)
        {
            //regular properties
            var members = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty | BindingFlags.SetProperty);
            foreach (var m in members)
            {
                var keys = m.GetCustomAttributes(typeof(FI.FIC.Contracts.FIDatatablePrimaryKey), true) as FI.FIC.Contracts.FIDatatablePrimaryKey[];
                if (keys != null && keys.Length > 0)
                {
                    pi = m;
                    var attrs = m.GetCustomAttributes(typeof(Zenlanix.Data.FIDatatableColumnMappingAttribute), true) as Zenlanix.Data.FIDatatableColumnMappingAttribute[];
                    // Only exactly one mapping attribute is honoured; zero or several fall back to
                    // the property name.
                    if (attrs != null && attrs.Length == 1)
                    {
                        return attrs[0];
                    }
                    else
                    {
                        return new FIDatatableColumnMappingAttribute(m.Name);
                    }
                }
            }
            pi = null;
            return null;
        }

        /// <summary>
        /// 检查字段是否存在
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static bool CheckFieldsExistance(this FISqlTransaction db, string tableName, params FieldKeyValue[] keys)
        {
            // Counts rows of tableName whose fields equal the given values and reports whether any
            // exist. The keys {Name,"a"} and {Type,1} give "select count(*) from T where Name=@p0
            // and Type=@p1". With no keys there is no WHERE clause, so the result is true for any
            // non-empty table. Table and field names are inserted unbracketed.
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            string filter = "select count(*) from " + tableName;
            if (keys.Length>0)
            {
                filter += " where" ;
                for (var i = 0; i < keys.Length; i++)
                {
                    filter += ((i > 0 ? " and " : " ") + keys[i].Key + "=@p" + i);
                    // Values are bound as parameters, with the type inferred from each value by
                    // AddWithValue; only the names become part of the SQL text.
                    cmd.Parameters.AddWithValue("@p" + i, keys[i].Value);
                }
            }
            cmd.CommandText = filter;
            cmd.CommandTimeout = db.CommandTimeout;
            // count(*) returns an int, so the unboxing cast matches; a result greater than zero
            // means a match exists.
            return (int)cmd.ExecuteScalar() > 0;
        }
        

        public static bool CheckFieldsExistance<T>(this FISqlTransaction db, params FieldKeyValue[] keys)
        {
            // The table name is T's simple type name, so T = Chart queries the table Chart.
            return CheckFieldsExistance(db, typeof(T).Name, keys);
        }

        /// <summary>
        /// 数据库事务，增加一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static int Add<T>(this FISqlTransaction db, string tableName, T entity) where T : Zenlanix.ServiceModel.DataTransferObject2
        {
            // Inserts one entity, writing every mapped property: each mapping entry gives a column
            // name in Item1 and a value source in Item2, or in Item3 when Item2 is null. It
            // returns the number of rows affected, normally 1.
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            var properties = DataHelper.GetObjectMapping(typeof(T));
            var fields = new string[properties.Length];
            var values = new string[properties.Length];
            for (var i = 0; i < fields.Length; i++)
            {
                fields[i] = "[" + properties[i].Item1 + "]";
                values[i] = "@p" + i;
                object v;
                if(properties[i].Item2!=null)
                {
                    v = properties[i].Item2.GetValue(entity);
                }
                else
                {
                    v = properties[i].Item3.GetValue(entity);
                }
                cmd.Parameters.AddWithValue("@p" + i, v);
            }
            // The table name is not bracketed here, unlike in Delete and Update, so the caller
            // passes it in the form the SQL needs.
            string sql = "insert into " + tableName + "(" + string.Join(",", fields) + ") values(" + string.Join(",", values) + ")";
            cmd.CommandText = sql;
            cmd.CommandTimeout = db.CommandTimeout;
            return cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// 在事务中删除一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static int Delete<T>(this FISqlTransaction db, string tableName, T entity) where T : Zenlanix.ServiceModel.DataTransferObject2
        {
            // Deletes the row whose key column equals the entity's key property. It throws when T
            // has no primary-key property, before any SQL runs.
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            PropertyInfo pi;
            var pk = GetPrimaryKey<T>(out pi);
            if(pk==null || pi==null)
            {
                throw new Exception("Delete: Cannot find the primary key field.");
            }
            cmd.Parameters.AddWithValue("@p0", pi.GetValue(entity));
            cmd.CommandText = "delete from [" + tableName + "] where [" + pk.FieldName + "]=@p0";
            return cmd.ExecuteNonQuery();
        }
               
        /// <summary>
        /// 数据库事务中，增加一个对象，如果存在的话则不添加
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="primarykey"></param>
        /// <param name="row"></param>
        /// <returns></returns>
        public static int CheckAndAddOnly(this FISqlTransaction db, string tableName, string primarykey, DataRow row)
        {
            // Inserts the row only if no row in tableName has the same primary-key value. The
            // check and the insert run in the same transaction. It returns 0 when the row already
            // exists and otherwise the insert's count. Every column of the row's table is
            // inserted, including the key. It throws when the row's table has no column with the
            // primary-key name.
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            if(row.Table.Columns.IndexOf(primarykey) < 0)
                throw new Exception("CheckAndAddOnly: Cannot find the primary key field.");

            cmd.Parameters.AddWithValue("@p0", row[primarykey]);
            cmd.CommandText = "select count(*) from [" + tableName + "] where [" + primarykey + "]=@p0";
            var count = (int)cmd.ExecuteScalar();
            if(count <= 0)
            {
                // A fresh command is needed because the first one already holds @p0, and the
                // insert also names its first column @p0; adding it again would duplicate the
                // parameter.
                cmd = (SqlCommand)db.Connection.CreateCommand();
                cmd.Transaction = (SqlTransaction)db.Transaction;
                var fields = new string[row.Table.Columns.Count];
                var values = new string[row.Table.Columns.Count];
                for (var i = 0; i < fields.Length; i++)
                {
                    fields[i] = "[" + row.Table.Columns[i].ColumnName + "]";
                    values[i] = "@p" + i;
                    object v = row[row.Table.Columns[i].ColumnName];
                    cmd.Parameters.AddWithValue("@p" + i, v);
                }
                string sql = "insert into " + tableName + "(" + string.Join(",", fields) + ") values(" + string.Join(",", values) + ")";
                cmd.CommandText = sql;
                cmd.CommandTimeout = db.CommandTimeout;
                return cmd.ExecuteNonQuery();
            }
            return 0;
        }

        /// <summary>
        /// 数据库事务中，更新一个对象
        /// </summary>
        /// <param name="db"></param>
        /// <param name="tableName"></param>
        /// <param name="entity"></param>
        /// <returns></returns>
        public static int Update<T>(this FISqlTransaction db, string tableName, T entity) where T : Zenlanix.ServiceModel.DataTransferObject2
        {
            // Updates every mapped column except the key, for the row whose key equals the
            // entity's key value. It returns the number of rows affected, so 0 means no such row
            // exists; Save relies on that.
            var cmd = (SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            PropertyInfo pi;
            var pk = GetPrimaryKey<T>(out pi);
            if (pk == null || pi == null)
            {
                throw new Exception("Update: Cannot find the primary key field.");
            }
            // The key value gets its own name, @pid, so it cannot collide with the @p{i} names
            // used by the SET list.
            cmd.Parameters.AddWithValue("@pid", pi.GetValue(entity));
            var properties = DataHelper.GetObjectMapping(typeof(T));
            var fieldValues = new List<string>();
            for (var i = 0; i < properties.Length; i++)
            {
                // The key is skipped by a case-insensitive name match. Index i still counts every
                // mapping entry, so the parameter numbers skip the key's position, for example @p0
                // and @p2 when the key is entry 1.
                if(string.Compare(properties[i].Item1, pk.FieldName, true) != 0)
                {
                    fieldValues.Add("[" + properties[i].Item1 + "]=@p" + i);
                    object v;
                    if (properties[i].Item2 != null)
                    {
                        v = properties[i].Item2.GetValue(entity);
                    }
                    else
                    {
                        v = properties[i].Item3.GetValue(entity);
                    }
                    cmd.Parameters.AddWithValue("@p" + i, v);
                }
            }
            
            string sql = "update [" + tableName + "] set " + string.Join(",", fieldValues) + " where [" + pk.FieldName + "]=@pid";
            cmd.CommandText = sql;
            cmd.CommandTimeout = db.CommandTimeout;
            return cmd.ExecuteNonQuery();
        }
        /// <summary>
        /// Upsert by trial: Update runs first, and only when it affects no row is the entity
        /// inserted. A new entity costs two statements, an update that affects 0 rows and then an
        /// insert that affects 1; an existing entity costs one.
        /// </summary>
        public static int Save<T>(this FISqlTransaction db, string tableName, T entity) where T : Zenlanix.ServiceModel.DataTransferObject2
        {
            int r = db.Update(tableName, entity);
            if(r > 0)
            {
                return r;
            }
            return db.Add(tableName, entity);
        }
        /// <summary>
        /// Saves each item in turn through Save and discards the counts. An exception stops the
        /// loop, and the items saved before it stay pending in the transaction until the caller
        /// commits or rolls back.
        /// </summary>
        public static void SaveCollection<T>(this FISqlTransaction db, string tableName, IEnumerable<T> list) where T : Zenlanix.ServiceModel.DataTransferObject2
        {
            foreach (var item in list)
            {
                db.Save(tableName, item);
            }
        }

        /// <summary>
        /// 根据主键获取一个对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetObject<T>(this FISqlTransaction db, string tableName, string key) where T : new()
        {
            // Loads one T by key. The SQL keeps a {0} placeholder that GetObjectsBySQL fills from
            // key. When that call yields no object, First throws InvalidOperationException instead
            // of returning null or a default.
            PropertyInfo pi;
            var pk = GetPrimaryKey<T>(out pi);
            if (pk == null || pi == null)
            {
                throw new Exception("GetObject: Cannot find the primary key field.");
            }
            string sql = "select top 1 * from [" + tableName + "] where [" + pk.FieldName + "]={0}";
            return db.GetObjectsBySQL<T>(sql, key).First();
        }
        /// <summary>
        /// 获取Datatable
        /// </summary>
        /// <param name="db"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataTable GetDataTable(this FISqlTransaction db, string sql)
        {
            // A thin alias that forwards to GetDataTableBySQL on the same transaction.
            return db.GetDataTableBySQL(sql);
        }

        public static int ExecuteSQL(this FISqlTransaction db, string sql)
        {
            // Runs a non-query statement in the transaction and returns the number of rows
            // affected.
            var cmd=(SqlCommand)db.Connection.CreateCommand();
            cmd.Transaction = (SqlTransaction)db.Transaction;
            cmd.CommandText = sql;
            cmd.CommandTimeout = db.CommandTimeout;
            return cmd.ExecuteNonQuery();
        }

        public static FIDbAccess FICDbAccess 
        { 
            get
            {
                // Forwards to ManagerBase.FICDbAccess on every read; no copy is held here.
                return ManagerBase.FICDbAccess;
            }
        }

        /// <summary>
        /// 按照一个包内的选择的对象构造导出数据（包含所有的依赖项）
        /// </summary>
        /// <param name="objects"></param>
        /// <param name="tran"></param>
        /// <param name="isBack"></param>
        /// <returns></returns>
        public static DataSet GetExportObjectData(DataSet objects, FISqlTransaction tran, bool isBack = false)
        {
            // Builds export data for the objects selected in a package. Object IIDs are read from
            // the input DataSet, one list per object kind (Workspace, Board, Chart, Message and so
            // on). Each list is turned into a SQL filter, and its tables are fetched and added to
            // result. In back mode the colour-scheme IDs come from a different column.
            DataSet result = new DataSet();
            var workspaceids = FindIIDCollection(objects, "Workspace");
            var boardids = FindIIDCollection(objects, "Board");
            var chartids = FindIIDCollection(objects, "Chart");
            var messageids = FindIIDCollection(objects, "Message");
            var datatableids = FindIIDCollection(objects, "DataTable");
            var dcids = FindIIDCollection(objects, "DataConnection");
            var gfilterids = FindIIDCollection(objects, "GlobalFilter");
            var snapshotids = FindIIDCollection(objects, "Snapshot");
            var dctids = FindIIDCollection(objects, "DataTableCache");
            var pluginids = FindIIDCollection(objects, "Plugin");

            // In back mode the colour-scheme IDs are read from the SchemeIID column and
            // de-duplicated, since several rows can name the same scheme. Otherwise the default
            // IID column is used.
            var schemeids = (isBack) ? FindIIDCollection(objects, "ColorScheme", "SchemeIID") : FindIIDCollection(objects, "ColorScheme");
            if (isBack)
            {
                schemeids = schemeids.Distinct().ToList();
            }

            //获取各个主体对象
            TransferTable(GetWorkspaceObjectData(ConvertToSqlFilterType(workspaceids), tran), result); 
            TransferTable(GetBoardObjectData(ConvertToSqlFilterType(boardids), tran), result); 
            TransferTable(GetChartObjectData(ConvertToSqlFilterType(chartids), tran), result); 
            TransferTable(GetMessageTypeObjectData(ConvertToSqlFilterType(messageids), tran), result); 
            TransferTable(GetDataTableObjectData(ConvertToSqlFilterType(datatableids), tran), result); 
            TransferTable(GetDataConnectionObjectData(ConvertToSqlFilterType(dcids), tran), result); 
            TransferTable(GetGlobalFilterObjectData(ConvertToSqlFilterType(gfilterids), tran), result);
            TransferTable(GetSnapshotObjectData(ConvertToSqlFilterType(snapshotids), tran), result);
            TransferTable(GetDataTableCacheObjectData(ConvertToSqlFilterType(dctids), tran), result);
            TransferTable(GetPluginObjectData(ConvertToSqlFilterType(pluginids), tran), result);
            TransferTable(GetColorSchemeOjbectData(ConvertToSqlFilterType(schemeids), tran), result);

            //获取分类
            var categoryids = FindIIDCollection(result, "Workspace", "CategoryID");
            UnionList(FindIIDCollection(result, "Board", "CategoryID"), categoryids);
            UnionList(FindIIDCollection(result, "Chart", "CategoryID"), categoryids);
            UnionList(FindIIDCollection(result, "MessageType", "CategoryID"), categoryids);
            UnionList(FindIIDCollection(result, "DataTable", "TableTypeID"), categoryids);
            TransferTable(GetCategoryObjectData(ConvertToSqlFilterType(categoryids), tran), result);

            return result;
        }

        /// <summary>
        /// 获取The content of one or more workspace.
        /// </summary>
        /// <returns></returns>
        private static DataSet GetWorkspaceObjectData(string iids, FISqlTransaction tran)
        {
            // Fetches a workspace and its dependent rows in one six-statement batch; an empty ID
            // filter returns null without a query. Child tables such as WorkspacePivotLanguage are
            // reached through subqueries on WorkspacePivot. In WSPBoard and WorkspacePivotRelation
            // only rows with a null UserIID are taken, which leaves out per-user rows.
            string sql = "";
            DataSet ds = null;
            if (string.IsNullOrEmpty(iids))
            {
                return ds;
            }
            sql += "select * from WorkSpace where IID in (" + iids + ");\r\n";
            sql += "select * from WorkSpaceLanguage where WorkSpaceIID in (" + iids + ");\r\n";
            sql += "select * from WSPBoard where UserIID is null and WSPID in (" + iids + ");\r\n";
            sql += "select * from WorkspacePivot where WorkSpaceIID in (" + iids + ");\r\n";
            sql += "select * from  WorkspacePivotLanguage where WorkspacePivotIID in(select IID from WorkspacePivot where WorkSpaceIID in(" + iids + "));\r\n";
            sql += "select * from  WorkspacePivotRelation where UserIID is null and WorkspacePivotIID in(select IID from WorkspacePivot where WorkSpaceIID in(" + iids + "));\r\n";
            // The table names are given in the same order as the select statements, so each result
            // set gets its name; adding a query means adding its name at the same position.
            ds = GetDataSet(tran,sql,"WorkSpace", "WorkSpaceLanguage", "WSPBoard", "WorkspacePivot", "WorkspacePivotLanguage", "WorkspacePivotRelation");
            return ds;
        }

        /// <summary>
        /// 获取The content of one or more board.
        /// </summary>
        /// <returns></returns>
        private static DataSet GetBoardObjectData(string iids, FISqlTransaction tran)
        {
            // Fetches boards with their containers, language rows and pivots in one batch, or
            // returns null for an empty filter. ChartContainer and BoardChartPivot rows are
            // limited to those with a null UserIID, and BoardChartPivot is reached through a
            // subquery on BoardPivot.
            string sql = "";
            DataSet ds = null;
            if (string.IsNullOrEmpty(iids))
            {
                return ds;
            }
            sql += "select * from Board where IID in (" + iids + ");\r\n";
            sql += "select * from ChartContainer where UserIID is null and BoardID in (" + iids + ");\r\n";
            sql += "select * from BoardLanguage where BoardIID in (" + iids + ");\r\n";
            sql += "select * from BoardPivotLanguage where BoardIID in (" + iids + ");\r\n";
            sql += "select * from BoardPivot where BoardIID in (" + iids + ");\r\n";
            sql += "select * from BoardChartPivot where UserIID is null and BoardPivotIID in (select IID from BoardPivot where BoardIID in (" + iids + "));\r\n";
            // These six names must match the six select statements above, one for one and in
            // order.
            ds = GetDataSet(tran,sql, "Board", "ChartContainer", "BoardLanguage", "BoardPivotLanguage", "BoardPivot", "BoardChartPivot");
            return ds;
        }

        /// <summary>
        /// 获取The content of one or more chart.
        /// </summary>
        /// <returns></returns>
        private static DataSet GetChartObjectData(string iids, FISqlTransaction tran)
        {
            // Fetches each chart and all its dependent tables in one batch, or returns null for an
            // empty filter. Nested children such as DrillDownDetail and DrilldownUrlParamValues
            // are selected through subqueries on their parent tables. Every statement here must
            // have a name at the same position in the GetDataSet list below, or the result tables
            // get the wrong names.
            string sql = "";
            DataSet ds = null;
            if (string.IsNullOrEmpty(iids))
            {
                return ds;
            }
            sql += "select * from Chart where IID in (" + iids + ");\r\n";
            sql += "select * from ChartFilter where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartParamValue where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartPivot where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartPivotData where PivotIID in (select IID from ChartPivot where ChartIID in (" + iids + "));\r\n";
            sql += "select * from ChartPropertyValue where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartSort where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartXYZ where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartLanguage where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartPivotLanguage where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartXYLanguage where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartAggregateLanguage where ChartIID in (" + iids + ");\r\n";
            sql += "select * from DrillDown where ChartIID in (" + iids + ");\r\n";
            sql += "select * from DrillDownDetail where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrillDownFilter where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrillDownY where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrilldownForUrl where DrilldownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrilldownIID in (select IID from DrillDown where ChartIID in (" + iids + ")));\r\n";
            sql += "select * from SubscribeMessage where ChartID in (" + iids + ");\r\n";
            sql += "select * from ChartDynamicYProportion where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartDynamicYDataComposition where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartDynamicYData where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartDynamicYColor where ProportionIID in (select IID from ChartDynamicYProportion where ChartIID in (" + iids + "));\r\n";
            sql += "select * from ChartGaugeDynamicY where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartGaugeDynamicData where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartTotalRow where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartTotalRowColumn where ChartIID in (" + iids + ");\r\n";
            sql += "select * from ChartTotalRowColumnObject where ChartIID in (" + iids + ");\r\n";
            sql += "select * from FavoriteItem where ChartIID in (" + iids + ");\r\n";
            sql += "select * from FavoriteContent where FavoritesTypeIID in (select IID from FavoriteItem where ChartIID in (" + iids + "));\r\n";
            sql += "select * from ScatterTargetStructure where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ScatterPlotStyle where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ScatterPlotFilter where ScatterStyleIID in (select IID from ScatterPlotStyle where ChartIID in(" + iids + "));\r\n";
            sql += "select * from FreeChartCell where ChartIID in(" + iids + ");\r\n";
            sql += "select * from FreeChartCellColorFilter where ChartIID in(" + iids + ");\r\n";
            sql += "select * from FreeChartCellLanguage where ChartIID in(" + iids + ");\r\n";
            sql += "select * from FreeChartColumn where ChartIID in(" + iids + ");\r\n";
            sql += "select * from FreeChartRow where ChartIID in(" + iids + ");\r\n";
            sql += "select * from FreeChartCellDataFilter where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ChartExtensionColumn where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ChartExtensionColumnLanguage where IID in(select IID from ChartExtensionColumn where ChartIID in(" + iids + "));\r\n";
            sql += "select * from ChartExtensionColumnParamValue where IID in(select IID from ChartExtensionColumn where ChartIID in(" + iids + "));\r\n";
            sql += "select * from ChartExtensionDetail where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ChartExtensionFilter where ChartIID in(" + iids + ");\r\n";
            sql += "select * from ChartExtensionY where ChartIID in(" + iids + ");\r\n";
            // The order of the names mirrors the order of the select statements; inserting a query
            // in the middle means inserting its name at the same index.
            ds = GetDataSet(tran,sql,
                        "Chart", "ChartFilter", "ChartParamValue", "ChartPivot", "ChartPivotData", "ChartPropertyValue", "ChartSort", "ChartXYZ",
                        "ChartLanguage", "ChartPivotLanguage", "ChartXYLanguage", "ChartAggregateLanguage",
                        "DrillDown", "DrillDownDetail", "DrillDownFilter", "DrillDownY", "DrilldownForUrl", "DrilldownUrlParamValues", "SubscribeMessage",
                        "ChartDynamicYProportion",
                        "ChartDynamicYDataComposition",
                        "ChartDynamicYData",
                        "ChartDynamicYColor",
                        "ChartGaugeDynamicY",
                        "ChartGaugeDynamicData",
                        "ChartTotalRow",
                        "ChartTotalRowColumn",
                        "ChartTotalRowColumnObject",
                        "FavoriteItem", "FavoriteContent",
                        "ScatterTargetStructure",
                        "ScatterPlotStyle",
                        "ScatterPlotFilter",
                        "FreeChartCell",
                        "FreeChartCellColorFilter",
                        "FreeChartCellLanguage",
                        "FreeChartColumn",
                        "FreeChartRow",
                        "FreeChartCellDataFilter",
                        "ChartExtensionColumn",
                        "ChartExtensionColumnLanguage",
                        "ChartExtensionColumnParamValue",
                        "ChartExtensionDetail",
                        "ChartExtensionFilter",
                        "ChartExtensionY"
                        );
            return ds;
        }

        /// <summary>
        /// 获取The content of one or more message type.
        /// </summary>
        /// <returns></returns>
        private static DataSet GetMessageTypeObjectData(string iids, FISqlTransaction tran)
        {
            // Fetches message types with their keys, parameters and filters in one batch, or
            // returns null for an empty filter. The message IDs are also used as ChartIID in the
            // ChartFilter, ChartParamValue and DrillDown tables. ChartFilter rows are taken only
            // when UserIID is null or empty, which leaves out per-user filters.
            string sql = "";
            DataSet ds = null;
            if (string.IsNullOrEmpty(iids))
            {
                return ds;
            }
            sql += "select * from MessageType where IID in (" + iids + ");\r\n";
            sql += "select * from Messagekey where MessageID in (" + iids + ");\r\n";
            sql += "select * from MessageParams where MessageID in (" + iids + ");\r\n";
            sql += "select * from MessageFilter where MessageIID in (" + iids + ");\r\n";
            sql += "select * from ChartFilter where ChartIID in (" + iids + ") and (UserIID is null or UserIID='');\r\n";
            sql += "select * from ChartParamValue where ChartIID in (" + iids + ");\r\n";
            sql += "select * from DrillDown where ChartIID in (" + iids + ");\r\n";
            sql += "select * from DrillDownDetail where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrillDownFilter where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrillDownY where DrillDownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrilldownForUrl where DrilldownIID in (select IID from DrillDown where ChartIID in (" + iids + "));\r\n";
            sql += "select * from DrilldownUrlParamValues where IID in (select IID from DrilldownForUrl where DrilldownIID in (select IID from DrillDown where ChartIID in (" + iids + ")));\r\n";
            // Twelve names for the twelve select statements above, in the same order.
            ds = GetDataSet(tran,sql,
                        "MessageType", 
                        "Messagekey", "MessageParams", "MessageFilter", "ChartFilter", "ChartParamValue",
                        "DrillDown", "DrillDownDetail", "DrillDownFilter", "DrillDownY", "DrilldownForUrl", "DrilldownUrlParamValues"
                        );
            return ds;
        }
    }

}
