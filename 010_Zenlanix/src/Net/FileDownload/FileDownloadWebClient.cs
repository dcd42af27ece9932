/*
 * Client side of the file service, which builds request URLs and fetches either the serialized
 * listing or one file's bytes.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zenlanix.Net.FileDownload
{
    public class FileDownloadWebClient
    {
        const string FILESVC_PAGE = "filesvc.ashx?foldername=";

        /// <summary>
        /// Runs once before the class is first used and chains this check onto any callback already
        /// registered, so it applies process-wide.
        /// </summary>
        static FileDownloadWebClient()
        {
            ServicePointManager.ServerCertificateValidationCallback = ServicePointManager.ServerCertificateValidationCallback + CertificateValidationCallBack;
        }

        static bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the SSL policy reports no errors.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        static byte[] GetDataFromServer(string url)
        {
            WebClient wc = new WebClient();
            // DownloadData throws WebException on an HTTP error status, so the server's 503
            // replies reach callers of GetFiles and GetFileData as exceptions.
            return wc.DownloadData(url);
        }

        public static ZenlanixFileList GetFiles(string baseurl, string foldername)
        {
            // tp=0 requests the listing, which is parsed with FillFromBuffer, so both ends must
            // share the ZenlanixFileList layout.
            var url = CombinURL(baseurl, FILESVC_PAGE + foldername) + "&tp=0";
            byte[] buffer = GetDataFromServer(url);
            ZenlanixFileList res = new ZenlanixFileList();
            res.FillFromBuffer(buffer);
            return res;
        }

        public static byte[] GetFileData(string baseurl, string foldername, string filename)
        {
            // Base64 can hold '+', '/' and '=', which are escaped before being added to the URL.
            var fn = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(filename)));//to skip spec char
            var url = CombinURL(baseurl, FILESVC_PAGE + foldername) + "&tp=1&fn=" + fn;
            return GetDataFromServer(url);
        }

        ///<summary>
        ///链接两个 URL
        ///如果 path1 为空则返回 path2
        ///</summary>
        ///<param name="path1">基本地址</param>
        ///<param name="path2">路径</param>
        ///<returns>两个地址链接后的 Url</returns>
        static string CombinURL(string path1, string path2)
        {
            if (path1.LastIndexOf('/') == path1.Length - 1)
                return path1 + path2;
            return path1 + '/' + path2;
        }
    }
}
