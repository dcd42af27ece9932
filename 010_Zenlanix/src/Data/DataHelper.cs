/*
 * Static helpers for database access, XML round-tripping of DataTables, mapping rows to objects,
 * splitting SQL scripts and converting values. The retry wrappers call the matching FIDbAccess
 * method and, on failure, sleep one second and try again until the attempt count reaches the
 * limit. ConvertDataTableToXml and LoadDataTableFromXml write and read the same columns/rows
 * layout, so a table written by one can be rebuilt by the other. Row-to-object mapping reads
 * FIDatatableColumnMappingAttribute on public instance fields and properties, and every value
 * passes through GetTypedValue before being assigned. GetObjectMapping does the reflection once so
 * that LoadObjects can reuse it for every row.
 */
namespace Zenlanix.Data
{
	using Zenlanix;
	
	using System;
	using System.Xml;
	using System.Data;
	using System.Reflection;
	
	using System.Collections.Generic;
	using System.IO;
	using System.Threading;
	
	using System.Text;
	
	public static class DataHelper
	{
		#region Load and save as XML
		/// <summary>
		/// Compared with column DataType to choose base64 encoding when writing and decoding when
		/// reading.
		/// </summary>
		private static readonly Type BYTEARRAY = typeof(byte[]);
		private static readonly Type DATE_TIME = typeof(DateTime);
		
		/// <summary>
		/// Millisecond precision keeps DateTime values to the millisecond through the XML round
		/// trip.
		/// </summary>
		private const string DATETIME_FMTSTR="yyyy-MM-dd HH:mm:ss.fff";
		
		#region RC1
		
		/// <summary>
		/// Counts attempts, not retries: retrytimes 3 allows up to three calls with two one-second
		/// sleeps between them, and the third failure is rethrown. Zero or one rethrows the first
		/// failure.
		/// </summary>
		public static object GetRC1(FIDbAccess db, int retrytimes,
		                            string sql, params object[] values)
		{
			int retry=0;
			for(;;) {
				retry++;
				try {
					return db.GetRC1BySQL(sql,values);
				} catch  {
					if (retry>=retrytimes) throw;
				}
				Thread.Sleep(1000);
			}			
		}
		
		/// <summary>
		/// Returns -1 when the single value is null or DBNull, so a query that really yields -1
		/// looks the same to the caller as one with no value.
		/// </summary>
		public static Int64 GetRC1Int64(FIDbAccess db, int retrytimes,
		                            string sql, params object[] values)
		{
			object rc1 = GetRC1(db, retrytimes, sql,values);
			if (!Convert.IsDBNull(rc1) && rc1 != null) {
				return Convert.ToInt64(rc1);
			}
			return -1;
		}
		
		#endregion
		
		#region DataTable Access
		
		/// <summary>
		/// Same retry scheme as GetRC1: the attempt count reaches retrytimes before the last
		/// exception is rethrown, with a one-second sleep between attempts.
		/// </summary>
		public static DataTable GetDataTableBySQL(FIDbAccess db, int retrytimes,
		                                          string sql, params object[] values)
		{
			int retry=0;
			for(;;) 
			{
				retry++;
				try {
					return db.GetDataTableBySQL(sql,values);
				} catch  {
					if (retry>=retrytimes) throw;
				}
				Thread.Sleep(1000);
			}	
		}
		
		/// <summary>
		/// The explicit return after ExecSQL ends the loop on success, because the method returns
		/// nothing.
		/// </summary>
		public static void ExecSQL(FIDbAccess db, int retrytimes,
		                           string sql, params object[] values) {
			int retry=0;
			for(;;) 
			{
				retry++;
				try {
					db.ExecSQL(sql,values);
					return;
				} catch  {
					if (retry>=retrytimes) throw;
				}
				Thread.Sleep(1000);
			}				
		}
		
		/// <summary>
		/// On a retry the processor is called again from the start of a fresh reader, so any rows
		/// it handled in a failed attempt may be seen twice.
		/// </summary>
		public static void GetDataObjectsBySQL(Action<IDataReader> processor,
		                                       FIDbAccess db, int retrytimes,
		                                      string sql, params object[] values)
		{
			int retry=0;
			for(;;) 
			{
				retry++;
				try {
					db.GetDataObjectsBySQL(processor,sql,values);
					return;
				} catch  {
					if (retry>=retrytimes) throw;
				}				
				Thread.Sleep(1000);				
			}				
		}
		#endregion
		
		#region DataTable XML
		
