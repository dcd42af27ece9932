/*
 * License data for a company: CompanyLic holds the company identity and a list of LicenseInfo
 * entries. Each entry is tied to a module GUID and carries a start date, an expiration and
 * free-form key/value properties. Both classes turn themselves into byte arrays with BinaryWriter
 * and parse them back in a static FromBuffer that returns null on any exception. CompanyLic embeds
 * each LicenseInfo as a length-prefixed nested buffer, so a license whose parse returns null is
 * dropped without failing the whole company record. Lookups walk the list in order and use the
 * first entry whose ModuleID matches.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;

namespace Zenlanix.Security.License
{
    /// <summary>
    /// 授权文件。
    /// </summary>
    public sealed class CompanyLic
    {
        #region Properties
        /// <summary>
        /// Written after the license list, at the end of the buffer; FromBuffer reads it only if a
        /// byte remains and ignores its value.
        /// </summary>
        private const byte VER = 1;

        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyID { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 授权列表。
        /// </summary>
        private List<LicenseInfo> lices = new List<LicenseInfo>();
        /// <summary>
        /// 授权列表。
        /// </summary>
        public List<LicenseInfo> Licenses
        {
            // Returns the live list, so callers add or remove licenses directly.
            get { return lices; }
        }
        #endregion ( Properties )

        /// <summary>
        /// Linear search: returns true as soon as a license with this exact ModuleID is found, and
        /// false for an empty list.
        /// </summary>
        public bool Exists(Guid moduleid)
        {
            foreach (LicenseInfo info in Licenses)
            {
                if (info.ModuleID.Equals(moduleid))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first license with a matching ModuleID, or null; duplicates after the first
        /// are never returned.
        /// </summary>
        public LicenseInfo GetLicense(Guid moduleid)
        {
            foreach (LicenseInfo info in Licenses)
            {
                if (info.ModuleID.Equals(moduleid))
                {
                    return info;
                }
            }

            return null;
        }

        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                // BinaryWriter.Write(string) throws on null, so CompanyID and CompanyName must be
                // non-null before ToArray is called.
                bw.Write(CompanyID);
                bw.Write(CompanyName);

                int count = lices.Count;
                bw.Write(count);
                foreach (LicenseInfo lic in lices)
                {
                    byte[] licBuffer = lic.ToArray();
                    // Each license is prefixed with its byte length so FromBuffer can cut out
                    // exactly that slice. For example, a 120-byte license is written as the Int32
                    // 120 followed by those 120 bytes.
                    int licLength = licBuffer.Length;
                    bw.Write(licLength);
                    bw.Write(licBuffer);
                }

                bw.Write(VER);

                bw.Flush();
                ms.Position = 0;
                return ms.ToArray();
            }
        }

        public static CompanyLic FromBuffer(byte[] buffer)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer, false))
                {
                    ms.Position = 0;
                    BinaryReader br = new BinaryReader(ms);

                    CompanyLic ret = new CompanyLic();
                    ret.CompanyID = br.ReadString();
                    ret.CompanyName = br.ReadString();

                    int licBufferCount = br.ReadInt32();
                    for (int i = 0; i < licBufferCount; i++)
                    {
                        // If the stream runs short, ReadBytes returns fewer bytes and that license
                        // may fail to parse and be skipped. A negative length makes ReadBytes
                        // throw, which the catch turns into a null result for the whole record.
                        int licCount = br.ReadInt32();
                        LicenseInfo lic = LicenseInfo.FromBuffer(br.ReadBytes(licCount));
                        if (lic != null)
                        {
                            ret.Licenses.Add(lic);
                        }
                    }

                    // PeekChar returns -1 at the end of the stream, so a buffer that ends right
                    // after the licenses still parses. The trailing version byte is consumed but
                    // not checked.
                    if (br.PeekChar() >= 0)
                    {
                        br.ReadByte();
                    }

                    return ret;
                }
            }
            catch
            {
                // Any read or format error yields null instead of an exception, so callers must
                // check for null.
                return null;
            }
        }
    }


    /// <summary>
    /// 授权信息。
    /// </summary>
    public sealed class LicenseInfo
    {
        #region Propertyies
        /// <summary>
        /// An int, so it takes four bytes at the start of the buffer; FromBuffer reads it back with
        /// ReadInt32 and discards it.
        /// </summary>
        private const int VER = 0;

        /// <summary>
        /// Lic文件GUID
        /// </summary>
        public Guid ID { get; set; }
        /// <summary>
        /// 公司ID
        /// </summary>
        public string CompanyID { get; set; }
        /// <summary>
        /// 公司名称
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// 模块GUID, Guid.Empty表示所有模块
        /// </summary>
        public Guid ModuleID { get; set; }

        /// <summary>
        /// 模块名称
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// 版本。
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 生效时间。
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// 失效时间。
        /// </summary>
        public DateTime Expiration { get; set; }

        /// <summary>
        /// 其他属性。
        /// </summary>
        private List<LicenseAddtionalPropertyObj> _Propertes =
            new List<LicenseAddtionalPropertyObj>();

        /// <summary>
        /// 其他属性。
        /// </summary>
        public List<LicenseAddtionalPropertyObj> AddtionalPropertes
        {
            get { return this._Propertes; }
        }
        /// <summary>
        /// 创建新的实例
        /// </summary>
        public LicenseInfo()
        {
            // Every new instance gets a fresh ID, and FromBuffer then replaces it with the stored
            // one.
            ID = Guid.NewGuid();
            ModuleID = Guid.Empty;
            StartDate = DateTime.Today;
            Expiration = DateTime.Today;
        }
        #endregion Propertyies

        public string GetAddtionalProperty(string key)
        {
            foreach (LicenseAddtionalPropertyObj obj in AddtionalPropertes)
            {
                // Keys match ordinally ignoring case, so "abc" and "ABC" find the same entry. The
                // first match wins, and null means no key matched.
                if (String.Compare(key, obj.Key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return obj.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// To Buffer。
        /// </summary>
        /// <returns></returns>
        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(VER);
                // Guids are stored as their string form and parsed back with new Guid(string) in
                // FromBuffer.
                bw.Write(ID.ToString());
                bw.Write(CompanyID);
                bw.Write(CompanyName);
                bw.Write(ModuleID.ToString());
                bw.Write(ModuleName);
                bw.Write(Version);
                // Dates are stored as raw ticks; new DateTime(ticks) on reading restores the value
                // but with Kind set to Unspecified.
                bw.Write(StartDate.Ticks);
                bw.Write(Expiration.Ticks);

                int count = AddtionalPropertes.Count;
                bw.Write(count);
                foreach (LicenseAddtionalPropertyObj prop in AddtionalPropertes)
                {
                    // Null property parts are written as empty strings, so they read back as
                    // empty.
                    bw.Write(prop.Key == null ? string.Empty : prop.Key);
                    bw.Write(prop.Value == null ? string.Empty : prop.Value);
                    bw.Write(prop.Description == null ? string.Empty : prop.Description);
                }

                bw.Flush();
                ms.Position = 0;
                return ms.ToArray();
            }
        }




        public static LicenseInfo FromBuffer(byte[] buffer)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(buffer, false))
                {
                    ms.Position = 0;
                    var br = new BinaryReader(ms);
                    LicenseInfo ret = new LicenseInfo();

                    // Reads past the four-byte version written by ToArray; the field order below
                    // must match ToArray exactly.
                    br.ReadInt32();
                    ret.ID = new Guid(br.ReadString());
                    ret.CompanyID = br.ReadString();
                    ret.CompanyName = br.ReadString();
                    ret.ModuleID = new Guid(br.ReadString());
                    ret.ModuleName = br.ReadString();
                    ret.Version = br.ReadString();
                    ret.StartDate = new DateTime(br.ReadInt64());
                    ret.Expiration = new DateTime(br.ReadInt64());

                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = br.ReadString();
                        string val = br.ReadString();
                        string desc = br.ReadString();
                        LicenseAddtionalPropertyObj obj = new LicenseAddtionalPropertyObj();
                        obj.Key = key;
                        obj.Value = val;
                        obj.Description = desc;
                        ret.AddtionalPropertes.Add(obj);
                    }

                    return ret;
                }
            }
            catch
            {
                return null;
            }
        }
    }



    /// <summary>
    /// 授权里附加章的属性
    /// </summary>
    public sealed class LicenseAddtionalPropertyObj
    {
        /// <summary>
        /// Key
        /// </summary>
        public string Key {get;set;}
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }
    }

}
