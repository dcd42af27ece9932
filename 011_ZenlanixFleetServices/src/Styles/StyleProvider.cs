using System;
using System.Collections.Generic;

namespace Zenlanix.Fleet.Services.Styles
{
    /// <summary>
    /// Client proxy for the page styles of a company: the UI styles (colours) users choose, the main
    /// style of the site and its logo.
    /// </summary>
    public class StyleProvider : Zenlanix.Standard.RemoteClientBase, IStyleProvider
    {
        private static readonly string CLASSNAME = typeof(IStyleProvider).FullName;

        public static readonly Type[] DataTypes = new Type[]
        {
            typeof(CustUIStyle), typeof(CustUIStyle[]),
            typeof(CustUIStyleList), typeof(CustUIStyleList[]),
            typeof(DefaultLogoFormat), typeof(DefaultLogoFormat[]),
            typeof(Zenlanix.Fleet.Services.Style.MainStyle), typeof(Zenlanix.Fleet.Services.Style.MainStyle[])
        };

        static StyleProvider()
        {
            RegisterKnownTypes();
        }

        public static void RegisterKnownTypes()
        {
            RegisterKnownTypes(DataTypes);
        }

        public StyleProvider(string[] servers)
            : base(servers) { }

        public StyleProvider(string[] servers, Zenlanix.Standard.TransferChannelBase channel)
            : base(servers, channel) { }

        protected override string ServiceTypeClassName
        {
            get { return CLASSNAME; }
        }

        public void DeleteCompanyUIStyle(string companyid, int styleid)
        {
            Invoke_("DeleteCompanyUIStyle", companyid, styleid);
        }

        public CustUIStyleList GetCompanyUIStyles(string companyid)
        {
            return Invoke_<CustUIStyleList>("GetCompanyUIStyles", companyid);
        }

        /// <summary>
        /// The style with the id, or the company's default style when styleid is -1 or not found.
        /// </summary>
        public CustUIStyle GetDefaultUIStyle(string companyid, int styleid)
        {
            return Invoke_<CustUIStyle>("GetDefaultUIStyle", companyid, styleid);
        }

        public byte[] GetLogoInMainStyle(string companyid, DefaultLogoFormat format)
        {
            return Invoke_<byte[]>("GetLogoInMainStyle", companyid, format);
        }

        public Zenlanix.Fleet.Services.Style.MainStyle GetMainStyle(string companyid)
        {
            return Invoke_<Zenlanix.Fleet.Services.Style.MainStyle>("GetMainStyle", companyid);
        }

        /// <summary>
        /// Adds (UIStyleID 0 or less) or updates the style.
        /// </summary>
        public void SetCompanyUIStyle(string companyid, CustUIStyle style)
        {
            Invoke_("SetCompanyUIStyle", companyid, style);
        }
    }
}
