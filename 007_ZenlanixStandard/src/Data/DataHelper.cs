/*
 * Reads typed values from database results, either from raw field objects or from IDataReader
 * columns, and turns DBNull and null into a default, zero or null. The name-based reader overloads
 * look the column up with GetOrdinal and pass it to the index-based ones, so null handling lives
 * in one place. The four FIDbAccess wrappers share one retry pattern: set the command timeout on
 * the db object and make the call. On any exception they sleep 50 ms and try again until the
 * attempt count reaches retrytimes, then rethrow the last error.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Data.Common;
using System.Threading;
using Zenlanix.Data;

namespace Zenlanix.Standard.Data
{
    public static class DataHelper
    {
        /// <summary>
        /// Both null and DBNull.Value yield defaultvalue; any other object is turned into text by
        /// its own ToString.
        /// </summary>
        public static string GetFieldString(object obj, string defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }
            return obj.ToString();
        }
        /// <summary>
        /// Convert.ToInt32 accepts any IConvertible, so a decimal 3.6 becomes 4 and a string "12"
        /// becomes 12; values outside the int range throw OverflowException.
        /// </summary>
        public static int GetFieldInt(object obj, int defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }
            return Convert.ToInt32(obj);
        }
        public static long GetFieldInt64(object obj, long defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }
            return Convert.ToInt64(obj);
        }
        public static DateTime GetFieldDateTime(object obj, DateTime defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }
            return Convert.ToDateTime(obj);
        }
        /// <summary>
        /// Missing data gives null; a non-null value must already be a byte array, or the cast
        /// throws InvalidCastException.
        /// </summary>
        public static byte[] GetFieldBytes(object obj)
        {
            if (Convert.IsDBNull(obj) || obj == null)
            {
                return null;
            }
            return (byte[])obj;
        }
        public static double GetFieldDouble(object obj, double defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }

            return Convert.ToDouble(obj);
        }
        public static decimal GetFieldDecimal(object obj, decimal defaultvalue)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return defaultvalue;
            }

            return Convert.ToDecimal(obj);
        }
        /// <summary>
        /// Unlike GetFieldDateTime, a missing value comes back as null rather than a default, so
        /// callers can tell an absent date from a real one.
        /// </summary>
        public static DateTime? GetNullableDateTime(object obj)
        {
            if (obj == null || Convert.IsDBNull(obj))
            {
                return null;
            }
            return Convert.ToDateTime(obj);
        }
		/// <summary>
		/// IsDBNull is checked first because IDataReader.GetString throws on a NULL column instead
		/// of returning null.
		/// </summary>
		public static string GetString(IDataReader reader , int colidx)
		{
			if (reader.IsDBNull(colidx))
			{
				return null;
			}
			return reader.GetString(colidx);
		}
		public static string GetString(IDataReader reader, int colidx, string defaultvalue)
		{
			if (reader.IsDBNull(colidx))
			{
				return defaultvalue;
			}
			return reader.GetString(colidx);
		}

		public static string GetString(IDataReader reader, string colname)
		{
			return GetString(reader, reader.GetOrdinal(colname));
		}
		/// <summary>
		/// NULL columns read as 0; the raw value goes through Convert, so a column stored as
		/// bigint, decimal or string still yields an int when it fits.
		/// </summary>
		public static int GetInt32(IDataReader reader, int colidx)
		{
			if (reader.IsDBNull(colidx))
			{
				return 0;
			}
			return Convert.ToInt32(reader.GetValue(colidx));
		}
		public static int GetInt32(IDataReader reader, string colname)
		{
			return GetInt32(reader, reader.GetOrdinal(colname));
		}
        public static long GetInt64(IDataReader reader, int colidx)
        {
            if (reader.IsDBNull(colidx))
            {
                return 0;
            }
            return Convert.ToInt64(reader.GetValue(colidx));
        }
        public static long GetInt64(IDataReader reader, string colname)
        {
            return GetInt64(reader, reader.GetOrdinal(colname));
        }
        public static double GetDouble(IDataReader reader, int colidx)
        {
            if (reader.IsDBNull(colidx))
            {
                return 0;
            }
            return Convert.ToDouble(reader.GetValue(colidx));
        }
        public static double GetDouble(IDataReader reader, string colname)
        {
            return GetDouble(reader, reader.GetOrdinal(colname));
        }
        public static DateTime? GetDateTime(IDataReader reader, int colidx)
		{
			if (reader.IsDBNull(colidx))
			{
				return null;
			}
			return reader.GetDateTime(colidx);
		}
		public static DateTime? GetDateTime(IDataReader reader, string colname)
		{
			return GetDateTime(reader, reader.GetOrdinal(colname));
		}
		public static DateTime GetDateTime(IDataReader reader, int colidx, DateTime defaultvalue)
		{
			if (reader.IsDBNull(colidx))
			{
				return defaultvalue;
			}
			return reader.GetDateTime(colidx);
		}
		public static DateTime GetDateTime(IDataReader reader, string colname, DateTime defaultvalue)
		{
			return GetDateTime(reader, reader.GetOrdinal(colname), defaultvalue);
		}

		/// <summary>
		/// Copies a binary column into memory in 2 MiB chunks. Each GetBytes call copies up to that
		/// many bytes starting at field offset off, and off then moves forward by the count read.
		/// The loop ends when a call returns 0, so a 5 MiB value takes calls returning 2 MiB, 2
		/// MiB, 1 MiB, then 0.
		/// </summary>
		public static byte[] GetBytes(IDataReader reader, int colidx)
		{
			if (reader.IsDBNull(colidx))
			{
				return null;
			}
			using (MemoryStream ms = new MemoryStream())
			{
				var buffer = new byte[2 * 1024 * 1024];
				int len = 0;
				int off = 0;
				do
				{
					len = (int)reader.GetBytes(colidx, off, buffer, 0, (2 * 1024 * 1024));
					if (len > 0)
					{
						ms.Write(buffer, 0, len);
					}
					off += len;
				} while (len > 0);
				ms.Flush();
				ms.Position = 0;
				return ms.ToArray();
			}

		}
		public static byte[] GetBytes(IDataReader reader, string colname)
		{
			return GetBytes(reader, reader.GetOrdinal(colname));
		}
		public static decimal GetDecimal(IDataReader reader, int colidx)
		{
			if (reader.IsDBNull(colidx))
			{
				return decimal.Zero;
			}
			return Convert.ToDecimal(reader.GetValue(colidx));
		}
		public static decimal GetDecimal(IDataReader reader, string colname)
		{
			return GetDecimal(reader, reader.GetOrdinal(colname));
		}
		/// <summary>
		/// Returns the result of GetRC1BySQL and retries on any exception. A retrytimes of 0 or 1
		/// allows one attempt; 3 allows up to three, with 50 ms pauses between them. The timeout
		/// set here stays on db after the call.
		/// </summary>
		public static object GetRC1(FIDbAccess db, int commandtimeout, int retrytimes, string sql, params object[] values)
		{
			db.CommandTimeout = commandtimeout;
			int i = 0;
			while (true)
			{
				i++;
				try
				{
					return db.GetRC1BySQL(sql, values);
				}
				catch
				{
					if (i >= retrytimes)
					{
						throw;
					}
				}
				Thread.Sleep(50);
			}
		}
		public static void ExecSQL(FIDbAccess db, int commandtimeout, int retrytimes, string sql, params object[] values)
		{
			db.CommandTimeout = commandtimeout;
			int i = 0;
			while (true)
			{
				i++;
				try
				{
					db.ExecSQL(sql, values);
					// Success leaves the loop here; without the break, a statement that succeeded
					// would run again.
					break;
				}
				catch
				{
					if (i >= retrytimes)
					{
						throw;
					}
				}
				Thread.Sleep(50);
			}
		}
		public static DataTable GetDataTableBySQL(FIDbAccess db, int commandtimeout, int retrytimes, string sql, params object[] values)
		{
			db.CommandTimeout = commandtimeout;
			int i = 0;
			while (true)
			{
				i++;
				try
				{
					return db.GetDataTableBySQL(sql, values);
				}
				catch
				{
					if (i >= retrytimes)
					{
						throw;
					}
				}
				Thread.Sleep(50);
			}
		}
		/// <summary>
		/// Like ExecSQL, only the break after a successful call ends the loop; a failed attempt
		/// repeats the whole GetDataObjectsBySQL call with the same processor.
		/// </summary>
		public static void GetDataObjectsBySQL(Action<IDataReader> processor, FIDbAccess db, int commandtimeout, int retrytimes, string sql, params object[] values)
		{
            db.CommandTimeout = commandtimeout;
			int i = 0;
			while (true)
			{
				i++;
				try
				{
					db.GetDataObjectsBySQL(processor, sql, values);
					break;
				}
				catch
				{
					if (i >= retrytimes)
					{
						throw;
					}
				}
				Thread.Sleep(50);
			}
		}
		/// <summary>
		/// Returns true when any listed column holds non-blank text containing filterstring,
		/// compared ordinally and ignoring case; NULL and whitespace-only values are skipped. For
		/// columns holding "Acme Ltd" and "x", the filter "ACME" matches on the first one.
		/// </summary>
		public static bool FieldLike(IDataReader r, int[] columnindex , string filterstring)
        {
            foreach (var a in columnindex)
            {
                if (r.IsDBNull(a) == false)
                {
                    string s = r.GetValue(a).ToString();
                    if (string.IsNullOrWhiteSpace(s) == false)
                    {
                        if (s.IndexOf(filterstring, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
