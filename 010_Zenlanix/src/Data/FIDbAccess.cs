/*
 * Defines the shared query surface for the database classes: derived classes supply connections,
 * commands and readers through the abstract members, and the methods here build their results on
 * top of GetReaderBySQL. Each reader-based method opens a reader and hands it to a loader, which
 * is DataHelper, IDataRowConvertor.FillFromDataRow, ConvertDataTable or a caller's delegate. It
 * then closes the reader inside a using block, so the reader is released even when loading throws.
 * ConvertDataTable moves rows between ADO.NET DataTable and FIDataTable, mapping column types
 * through FIDataTableColumnTypes and turning DBNull into null. The static GetField helpers turn
 * possibly null or DBNull column values into typed values with a fallback chosen by the caller.
 */
using Zenlanix;
using System;
using System.Collections.Generic;
using System.Data;

namespace Zenlanix.Data
{
    /// <summary>
    /// Base abstract class for FIDB
    /// </summary>
    public abstract class FIDbAccess : IFIDbAccess
    {
        /// <summary>
        /// Seconds; starts at 30, and derived classes copy this value onto each command and bulk
        /// copy.
        /// </summary>
        private int _CommandTimeout = 30;
        /// <summary>
        /// Connnection String
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Timeout in seconds
        /// </summary>
        public int CommandTimeout
        {
            get { return _CommandTimeout; }
            // Zero or negative falls back to 30, so the timeout stays positive: setting -5 or 0
            // stores 30, while setting 90 stores 90.
            set { _CommandTimeout = (value <= 0 ? 30 : value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dbstr"></param>
        public FIDbAccess(string dbstr)
        {
            // Stored as given; the per-call classes open a connection from it for each operation,
            // and the transaction classes open one in their constructor.
            ConnectionString = dbstr;
        }

        /// <summary>
        /// Implementations either open and close a connection, letting Open throw on failure, or do
        /// nothing when a connection is already held.
        /// </summary>
        public abstract void TestConnection();

        /// <summary>
        /// return data table
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public DataTable GetDataTableBySQL(string sql, params object[] values)
        {
            // -1 asks the derived implementation for all rows; the shown implementations fill
            // without a limit for any negative maxrows.
            return GetDataTableBySQL(-1, sql, values);
        }

        /// <summary>
        /// get a FIDataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public FIDataTable GetFIDataTableBySQL(string sql, params object[] values)
        {
            // -1 means no row limit in ConvertDataTable.
            return GetFIDataTableBySQL(-1, sql, values);
        }

        /// <summary>
        /// get a FIDataTable
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public FIDataTable GetFIDataTableBySQL(int maxrows, string sql, params object[] values)
        {
            // GetReaderBySQL leaves the reader open; the using block disposes it even if
            // conversion throws, which for the per-call connection classes also releases their
            // connection.
            using (var reader = GetReaderBySQL(sql, values))
            {
                FIDataTable result = ConvertDataTable(reader, maxrows);
                reader.Close();
                return result;
            }
        }
        /// <summary>
        /// get an array of objects
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public T[] GetObjectsBySQL<T>(string sql, params object[] values)
            where T : new()
        {
            List<T> result = new List<T>();
            using (var reader = GetReaderBySQL(sql, values))
            {
                // Whatever DataHelper.LoadObjects adds to the list is returned as an array, in
                // list order.
                DataHelper.LoadObjects(reader, result);
                reader.Close();
            }
            return result.ToArray();
        }

        /// <summary>
        /// get an array of data objects
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public T[] GetDataObjectsBySQL<T>(string sql, params object[] values)
            where T : IDataRowConvertor, new()
        {
            List<T> result = new List<T>();
            using (var reader = GetReaderBySQL(sql, values))
            {
                // Each row gets a fresh T, filled from the reader while it is positioned on that
                // row; zero rows give an empty array, not null.
                while (reader.Read())
                {
                    T t = new T();
                    t.FillFromDataRow(reader);
                    result.Add(t);
                }
                reader.Close();
            }
            return result.ToArray();
        }

        /// <summary>
        /// get an array of data objects
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public T[] GetTopXDataObjectsBySQL<T>(int maxnum, string sql, params object[] values)
            where T : IDataRowConvertor, new()
        {
            List<T> result = new List<T>();
            // Zero or negative maxnum means no limit: maxnum 0 becomes int.MaxValue.
            int maxn = maxnum <= 0 ? int.MaxValue : maxnum;
            int count = 0;
            using (var reader = GetReaderBySQL(sql, values))
            {
                while (reader.Read())
                {
                    T t = new T();
                    t.FillFromDataRow(reader);
                    result.Add(t);

                    count++;
                    // Checked after adding, so maxnum 3 on a 10-row result adds rows 1 to 3 and
                    // stops without reading a fourth.
                    if (count >= maxn)
                        break;
                }
                reader.Close();
            }
            return result.ToArray();
        }

        /// <summary>
        /// not all data types are supported
        /// </summary>
        /// <param name="datatype"></param>
        /// <returns></returns>
        private static FIDataTableColumnTypes ConvertDatatableColumnDatatype(Type datatype)
        {
            // Maps by TypeCode; any type without its own case becomes String, so float, sbyte and
            // Object types other than byte[] are all stored as String, and Char shares UInt16.
            switch (Type.GetTypeCode(datatype))
            {
                case TypeCode.Byte:
                    return FIDataTableColumnTypes.Byte;
                case TypeCode.Boolean:
                    return FIDataTableColumnTypes.Boolean;
                case TypeCode.DateTime:
                    return FIDataTableColumnTypes.DateTime;
                case TypeCode.Decimal:
                    return FIDataTableColumnTypes.Decimal;
                case TypeCode.Double:
                    return FIDataTableColumnTypes.Double;
                case TypeCode.Int16:
                    return FIDataTableColumnTypes.Int16;
                case TypeCode.Int32:
                    return FIDataTableColumnTypes.Int32;
                case TypeCode.Int64:
                    return FIDataTableColumnTypes.Int64;
                case TypeCode.Char:
                case TypeCode.UInt16:
                    return FIDataTableColumnTypes.UInt16;
                case TypeCode.UInt32:
                    return FIDataTableColumnTypes.UInt32;
                case TypeCode.UInt64:
                    return FIDataTableColumnTypes.UInt64;
                case TypeCode.Object:
                    if (datatype.Equals(typeof(byte[])))
                        return FIDataTableColumnTypes.ByteArray;
                    else
                        return FIDataTableColumnTypes.String; //object type as strings
                default:
                    return FIDataTableColumnTypes.String;
            }
        }

        /// <summary>
        /// Builds an empty DataTable whose columns mirror src's names, with each
        /// FIDataTableColumnTypes value mapped back to its CLR type; unknown enum values become
        /// string columns.
        /// </summary>
        private static DataTable CreateDataTableStructure(FIDataTable src)
        {
            DataTable result = new DataTable();

            foreach (FIDataTableColumn c in src.Columns)
            {
                switch (c.DataType)
                {
                    case FIDataTableColumnTypes.Byte:
                        result.Columns.Add(c.Name, typeof(byte));
                        break;
                    case FIDataTableColumnTypes.ByteArray:
                        result.Columns.Add(c.Name, typeof(byte[]));
                        break;
                    case FIDataTableColumnTypes.DateTime:
                        result.Columns.Add(c.Name, typeof(DateTime));
                        break;
                    case FIDataTableColumnTypes.Decimal:
                        result.Columns.Add(c.Name, typeof(decimal));
                        break;
                    case FIDataTableColumnTypes.Double:
                        result.Columns.Add(c.Name, typeof(double));
                        break;
                    case FIDataTableColumnTypes.Int16:
                        result.Columns.Add(c.Name, typeof(short));
                        break;
                    case FIDataTableColumnTypes.Int32:
                        result.Columns.Add(c.Name, typeof(int));
                        break;
                    case FIDataTableColumnTypes.Int64:
                        result.Columns.Add(c.Name, typeof(long));
                        break;
                    case FIDataTableColumnTypes.String:
                        result.Columns.Add(c.Name, typeof(string));
                        break;
                    case FIDataTableColumnTypes.UInt16:
                        result.Columns.Add(c.Name, typeof(ushort));
                        break;
                    case FIDataTableColumnTypes.UInt32:
                        result.Columns.Add(c.Name, typeof(uint));
                        break;
                    case FIDataTableColumnTypes.UInt64:
                        result.Columns.Add(c.Name, typeof(ulong));
                        break;
                    case FIDataTableColumnTypes.Boolean:
                        result.Columns.Add(c.Name, typeof(bool));
                        break;
                    default:
                        result.Columns.Add(c.Name, typeof(string));
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads (maxrows) from (reader), -1 for no limit, 0 for no rows
        /// </summary>
        /// <param name="reader"> </param>
        /// <param name="maxrows"></param>
        /// <returns></returns>
        public static FIDataTable ConvertDataTable(IDataReader reader, int maxrows)
        {
            // Columns are copied first, so the result has its layout even when maxrows is 0 or the
            // reader returns no rows.
            int colcount = reader.FieldCount;
            FIDataTable result = new FIDataTable();
            for (int i = 0; i < colcount; i++)
            {
                result.AddColumn(reader.GetName(i), ConvertDatatableColumnDatatype(reader.GetFieldType(i)));
            }

            // 0 returns the column layout only, without reading any row.
            if (maxrows == 0) return result;

            int rows = 0;
            while (reader.Read())
            {
                // Allocated per row rather than reused, because each array is added to Rows.
                var values = new object[colcount];
                reader.GetValues(values);

                for (int i = 0; i < colcount; i++)
                {
                    // Rows built here hold null instead of DBNull.Value for missing values.
                    if (values[i] == null || Convert.IsDBNull(values[i]))
                        values[i] = null;
                }

                result.Rows.Add(values);

                rows++;
                // Only a positive maxrows limits the read: with maxrows 2 the loop stops after
                // adding the second row, and -1 or any other negative value reads to the end.
                if (maxrows > 0 && rows >= maxrows)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts valid .NET Framework types to FIDataTableColumnTypes
        /// </summary>
        /// <param name="src"> </param>
        /// <param name="maxrows"></param>
        /// <returns></returns>
        public static FIDataTable ConvertDataTable(DataTable src, int maxrows)
        {
            FIDataTable result = new FIDataTable();

            foreach (DataColumn c in src.Columns)
            {
                // Column types go through the same TypeCode mapping as the reader overload.
                result.AddColumn(c.ColumnName, ConvertDatatableColumnDatatype(c.DataType));
            }

            if (maxrows == 0) return result;

            int rows = 0;
            foreach (DataRow r in src.Rows)
            {
                var values = r.ItemArray;

                for (int i = 0; i < values.Length; i++)
                {
                    // Only DBNull is checked here, because DataRow values hold DBNull rather than
                    // null for missing data.
                    if (Convert.IsDBNull(values[i]))
                        values[i] = null;
                }

                result.Rows.Add(values);

                rows++;
                // Same limit rule as the reader overload: a negative value reads every row, and a
                // positive n stops after n rows.
                if (maxrows > 0 && rows >= maxrows)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Works in the reverse direction: it builds the typed structure, then copies each stored
        /// row array into a new DataRow.
        /// </summary>
        public static DataTable ConvertDataTable(FIDataTable src)
        {
            DataTable result = CreateDataTableStructure(src);

            // BeginLoadData suspends notifications, index maintenance and constraints until
            // EndLoadData, which checks constraints once for the whole load.
            result.BeginLoadData();

            for (int i = 0; i < src.Rows.Count; i++)
            {
                DataRow r = result.NewRow();
                // Values are set by position, so each row array must follow the order of
                // src.Columns.
                r.ItemArray = src.Rows[i];
                result.Rows.Add(r);
            }

            result.EndLoadData();

            // AcceptChanges marks every loaded row Unchanged, so the returned table reports no
            // pending inserts.
            result.AcceptChanges();

            return result;
        }
        /// <summary>
        /// null and DBNull give defaultvalue; anything else goes through ToString, so an int 5
        /// gives "5".
        /// </summary>
        public static string GetFieldString(object obj, string defaultvalue)
        {
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : obj.ToString();
        }
        /// <summary>One-argument form used by the FIC managers: null and DBNull give an empty string.</summary>
        public static string GetFieldString(object obj)
        {
            return GetFieldString(obj, string.Empty);
        }
        public static int GetFieldInt(object obj, int defaultvalue)
        {
            // Convert.ToInt32 rounds ties to even, so a decimal 2.5 gives 2 and 3.5 gives 4; a
            // string must parse as an integer.
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : Convert.ToInt32(obj);
        }
        public static Int64 GetFieldInt64(object obj, Int64 defaultvalue)
        {
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : Convert.ToInt64(obj);
        }
        public static DateTime GetFieldDateTime(object obj, DateTime defaultvalue)
        {
            // Convert.ToDateTime parses strings with the current culture.
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : Convert.ToDateTime(obj);
        }
        public static byte[] GetFieldBytes(object obj)
        {
            // No conversion is done: a non-null value that is not a byte[] makes the cast throw
            // InvalidCastException.
            return (Convert.IsDBNull(obj) || obj == null) ? null : (Byte[])obj;
        }

        public static double GetFieldDouble(object obj, double defaultvalue)
        {
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : Convert.ToDouble(obj);
        }

        public static decimal GetFieldDecimal(object obj, decimal defaultvalue)
        {
            return (obj == null || Convert.IsDBNull(obj)) ? defaultvalue : Convert.ToDecimal(obj);
        }

        public static DateTime? GetNullableDateTime(object obj)
        {
            // Returns null rather than a default for missing values, so callers can tell a missing
            // date from any real DateTime.
            return (obj == null || Convert.IsDBNull(obj)) ? (DateTime?)null : (DateTime?)Convert.ToDateTime(obj);
        }

        /// <summary>
        /// Copies selected columns of one row onto dest by reflection, one mapping at a time; a
        /// null mapping list leaves dest untouched.
        /// </summary>
        public static void FillObject(DataRow srcdatarow, object dest, IEnumerable<ColumnMapping> columnmappings)
        {
            if (columnmappings == null) return;

            Type t = dest.GetType();
            foreach (var mapping in columnmappings)
            {
                // Lookup ignores case, so the mapping name "userid" matches a public property
                // UserId; only public instance members are found.
                var prop = t.GetProperty(mapping.ObjectPropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance);
                if (prop != null)
                    prop.SetValue(dest, DataHelper.GetTypedValue(prop.PropertyType, srcdatarow[mapping.DataTableColumnName]), null);
                else
                {
                    // When no property matches, a public instance field with that name is used
                    // instead.
                    var fi = t.GetField(mapping.ObjectPropertyName, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance);
                    fi.SetValue(dest, DataHelper.GetTypedValue(fi.FieldType, srcdatarow[mapping.DataTableColumnName]));
                }
            }
        }

        /// <summary>
        /// The processor receives the reader before its first row and must call Read itself; the
        /// reader is closed after the processor returns, and disposed even if the processor throws.
        /// </summary>
        public virtual void GetDataObjectsBySQL(Action<IDataReader> processor, string sql, params object[] values)
        {
            using (var reader = GetReaderBySQL(sql, values))
            {
                processor.Invoke(reader);
                reader.Close();
            }
        }

        /// <summary>
        /// In the derived classes, a negative maxrows fills every row, and any other value goes to
        /// DataAdapter.Fill(0, maxrows, ...), where 0 also means every row, unlike in
        /// ConvertDataTable.
        /// </summary>
        public abstract DataTable GetDataTableBySQL(int maxrows, string sql, params object[] values);

        public abstract void ExecSQL(string sql, params object[] values);

        /// <summary>
        /// Derived classes return ExecuteScalar's result, the first column of the first row.
        /// </summary>
        public abstract object GetRC1BySQL(string sql, params object[] values);

        /// <summary>
        /// Contract for all the reader-based methods above: the caller owns the returned reader and
        /// must close it, and the per-call connection classes tie their connection's lifetime to
        /// it.
        /// </summary>
        protected abstract IDataReader GetReaderBySQL(string sql, params object[] values);
   
        /// <summary>
        /// Implemented by the SQL Server classes; the ODBC classes throw NotSupportedException.
        /// </summary>
        public abstract void BulkCopy(IDataReader reader, string desttablename);

        public abstract void BulkCopy(DataTable srctable, string desttablename);


    }
}
