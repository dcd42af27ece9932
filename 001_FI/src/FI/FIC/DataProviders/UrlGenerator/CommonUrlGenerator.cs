/*
 * A generic URL generator plug-in that takes a base address and name/value pairs and joins them
 * into a query string. Parameters must be set after BaseAddress, because SetParamValue ignores
 * them while the address is null or empty. GetUrl then appends every stored pair.
 */
using VALRITRA.FI.UrlGenerator;
using System;
using System.Collections.Generic;
using System.Web;

namespace FI.FIC.DataProviders.UrlGenerator
{
    public class CommonUrlGenerator : IUrlGenerator
    {
        private const string _ID = "335F9999-4EA9-4E7E-A81F-EA26FE6BEC7A";

        public Guid ID
        {
            get
            {
                // Parsed from the constant on each read, so every instance reports the same ID.
                return new Guid(_ID);
            }
        }
        public string Name
        {
            get
            {
                return "Common URL";
            }
        }

        public string Description
        {
            get
            {
                return "Common URL";
            }
        }

        public string[] Parameters
        {
            get
            {
                // Declares no parameters; UrlGeneratorAssembly turns this null into an empty list.
                return null;
            }
        }

        public string BaseAddress { get; set; }
        public string UserID { get; set; }
        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        private string _Version = "1.0.0.0";
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>();

        public string GetUrl()
        {
            string url = BaseAddress;
            foreach (KeyValuePair<string, string> kv in _params)
            {
                // The first pair is joined with '?' unless BaseAddress already contains one, and
                // later pairs with '&'. Only the values are URL-encoded. Example: base
                // "report.aspx" with a = "x y" gives "report.aspx?a=x+y".
                if (url.IndexOf("?", StringComparison.Ordinal) >= 0)
                {
                    url += string.Format("&{0}={1}", kv.Key, HttpUtility.UrlEncode(kv.Value));
                }
                else
                {
                    url = url + "?" + kv.Key + "=" + HttpUtility.UrlEncode(kv.Value);
                }
            }
            return url;
        }

        public void SetParamValue(string paramName, string paramValue)
        {
            if (string.IsNullOrEmpty(BaseAddress))
            {
                return;
            }
            // A repeated name replaces the earlier value, so each name appears only once in the
            // URL.
            if (_params.ContainsKey(paramName))
            {
                _params[paramName] = paramValue;
            }
            else
            {
                _params.Add(paramName, paramValue);
            }
        }
    }
}
