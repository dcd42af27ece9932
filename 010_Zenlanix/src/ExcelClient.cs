/*
 * Reads the sheets of an Excel workbook into DataTables through the ACE OLE DB provider. A
 * workbook can be given as a local file, as bytes, or as a local or UNC path with credentials.
 * Byte input is written to a uniquely named file under App_Data/TempExcelFiles, read, and then
 * deleted. A UNC path is read with a plain read first, then after a "net use" connection, then
 * inside an IdentityScope, and the connection is removed afterwards.
 */
namespace Zenlanix
{
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Data;
	using System.Data.OleDb;
	using System.Text;
	
	using System.Collections.Generic;
	
	public class ExcelClient
	{
		#region UNC access
		/// <summary>
		/// The last path segment is removed to get the share: "\\srv\share\a.xlsx" becomes
		/// "\\srv\share". Returns true once net.exe has run and exited, whatever it reported; false
		/// only when starting or waiting on it throws.
		/// </summary>
		static bool NetConnect(string remoteHost, string userName, string passWord, bool isConnect)
		{
			bool result = false;
			string host = remoteHost.Trim();
			if (host.Substring(0, 2) != @"\\")
				host = @"\\" + host;
			int index = host.LastIndexOf(@"\");
			host = host.Substring(0, index);
			Process process = new Process();
			try
			{
				process.StartInfo.FileName = "net.exe";
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.RedirectStandardInput = true;
				process.StartInfo.RedirectStandardOutput = true;
				process.StartInfo.RedirectStandardError = true;
				process.StartInfo.CreateNoWindow = true;
				if (isConnect)
					process.StartInfo.Arguments = "use " + QuoteArgument(host) + " " + QuoteArgument(passWord) + " /user:" + QuoteArgument(userName);
				else
					process.StartInfo.Arguments = "use " + QuoteArgument(host) + " /delete";
				process.Start();
				process.StandardInput.Close();
				while (!process.HasExited)
				{
					process.WaitForExit(1000);
				}
				process.StandardError.ReadToEnd();
				process.StandardError.Close();
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			finally
			{
				process.Close();
				process.Dispose();
			}
			return result;
		}
		
		/// <summary>
		/// Applies Windows command-line quoting. Backslashes are doubled, with one more added, only
		/// when they come before a quote, and trailing backslashes are doubled before the closing
		/// quote. Example: a\"b becomes "a\\\"b", c:\dir\ becomes "c:\dir\\", and null becomes "".
		/// </summary>
		static string QuoteArgument(string value)
		{
			var sb = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char ch in value ?? string.Empty)
			{
				if (ch == '\\') {
					backslashes++;
					continue;
				}
				if (ch == '"')
					sb.Append('\\', backslashes * 2 + 1);
				else
					sb.Append('\\', backslashes);
				backslashes = 0;
				sb.Append(ch);
			}
			sb.Append('\\', backslashes * 2);
			sb.Append('"');
			return sb.ToString();
		}
		#endregion
		
		#region File IO
		static byte[] GetFileBytes(string path)
		{
			// FileShare.ReadWrite lets the file be opened while another process has it open for
			// writing.
			using(FileStream fs = new FileStream(
				path,FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				byte[] bytes = new byte[fs.Length];
				fs.Read(bytes,0,(int) fs.Length);
				fs.Flush();
				fs.Dispose();
				return bytes;
			}
		}
		
		static byte[] LoadFile(string path, bool islocalhost, 
		                       string uid, string password)
		{
			try {
				return GetFileBytes(path);
			} catch {}
			
			string domain = string.Empty;
			string user = uid;
			int index = uid.IndexOf(@"\");
			if (index>=0) {
				domain = uid.Remove(index);
				user = uid.Remove(0, index+1);
			}
			
			try {
				// query with the user using the machine the user name and uid
				if (islocalhost && !string.IsNullOrEmpty(uid) && !string.IsNullOrEmpty(password)) {
					using (IdentityScope ids = new IdentityScope(domain,user,password))
					{
						return GetFileBytes(path);
					}
				} else {
					return GetFileBytes(path);
				}
			} catch(Exception) {
				if (islocalhost) throw;
			}
			
			// connect with given parameters
			try {
				NetConnect(path,uid,password,true);
			} catch(Exception) {}
			
			try {
				return GetFileBytes(path);
			} catch {
				// Last attempt combines the share connection with the IdentityScope; an exception
				// from it propagates, after the finally block disconnects the share.
				using (IdentityScope ids = new IdentityScope(domain,user,password)) {
					return GetFileBytes(path);
				}
			} finally {
				// disconnect from the share
				try {
					NetConnect(path,uid,password,false);
				} catch(Exception) {}
			}
		}
		
		static string UploadFileToDisk(byte[] buffer)
		{
			string dir = string.Empty;
			DirectoryInfo di = new DirectoryInfo(
				AppDomain.CurrentDomain.BaseDirectory);
			
			// When the base directory is named bin, App_Data is looked for in its parent.
			if(string.Compare(di.Name,"bin",true)==0) {
				dir = Path.Combine(di.Parent.FullName, "App_Data");
			} else {
				dir = Path.Combine(di.FullName, "App_Data");
			}
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			
			dir = Path.Combine(dir, "TempExcelFiles");
			if(!Directory.Exists(dir))
				Directory.CreateDirectory(dir);
			
			// A new GUID name keeps concurrent calls from writing to the same file.
			string filename=Path.Combine(dir,
			                             Guid.NewGuid().ToString()+".xlsx");
			
			using(FileStream fs = new FileStream(filename,FileMode.OpenOrCreate,FileAccess.Write)) 
			{
				fs.Write(buffer,0,buffer.Length);
				fs.Flush();
			}
			return filename;
		}
		
		static void DeleteFile(string filename)
		{
			try {
				File.Delete(filename);
			} catch  {}
		}
		#endregion
		
		#region ADO.Net Access
		/// <summary>
		/// HDR decides whether the first sheet row supplies column names. Only schema entries of
		/// type Table are read, each into a DataTable named after the sheet. With onlyfirsttable
		/// set, the loop stops after the first one.
		/// </summary>
		public static DataTable[] GetTables(string filename, bool hdr, bool onlyfirsttable)
		{
			var dts = new List<DataTable>();
			string connectstring = string.Format(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=""Excel 12.0;HDR={1};IMEX=1""", filename,
			                                     (hdr?"Yes":"No"));
			using (OleDbConnection conn = new OleDbConnection(connectstring))
			{
				conn.Open();
				var tables = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
				                                      new object[] { null, null, null, "Table" });

				foreach (DataRow row in tables.Rows)
				{
					var adpt = new OleDbDataAdapter(
						"select * from [" + row["TABLE_NAME"].ToString() + "]", conn);

					var tb = new DataTable();
					tb.TableName = row["TABLE_NAME"].ToString();
					adpt.Fill(tb);
					dts.Add(tb);  
					
					if (onlyfirsttable) break;
				}
			}
			
			return dts.ToArray();
		}
		
		public static DataTable[] GetTables(byte[] buffer, bool hdr,
		                                    bool onlyfirsttable)
		{
			// The temporary file is deleted whether reading succeeds or throws.
			string file = UploadFileToDisk(buffer);
			System.Data.DataTable[] dts=null;
			try {
				dts = GetTables(file,hdr,onlyfirsttable);
			} catch {
				DeleteFile(file);
				throw;
			}
			DeleteFile(file);
			return dts;
		}
		#endregion
		
		#region UNC Access
		static DataTable[] GetTables(string path, bool hdr,
		                             string uid, string password, bool onlyfirsttable)
		{
			if (string.IsNullOrEmpty(path))
				throw new Exception("The file name is null or empty.");
			
			bool islocalfile = true;
			// The path must be absolute for Uri to parse it; for a non-UNC path, LocalPath turns a
			// file URI form back into a plain path.
			Uri u = new Uri(path);
			if (u.IsUnc)
			{
				islocalfile = false;
			} else {
				islocalfile = true;
				path = u.LocalPath;
			}

			return GetTables(LoadFile(path,islocalfile,uid,password),
			                 hdr,false);
		}
		
		public static DataTable[] GetTables(string path, bool hdr,
		                                    string uid, string password)
		{
			return GetTables(path,hdr,uid,password,false);
		}
		
		public static DataTable GetTable(string path, bool hdr,
		                                 string uid, string password)
		{
			// Throws IndexOutOfRangeException when the workbook yields no tables.
			return GetTables(path,hdr,uid,password,true)[0];
		}
		#endregion
	}
	
}
