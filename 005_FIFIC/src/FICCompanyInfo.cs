/*
 * Describes one company by a settable ID and display name, plus a bag of string pairs that callers
 * fill through the getter, since the property has no setter.
 */
using System;
using System.Collections.Generic;
using Zenlanix.Security;

namespace FI.FIC
{
    /// <summary>
    /// 公司信息
    /// </summary>
    public class FICCompanyInfo
    {
        /// <summary>
        /// 公司内部唯一ID
        /// </summary>
        public string ID
        {
            get;
            set;
        }
        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 扩展参数集合
        /// </summary>
        public Dictionary<string, string> Properties { get { return _Properties; } }
        /// <summary>
        /// Keys compare ordinally ignoring case, so "Region" and "REGION" name one entry.
        /// </summary>
        private Dictionary<string, string> _Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    }
}
