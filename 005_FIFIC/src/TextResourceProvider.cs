/*
 * Looks up localized text in per-language XML files. GetResource maps the language to a folder,
 * loads the file through LoadResource on first use, and caches it in a shared dictionary under one
 * lock. It then picks a node by the upper-cased resource ID and formats it with any arguments;
 * when the file or node is missing, the resource ID itself comes back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.IO;

namespace FI.FIC
{
    /// <summary>
    /// 文字提供程序
    /// </summary>
    public static class TextResourceProvider
    {
        /// <summary>
        /// 语言资源的编码
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        private static string GetLanguageDirectoryName(ResourceLanguages language)
        {
            // Any value other than Chinese or French, including English or an undefined cast,
            // falls to en-us.
            switch (language)
            {
                case ResourceLanguages.Chinese:
                    return "zh-chs";
                case ResourceLanguages.French:
                    return "fr-fr"; 
                default:
                    return "en-us";
            }
        }

        /// <summary>
        /// 在文件中查找指定编码的文字资源（因为字符串可能包含参数，返回前请进行格式化）
        /// </summary>
        /// <param name="language"></param>
        /// <param name="filename"></param>
        /// <param name="resid"></param>
        /// <param name="paramvalues"></param>
        /// <returns></returns>
        public static string GetResource(ResourceLanguages language,string filename, string resid,params object[] paramvalues)
        {
            // Example: Chinese with " Reports.xml " gives zh-chs\Reports.xml; Trim drops the outer
            // spaces, and a null filename throws here.
            string relativepath= GetLanguageDirectoryName(language) + "\\" + filename.Trim();

            string key = relativepath.ToUpper();

            XmlDocument d = null;
            bool found;

            lock (_documentsLock)
            {
            if (_Documents.ContainsKey(key) == false)
            {
                lock (_documentsLock)
                {
                    if (_Documents.ContainsKey(key) == false)
                    {
                      
                        XmlDocument doc = LoadResource(relativepath);
                        // A null document is stored too, so a missing file is probed once and
                        // later calls return resid without touching the disk.
                        _Documents.Add(key, doc);
                    }
                }
            }
            // The read stays inside the lock because another thread may be adding to the
            // dictionary at the same time.
            found = _Documents.TryGetValue(key, out d);
            }

            if(found)
            {
                if (d != null)
                {
                    // resid is used as an XPath relative to the root, so "title" selects a child
                    // element named TITLE; element names in the file must be upper-case.
                    XmlNode n = d.DocumentElement.SelectSingleNode(resid.ToUpper());
                    if (n != null)
                    {
                        if (paramvalues == null || paramvalues.Length == 0)
                        {
                            return n.InnerText;
                        }
                        else
                        {
                            // Placeholders such as {0} are filled from paramvalues; an index
                            // beyond the supplied count throws FormatException.
                            return string.Format(n.InnerText, paramvalues);
                        }

                    }
                }
            }

            return resid;
        }

        /// <summary>
        /// 从磁盘中加载资源文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        private static XmlDocument LoadResource(string filename)
        {
            filename = filename.Replace('\\', Path.DirectorySeparatorChar); // the "\\" of GetResource is Windows-only; Mono on Linux needs '/'
            string f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages", filename);
          
            
            if(System.IO.File.Exists(f))
            {
                XmlDocument doc = new XmlDocument();
                // A malformed file makes Load throw before Add runs, so nothing is cached and the
                // next call retries.
                doc.Load(f);
                return doc;
            }
            f = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("bin", "Languages"), filename);
            
            //文件可能在子目录，需支持执行程序在bin目录运行

            if (System.IO.File.Exists(f))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(f);
                return doc;
            }

            return null;
        }

       
        /// <summary>
        /// 资源文档
        /// </summary>
        private static Dictionary<string, XmlDocument> _Documents = new Dictionary<string, XmlDocument>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Guards all access to _Documents.
        /// </summary>
        private static object _documentsLock = new object();
    }
}
