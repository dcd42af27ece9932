using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using FI.FIC.Contracts.DataObjects.Chart;

namespace FI.FIC.DataProviders
{
    /// <summary>The feed shown by an RSS chart, fetched by the server for the page (as a proxy).</summary>
    internal static class RSSProcess
    {
        /// <summary>
        /// The feed at the URL as XML text, keeping only its first maxRecCount items (all of them
        /// when maxRecCount is 0 or less). A reply that is not XML is passed on as it came.
        /// A download failure throws the coded FIC error.
        /// </summary>
        public static string GetRSSProxyContent(ChartResultBase chart, string url, int maxRecCount)
        {
            string content;
            try
            {
                using (var wc = new WebClient())
                {
                    content = Encoding.UTF8.GetString(wc.DownloadData(url));
                }
            }
            catch (Exception ex)
            {
                throw FIError.Exception(1694646292u, "VALRITRA_Exception_E0X65024014", ex);
            }
            if (maxRecCount <= 0)
            {
                return content;
            }
            XDocument doc;
            try
            {
                doc = XDocument.Parse(content);
            }
            catch (System.Xml.XmlException)
            {
                return content;
            }
            // RSS items are <item>, Atom ones <entry>; either may sit in a namespace.
            var items = doc.Descendants().Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "entry").ToList();
            foreach (XElement extra in items.Skip(maxRecCount))
            {
                extra.Remove();
            }
            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                doc.Save(writer);
            }
            return sb.ToString();
        }
    }
}