		/// <summary>
		/// convert a DataTable into an XmlDocument
		/// </summary>
		/// <param name="tb"></param>
		/// <returns>two child node: columns, rows</returns>
		public static XmlDocument ConvertDataTableToXml(DataTable tb)
		{
			XmlDocument retdoc = new XmlDocument();
			// The wrapper root element is what LoadDataTableFromXml(XmlDocument) looks for with
			// the path root/datatable.
			retdoc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><root></root>");
			
			XmlNode nd = retdoc.CreateElement("datatable");
			retdoc.DocumentElement.AppendChild(nd);
			ConvertDataTableToXml(tb,nd);
			
			return retdoc;
		}
		
		/// <summary>
		/// The node must belong to a document, because attributes and elements are created through
		/// node.OwnerDocument. Columns are written before rows, which is the order the loader reads
		/// them in.
		/// </summary>
		public static void ConvertDataTableToXml(DataTable tb, XmlNode node)
		{
			XmlAttribute xatb = node.OwnerDocument.CreateAttribute("name");
			xatb.Value=tb.TableName;
			node.Attributes.Append(xatb);
			
			ConvertColumns(tb,node);
			ConvertRows(tb,node);
		}
		/// <summary>
		/// Each col element stores the column name as text and the full type name in "type", which
		/// the loader passes to Type.GetType. The "idx" attribute is the column position that row
		/// cells refer to.
		/// </summary>
		static void ConvertColumns(DataTable tb, XmlNode tbnode)
		{
			XmlDocument retdoc = tbnode.OwnerDocument;
			XmlNode nd = retdoc.CreateElement("columns");
			
			XmlAttribute xatb = retdoc.CreateAttribute("count");
			xatb.Value=tb.Columns.Count.ToString();
			nd.Attributes.Append(xatb);
			
			tbnode.AppendChild(nd);
			
			for(int i=0; i<tb.Columns.Count; i++)
			{
				DataColumn dcol = tb.Columns[i];
				XmlNode coln = retdoc.CreateElement("col");
				coln.InnerText = dcol.ColumnName;
				
				xatb = retdoc.CreateAttribute("type");
				xatb.Value = dcol.DataType.ToString();
				coln.Attributes.Append(xatb);
				
				xatb = retdoc.CreateAttribute("idx");
				xatb.Value = i.ToString();
				coln.Attributes.Append(xatb);
				
				nd.AppendChild(coln);
			}
		}
		/// <summary>
		/// Each table row becomes a row element under "rows", and each cell becomes a nested "row"
		/// element whose "idx" attribute holds the column position.
		/// </summary>
		static void ConvertRows(DataTable tb, XmlNode tbnode)
		{
			XmlDocument retdoc = tbnode.OwnerDocument;
			XmlNode nd = retdoc.CreateElement("rows");
			tbnode.AppendChild(nd);
			
			XmlAttribute xatb = retdoc.CreateAttribute("count");
			xatb.Value=tb.Rows.Count.ToString();
			nd.Attributes.Append(xatb);
			
			foreach (DataRow dr in tb.Rows) 
			{
				XmlNode rn = retdoc.CreateElement("row");
				nd.AppendChild(rn);
				for(int i=0; i<tb.Columns.Count; i++)
				{
					object value = dr[i];
					// Null and DBNull cells get no element at all, so after loading those columns
					// keep the new row's default, which is DBNull.
					if (Convert.IsDBNull(value)) continue;
					if (value==null) continue;
					
					XmlNode crn = retdoc.CreateElement("row");
					
					xatb = retdoc.CreateAttribute("idx");
					xatb.Value = i.ToString();
					crn.Attributes.Append(xatb);
					
					rn.AppendChild(crn);
					
					if (tb.Columns[i].DataType==DATE_TIME) 
					{
						DateTime tm = (DateTime) value;
						// Written as, for example, 2020-01-02 03:04:05.678 and read back with
						// Convert.ToDateTime.
						crn.InnerText = tm.ToString(DATETIME_FMTSTR);
					} else if (tb.Columns[i].DataType==BYTEARRAY) 
					{
						byte[] bytes = (byte[]) value;
						// An empty array encodes to an empty string, which leaves the element
						// empty; the loader turns an empty byte-array cell back into an empty
						// array.
						crn.InnerText = Convert.ToBase64String(bytes);
					} else 
					{
						string valuestr = value.ToString();
						// An empty string value leaves the element empty, and the loader reads it
						// back as an empty string.
						if (!string.IsNullOrEmpty(valuestr))
							crn.InnerText = valuestr;
					}
				}
			}
		}
		
