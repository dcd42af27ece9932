/*
 * Loads an extension file's bytes from the ModulesInfoFiles table, by key or by file name, and
 * creates a separate AppDomain for it. The two Create methods build ExtendedDTProxy objects inside
 * that domain for callers. Both constructors throw when no row matches, and Init throws on empty
 * file content, so a constructed instance holds a domain until UnLoad. Dispose and UnLoad unload
 * that domain and clear the field, so the Create methods must be called before either.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using FI.FIC.Extention;

namespace FI.FIC.DataProviders.DataTableProvider.Extended
{
    /// <summary>
    /// 封装一个数据库中的扩展文件
    /// </summary>
    internal sealed class ExtendedDll : IDisposable
    {
        public Guid ID { get; private set; }
        public string DllName { get; private set; }
        public string Version { get; private set; }
        private AppDomain _AppDomain = null;
        private byte[] _FileData;
        private byte[] _FileHash;

        /// <summary>
        /// 新功能: 用Guid来标示扩展文件
        /// </summary>
        /// <param name="id"></param>
        public ExtendedDll(Guid id)
        {
            // The key is passed to the query helper as a separate argument for {0}; only the first
            // matching row is used.
            var dt = new Zenlanix.Data.FISqlConnection(FICHostEnvironment.FICDbConnectionString).GetDataTableBySQL(
                "select [Key],FILENAME,isnull(VERSION,'') as VERSION,FILECONTENT from ModulesInfoFiles where [Key]={0}", id.ToString());

            if(dt.Rows.Count == 0)
                throw new Exception("Cannot find the extended file--" + id.ToString());
            else
                Init(dt.Rows[0]);
        }

        /// <summary>
        /// 兼容以前的算法,使用文件名
        /// </summary>
        /// <param name="filename"></param>
        public ExtendedDll(string filename)
        {
            var dt = new Zenlanix.Data.FISqlConnection(FICHostEnvironment.FICDbConnectionString).GetDataTableBySQL(
                "select [Key],FILENAME,isnull(VERSION,'') as VERSION,FILECONTENT from ModulesInfoFiles where FILENAME={0}", filename);

            if(dt.Rows.Count == 0)
                throw new Exception("Cannot find the extended file--" + filename);
            else
                Init(dt.Rows[0]);
        }

        private void Init(DataRow dr)
        {
            // DataRow lookup by name falls back to a case-insensitive match, so KEY and FileName
            // find the [Key] and FILENAME columns.
            ID = new Guid(dr["KEY"].ToString());
            DllName = dr["FileName"].ToString();
            Version = Convert.IsDBNull(dr["Version"]) ? "" : dr["Version"].ToString();
            _FileData = (byte[])dr["FileContent"];

            if(_FileData == null || _FileData.Length == 0)
                throw new Exception(string.Format("Invalid File({0}), cannot create AppDomain.", DllName));

            // The MD5 of the content is kept so that WriteFileToDisk can skip rewriting an
            // identical file.
            _FileHash = ComputeHash(_FileData);

            // The domain loads from the application's Bin folder with shadow copying into Cache,
            // so assemblies there are copied before loading instead of being locked in place; it
            // shares the host's configuration file.
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationName = "EXT_APP" + DllName;
            setup.CachePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Cache");
            setup.ApplicationBase = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Bin");
            setup.PrivateBinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Bin");
            setup.ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            setup.ShadowCopyFiles = "true";
            _AppDomain = AppDomain.CreateDomain("EXT" + DllName, null, setup);
        }

        private static byte[] ComputeHash(byte[] buffer)
        {
            var fmd5 = new MD5CryptoServiceProvider();
            return fmd5.ComputeHash(buffer);
        }

        private void WriteFileToDisk(string filename, byte[] buffer)
        {
            // An existing file with the same MD5 is left alone; otherwise the file is created or
            // overwritten with buffer.
            if(File.Exists(filename) && IsEqual(ComputeHash(File.ReadAllBytes(filename)), _FileHash))
                return;

            using(FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                fs.Write(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// A null buffer throws on Length, which is caught and reported as not equal; buffers of
        /// equal length are then compared byte by byte.
        /// </summary>
        private static bool IsEqual(byte[] buffer1, byte[] buffer2)
        {
            try
            {
                if(buffer1.Length != buffer2.Length) return false;
            }
            catch(System.Exception)
            {
                return false;
            }

            return !buffer1.Where((t, i) => t != buffer2[i]).Any();
        }

        /// <summary>
        /// 新的COM扩展格式
        /// </summary>
        /// <param name="typename"></param>
        /// <returns></returns>
        public global::FI.FIC.Extention.IExtDataTable CreateInstanceNew(string typename)
        {
            // The proxy is created inside the extension's domain from this same assembly and comes
            // back as a reference into that domain; when the unwrap yields no ExtendedDTProxy, a
            // local uninitialized one is returned instead of null.
            ExtendedDTProxy obj = _AppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(ExtendedDTProxy).FullName) as ExtendedDTProxy;
            if(obj != null)
            {
                obj.InitNew(this.DllName, typename);
                return obj;
            }
            else
            {
                return new ExtendedDTProxy();
            }
        }

        /// <summary>
        /// Same as CreateInstanceNew, except the proxy is initialized through Init and returned as
        /// IExternalDataTable.
        /// </summary>
        public IExternalDataTable CreateInstance(string typename)
        {
            ExtendedDTProxy obj = _AppDomain.CreateInstanceAndUnwrap(Assembly.GetExecutingAssembly().FullName, typeof(ExtendedDTProxy).FullName) as ExtendedDTProxy;
            if(obj != null)
            {
                obj.Init(this.DllName, typename);
                return obj;
            }
            else
            {
                return new ExtendedDTProxy();
            }
        }

        #region IDisposable 成员

        public void Dispose()
        {
            UnLoad();
        }

        /// <summary>
        /// Exceptions from unloading are ignored, and the field is cleared regardless, so calling
        /// again does nothing.
        /// </summary>
        public void UnLoad()
        {
            if(_AppDomain != null)
            {
                try
                {
                    AppDomain.Unload(_AppDomain);
                }
                catch
                {
                }

                _AppDomain = null;
            }
        }

        #endregion
    }
}
