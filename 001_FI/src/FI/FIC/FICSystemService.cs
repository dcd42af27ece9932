/*
 * Answers the system-level service calls: a connection probe and a description of the server. The
 * description is built once per application domain, on the first call, under a double-checked lock
 * on a shared object, and the same instance is then returned to every caller. Its version entries
 * come from the running assembly's metadata and from the FICBLC.dll file on disk.
 */
using System;
using Zenlanix.ServiceModel;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace FI.FIC
{
    /// <summary>
    /// 基本系统模块服务接口的默认实现
    /// </summary>
    public class FICSystemService : FICServiceBase, IFICSystem
    {
        /// <summary>
        /// Shared by all instances; it stays null until the first GetServerInformation call fills
        /// it.
        /// </summary>
        private static Contracts.FICServerInfo _ServerParam = null;
        private static object _Sycsiobj = new object();

        /// <summary>
        /// 获取服务端的基本信息
        /// </summary>
        /// <returns>Contracts.FICServerInfo.</returns>
        public Contracts.FICServerInfo GetServerInformation()
        {
            if (_ServerParam == null)
            {
                lock (_Sycsiobj)
                {
                    if (_ServerParam == null)
                    {
                        _ServerParam = new Contracts.FICServerInfo();
                        _ServerParam.AdditionalParams.Add(new StringKeyValue() { Key = "AppVersion", Value = "5.0" });//数值编号
                        _ServerParam.AdditionalParams.Add(new StringKeyValue() { Key = "AppVersionName", Value = "FIC G5" });//版本名称
                        _ServerParam.AdditionalParams.Add(new StringKeyValue() { Key = "BLCAssemblyVersion", Value = GetAssemblyVersion() });  //从 dll 里读
                        _ServerParam.AdditionalParams.Add(new StringKeyValue() { Key = "BLCFileVersion", Value = GetFileVersion() });  //dll 的文件版本
                    }
                }
            }
            return _ServerParam;
        }

        private static string GetAssemblyVersion()
        {
            // This is the version of the assembly that contains this code, which need not match
            // the file version read from FICBLC.dll below.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.ToString();
        }

        private static string GetFileVersion()
        {
            // Tried in the application base folder first, then in its bin subfolder (the site's, as 018 reads it).
            string filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FICBLC.dll");
            if (File.Exists(filename))
            {
                return FileVersionInfo.GetVersionInfo(filename).FileVersion;
            }
            filename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\FICBLC.dll");
            if (File.Exists(filename))
            {
                return FileVersionInfo.GetVersionInfo(filename).FileVersion;
            }
            // Returned when the file is in neither folder, so BLCFileVersion is still added, with
            // an empty value.
            return string.Empty;
        }

        /// <summary>
        /// 测试与服务端的连通性
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public bool TestConnection()
        {
            // Reaching this method at all shows that routing and dispatch worked; failures there
            // come back as error codes or HTTP 500, never as false.
            return true;
        }
    }
}