		/// <summary>
		/// Load table from XML Document. The document format must satisfy the
		/// format created from ConvertDataTableToXml
		/// </summary>
		/// <param name="doc"></param>
		/// <returns></returns>
		public static DataTable LoadDataTableFromXml(XmlDocument doc)
		{
			// Returns null when the document lacks root/datatable, rather than throwing.
			XmlNode root = doc.SelectSingleNode("root/datatable");
			if (root != null) return LoadDataTableFromXml(root);
			return null;
		}
		
		public static DataTable LoadDataTableFromXml(XmlNode node)
		{
			DataTable dt = new DataTable();
			// Throws if the node has no name attribute. Columns are added in document order, so
			// the idx values in cells must match that order.
			dt.TableName = node.Attributes["name"].Value;
			
			XmlNodeList xnls = node.SelectNodes("columns/col");
			foreach(XmlNode xnd in xnls) {
				Type type = Type.GetType(xnd.Attributes["type"].Value);
				dt.Columns.Add(xnd.InnerText,type);
			}
			
			// BeginLoadData suspends notifications and constraints while rows are added.
			// AcceptChanges runs before EndLoadData so the loaded rows end up Unchanged, not
			// Added.
			dt.BeginLoadData();
			XmlNodeList rows = node.SelectNodes("rows/row");
			foreach(XmlNode rnode in rows) 
			{
				DataRow dr = dt.NewRow();
				// Cells are the child elements of each outer row; a column with no cell element
				// stays DBNull.
				foreach(XmlNode xnd in rnode.ChildNodes) {
					int idx = Convert.ToInt32(xnd.Attributes["idx"].Value);
					
					Type type = dt.Columns[idx].DataType;
					string text = xnd.InnerText;
					
					if (type==DATE_TIME) 
					{
						if (!string.IsNullOrWhiteSpace(text)) {
							dr[idx] = Convert.ToDateTime(text);
						}
					}
					else if (type==BYTEARRAY)
					{
						if (string.IsNullOrWhiteSpace(text)) {
							dr[idx] = new byte[0];
						} else {
							dr[idx] = Convert.FromBase64String(text);
						}
					}
					else
					{
						// A string is stored in a column that may be typed, for example Int32; the
						// DataRow converts "42" to the column type, and text that cannot be
						// converted throws.
						dr[idx] = text;
					}
				}
				dt.Rows.Add(dr);
			}
			dt.AcceptChanges();                   
			dt.EndLoadData();
			
			return dt;
		}
		
		#endregion
		
		#region DataRow Map Into Object
		/// <summary>
		/// Convert DataRow into an Object with type T. 
		/// In the definition of the fields or properities of T, they must have
		/// attribute FIDatatableColumnMappingAttribute, which 
		/// specifies the column name in DataTable.
		/// </summary>
		/// <typeparam name="T">must have a default constructor</typeparam>
		/// <param name="dr"></param>
		/// <returns></returns>
		public static T ConvertToObject<T>(DataRow dr) where T : new()
		{
			T rst = new T();
			FillObject(dr, rst);
			return rst;
		}
		
		public static T ConvertToObject<T>(IDataReader reader) where T : new()
		{
			T rst = new T();
			FillObject(reader, rst);
			return rst;
		}

		/// <summary>
		/// Fields are set before properties. Only the first mapping attribute on a member is used,
		/// and members whose column is missing from the table are left unchanged.
		/// </summary>
		public static void FillObject(DataRow dr, object rst)
		{
			Type tp = rst.GetType();
			
			FieldInfo[] fis = tp.GetFields(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(FieldInfo fi in fis)
			{
				object[] dca = fi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];

					if (dr.Table.Columns.Contains(cur.FieldName))
					{
						fi.SetValue(rst,
						           GetTypedValue(fi.FieldType, dr[cur.FieldName]));
					}
				}   
			}
			
			PropertyInfo[] pis = tp.GetProperties(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(PropertyInfo pi in pis)
			{
				object[] dca = pi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];

					if (dr.Table.Columns.Contains(cur.FieldName))
					{
						pi.SetValue(rst,
						           GetTypedValue(pi.PropertyType,
						                         dr[cur.FieldName]),null);
					}
				}   
			}
		}
		
		public static void FillObject(IDataReader reader, object rst)
		{
			Type tp = rst.GetType();
			
			FieldInfo[] fis = tp.GetFields(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(FieldInfo fi in fis)
			{
				object[] dca = fi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];

					int fieldindex;
					// GetFieldIndex returns -1 for a missing column, which skips the member
					// instead of throwing.
					if ((fieldindex = GetFieldIndex(reader, cur.FieldName))>=0)
					{
						object value = reader.GetValue(fieldindex);
						fi.SetValue(rst,
						            GetTypedValue(fi.FieldType, value));
					}
				}   
			}
			
			PropertyInfo[] pis = tp.GetProperties(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(PropertyInfo pi in pis)
			{
				object[] dca = pi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];


					int fieldindex;
					if ((fieldindex = GetFieldIndex(reader, cur.FieldName))>=0)
					{
						object value = reader.GetValue(fieldindex);
						pi.SetValue(rst,
						            GetTypedValue(pi.PropertyType,
						                          value),null);
					}
				}   
			}
		}
		
		// When we need to convert tens of thousands of datarows into objects,
		// we don't want to fetch the column mapping all over again every row,
		// so we create a mapping of property/field to field name.
		public static Tuple<string,PropertyInfo,FieldInfo>[] 
			GetObjectMapping(Type tp)
		{
			var ls = new List<Tuple<string,PropertyInfo,FieldInfo>>();
			
			FieldInfo[] fis = tp.GetFields(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(FieldInfo fi in fis)
			{
				object[] dca = fi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];
					
					var tuple = new Tuple<string,PropertyInfo,FieldInfo>(
						cur.FieldName, null, fi);
					
					ls.Add(tuple);
				}   
			}
			
			PropertyInfo[] pis = tp.GetProperties(
				BindingFlags.Public | BindingFlags.Instance);

			foreach(PropertyInfo pi in pis)
			{
				object[] dca = pi.GetCustomAttributes(
					typeof(FIDatatableColumnMappingAttribute), false);

				if (dca.Length>0)
				{
					FIDatatableColumnMappingAttribute cur =
						(FIDatatableColumnMappingAttribute)dca[0];
					
					var tuple = new Tuple<string,PropertyInfo,FieldInfo>(
						cur.FieldName, pi, null);
					ls.Add(tuple);
				}   
			}
			
			return ls.ToArray();
		}
		
		public static T ConvertToObject<T>(DataRow dr, 
		                                   Tuple<string,PropertyInfo,FieldInfo>[] mapping) 
			where T : new()
		{
			T rst = new T();
			
			// One thing to notice here is that the mapping contains column names
			// that the datarow may not have due to the SQL query.
			
			// For example, if we need three datatables into objects, say A, B, C,
			// then the mapping array must have all the column names of A, B and C
			foreach(var tp in mapping) 
			{
				// Columns named in the mapping but missing from this row's table are skipped, so
				// one mapping can serve queries that return different column sets.
				if (dr.Table.Columns.Contains(tp.Item1))
				{
					if (tp.Item2!=null)
						tp.Item2.SetValue(rst,
						                   GetTypedValue(tp.Item2.PropertyType,
						                                 dr[tp.Item1]),null);
					else
						tp.Item3.SetValue(rst,
						                  GetTypedValue(tp.Item3.FieldType,
						                                dr[tp.Item1]));
				}
			}
			return rst;
		}
		
		public static T ConvertToObject<T>(IDataReader reader,
		                                   Tuple<string,PropertyInfo,FieldInfo>[] mapping) 
			where T : new()
		{
			T rst = new T();
			
			foreach(var tp in mapping) 
			{
				int fieldindex;
				// Each mapped column is looked up by name on every row; a missing name costs a
				// caught exception inside GetFieldIndex.
				if ((fieldindex = GetFieldIndex(reader, tp.Item1))>=0)
				{
					object value = reader.GetValue(fieldindex);
					if (tp.Item2!=null)
						tp.Item2.SetValue(rst,
						                  GetTypedValue(tp.Item2.PropertyType,
						                                value),null);
					else
						tp.Item3.SetValue(rst,
						                  GetTypedValue(tp.Item3.FieldType,value));
				}
			}
			return rst;
		}
		
		/// <summary>
		/// The mapping is built once for T and reused for every row. Objects are appended to ls, so
		/// existing contents are kept.
		/// </summary>
		public static void LoadObjects<T>(DataTable tb, List<T> ls) 
			where T : new()
		{
			var tuple = GetObjectMapping(typeof(T));
			
			foreach(DataRow dr in tb.Rows)
			{
				ls.Add(ConvertToObject<T>(dr, tuple));
			}
		}
		
		/// <summary>
		/// Consumes the reader up to its end with Read; it must be positioned before the first row.
		/// </summary>
		public static void LoadObjects<T>(IDataReader reader, List<T> ls) 
			where T: new()
		{
			var tuple = GetObjectMapping(typeof(T));
			while(reader.Read())
			{
				ls.Add(ConvertToObject<T>(reader, tuple));
			}
		}
		#endregion
		
		#region Read Schema Information
		/// <summary>
		/// Splits a script at lines that are only GO, in any case and with surrounding whitespace
		/// allowed; the GO line itself is dropped. For example "A", "GO", "B" gives two blocks, "A"
		/// and "B", each ending in a newline. Two GO lines in a row add an empty block, but
		/// trailing text is added only if it is not blank. Disposing the StreamReader also closes
		/// the given stream.
		/// </summary>
		public static string[] SplitSQLBlock(Stream stream)
		{
			var rst = new List<string>();
			using(StreamReader sr = new StreamReader(stream,Encoding.UTF8)) 
			{
				var sb = new StringBuilder();
				for(;;) {
					string line = sr.ReadLine();
					if (line==null) break;
					
					if (string.Compare("GO",line.Trim(),true)==0) {
						rst.Add(sb.ToString());
						sb = new StringBuilder();
						continue;
					}
					
					sb.AppendLine(line);
				}
				
				if (!string.IsNullOrWhiteSpace(sb.ToString().Trim())) {
					rst.Add(sb.ToString());
				}
			}
			return rst.ToArray();
		}
		
		/// <summary>
		/// Same splitting rules as the Stream overload, applied to text already in memory.
		/// </summary>
		public static string[] SplitSQLBlock(string txt)
		{
			var rst = new List<string>();
			using(StringReader sr = new StringReader(txt)) 
			{
				var sb = new StringBuilder();
				for(;;) {
					string line = sr.ReadLine();
					if (line==null) break;
					
					if (string.Compare("GO",line.Trim(),true)==0) {
						rst.Add(sb.ToString());
						sb = new StringBuilder();
						continue;
					}
					
					sb.AppendLine(line);
				}
				
				if (!string.IsNullOrWhiteSpace(sb.ToString().Trim())) {
					rst.Add(sb.ToString());
				}
			}
			return rst.ToArray();
		}
		#endregion   
		
		#endregion
		
		#region Used by Converting
		static int GetFieldIndex(IDataReader reader, string fieldname)
		{
			try {
				// GetOrdinal throws when the name is not found; catching it turns any failure into
				// -1, which callers treat as "column absent".
				return reader.GetOrdinal(fieldname);
			} catch {
				return -1;
			}
		}
		#endregion
		
		#region Type Convert
		/// <summary>
		/// Chooses a conversion by the target type's TypeCode. All integer and char types go
		/// through GetFieldInt with default 0 and then narrow with Convert, which throws when the
		/// value does not fit (for example 300 into Byte). A Boolean is true only when the integer
		/// is above zero. Single goes through GetFieldDouble.
		/// </summary>
		public static object GetTypedValue(Type tp, object value)
		{
			TypeCode tpcd = Type.GetTypeCode(tp);
			switch(tpcd)
			{
				case TypeCode.Byte:
					return Convert.ToByte(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.Boolean:
					return FIDbAccess.GetFieldInt(value,0)>0;
				case TypeCode.DateTime:
					return FIDbAccess.GetFieldDateTime(value,DateTime.MinValue);
				case TypeCode.Decimal:
					return FIDbAccess.GetFieldDecimal(value,decimal.Zero);
				case TypeCode.Double:
					return FIDbAccess.GetFieldDouble(value,0d);
				case TypeCode.Int16:
					return Convert.ToInt16(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.Int32:
					return Convert.ToInt32(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.Int64:
					return Convert.ToInt64(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.UInt16:
					return Convert.ToUInt16(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.Char:
					return Convert.ToChar(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.UInt32:
					return Convert.ToUInt32(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.UInt64:
					return Convert.ToUInt64(FIDbAccess.GetFieldInt(value,0));
				case TypeCode.DBNull:
					return null;
				// byte[] is handled specially; any other Object-coded target type is given the
				// string from GetFieldString with an empty default.
				case TypeCode.Object:
					if (tp.Equals(typeof(byte[]))) {
						return FIDbAccess.GetFieldBytes(value);
					}
					return FIDbAccess.GetFieldString(value,string.Empty);
				case TypeCode.Single:
					return Convert.ToSingle(FIDbAccess.GetFieldDouble(value,0d));
				case TypeCode.SByte:
					return Convert.ToSByte(FIDbAccess.GetFieldInt(value,0));
				default:
					// String and any TypeCode not listed above end up here.
					return FIDbAccess.GetFieldString(value,string.Empty);
			}
		}
		#endregion    
	}
}
