/*
 * Carries one service call from a client: session and locale details, the target application,
 * service type and method name, an object array of parameters and a list of string headers. Binary
 * and XML serialization both write a version number that is now 1, and the binary reader reads
 * headers only when that version is above 0. Parameter values pass through the base
 * SerializeObject and DeserializeObject helpers. In binary form a null parameter array is written
 * as a count of -1. In XML form each parameter element carries an index attribute that fixes its
 * position in the array.
 */
using System;
using System.Runtime.Serialization;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Zenlanix.ServiceModel
{
    [DataContract]
    public sealed class NetRequestObject : DataTransferObject2
    {
        #region Fields...
        [DataMemberAttribute]
        public string LoginIID = string.Empty;
        [DataMemberAttribute]
        public string SessionID = string.Empty;
        /// <summary>
        /// Defaults to "en-us", and ClientType defaults to Silverlight, for requests that do not
        /// set them.
        /// </summary>
        [DataMemberAttribute]
        public string LanguageID = "en-us";
        [DataMemberAttribute]
        public int UtcOffset = 0;
        [DataMemberAttribute]
        public int Flag = 0;
        [DataMemberAttribute]
        public ClientTypes ClientType = ClientTypes.Silverlight;
        [DataMemberAttribute]
        public string AppName = string.Empty;
        [DataMemberAttribute]
        public string ServiceType = string.Empty;
        [DataMemberAttribute]
        public string MethodName = string.Empty;
        [DataMemberAttribute]
        public object[] Parameters = null;

        /// <summary>
        /// Element and attribute names used only by the XML form of the message.
        /// </summary>
        private const string MSG_VER = "Ver";
        private const string MSG_LOGINIID = "LoginIID";
        private const string MSG_SESSIONID = "SessionID";
        private const string MSG_LANGUAGEID = "LanguageID";
        private const string MSG_UTCOFFSET = "UtcOffset";
        private const string MSG_FLAG = "Flag";
        private const string MSG_CLIENTTYPE = "ClientType";
        private const string MSG_APPNAME = "AppName";
        private const string MSG_SVETYPE = "ServiceType";
        private const string MSG_METHOD = "MethodName";
        private const string MSG_PARAMETERS = "Parameters";
        private const string MSG_PARAMETER = "Parameter";
        private const string MSG_COUNT = "count";
        private const string MSG_INDEX = "index";
        private const string HEADERS = "Headers";
        private const string HEADER = "Header";
        private const string KEY = "Key";
        private const string VAL = "Val";

        /// <summary>
        /// Written by both serializers; at 1 the binary stream always carries the header block
        /// after the parameters.
        /// </summary>
        private const byte DATA_VER = 1;

        private List<KeyValuePair<string, string>> _Headers = new List<KeyValuePair<string, string>>();
        #endregion

        #region Properties...
        /// <summary>
        /// Returns the live list, so headers are added by changing it directly; both deserializers
        /// also append to it without clearing it.
        /// </summary>
        public List<KeyValuePair<string, string>> Headers
        {
            get {
                return _Headers;
            }
        }
        #endregion

        #region Methods...
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            // Version 0 messages end after the parameters; from version 1 the headers follow them.
            byte ver = br.ReadByte();

            // The fields are read in exactly the order OnSerialize writes them, and ClientType
            // travels as its underlying int.
            this.LoginIID = br.ReadString();
            this.SessionID = br.ReadString();
            this.LanguageID = br.ReadString();
            this.UtcOffset = br.ReadInt32();
            this.Flag = br.ReadInt32();
            this.ClientType = (ClientTypes)br.ReadInt32();
            this.AppName = br.ReadString();
            this.ServiceType = br.ReadString();
            this.MethodName = br.ReadString();            
            this.Parameters = DeserializeParameters(br);
            if (ver > 0)
            {
                int count = br.ReadInt32();
                for (int i = 0; i < count; i++)
                    _Headers.Add(new KeyValuePair<string, string>(br.ReadString(), br.ReadString()));
            }
        }
        /// <summary>
        /// Always writes version 1, so the header count is written even when it is zero, which
        /// keeps the stream readable by the ver &gt; 0 branch.
        /// </summary>
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(DATA_VER);

            WriteString(bw, this.LoginIID);
            WriteString(bw, this.SessionID);
            WriteString(bw, this.LanguageID);
            bw.Write(this.UtcOffset);
            bw.Write(this.Flag);
            bw.Write((int)this.ClientType);
            WriteString(bw, this.AppName);
            WriteString(bw, this.ServiceType);
            WriteString(bw, this.MethodName);
            SerializeParameters(bw, this.Parameters);
            bw.Write(_Headers.Count);
            foreach (var kv in _Headers)
            {
                WriteString(bw, kv.Key);
                WriteString(bw, kv.Value);
            }
        }
        /// <summary>
        /// Writes -1 for a null array and 0 for an empty one, and nothing else follows in either
        /// case; for two parameters it writes 2 and then each value through SerializeObject.
        /// </summary>
        private static void SerializeParameters(BinaryWriter bw, object[] parameters)
        {
            int count = (parameters == null ? -1 : parameters.Length);
            bw.Write(count);
            if (count <= 0) return;
            for (int i = 0; i < parameters.Length; i++)
            {
                SerializeObject(bw, parameters[i]);
            }
        }
        /// <summary>
        /// Adds a Parameters element whose count attribute is -1 for null, and one Parameter
        /// element per value with its array position in an index attribute.
        /// </summary>
        private static void SerializeParameters(XElement node, object[] parameters)
        {
            XElement pNode = new XElement(MSG_PARAMETERS);
            node.Add(pNode);
            pNode.Add(new XAttribute(MSG_COUNT, parameters == null ? -1 : parameters.Length));

            if (parameters != null) {
                for (int i = 0; i < parameters.Length; i++) {
                    XElement subNode = SerializeObject(pNode, MSG_PARAMETER, parameters[i]);
                    subNode.Add(new XAttribute(MSG_INDEX, i));
                }
            }
        }
        /// <summary>
        /// A negative count yields null; a count larger than the number of children throws; each
        /// child is stored at the slot given by its index attribute, so count 2 with children
        /// indexed 1 then 0 still fills both slots in order. A missing count or index attribute
        /// makes Attribute return null and .Value throw, slots with no child stay null, and a
        /// repeated index overwrites the earlier value.
        /// </summary>
        private static object[] DeserializeParameters(XElement node)
        {
            int count = Convert.ToInt32(node.Attribute(MSG_COUNT).Value);
            if (count < 0) return null;
            List<XElement> elements = new List<XElement>(node.Elements());
            if (count > elements.Count)
                throw new FormatException("Parameter count exceeds the number of parameter elements.");
            object[] parameters = new object[count];

            foreach (XElement n in elements) 
            {
                SupportedTypes dataType;
                int index = Convert.ToInt32(n.Attribute(MSG_INDEX).Value);
                if (index < 0 || index >= count)
                    throw new FormatException("Parameter index is out of range.");
                parameters[index] = DeserializeObject(n, out dataType);
            }
            return parameters;
        }
        /// <summary>
        /// Mirrors the binary writer: -1 gives null, and otherwise exactly count objects are read
        /// in stream order.
        /// </summary>
        private static object[] DeserializeParameters(BinaryReader br)
        {
            int count = br.ReadInt32();
            if (count < 0) return null;
            List<object> objs = new List<object>();

            for (int i = 0; i < count; i++)
            {
                SupportedTypes dataType;
                objs.Add(DeserializeObject(br, out dataType));
            }
            return objs.ToArray();
        }
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                // The version element is read and its value dropped, since the XML reader does not
                // branch on the version.
                if (IsEqual(name, MSG_VER)) ReadInt16(e);
                else if (IsEqual(name, MSG_LOGINIID)) LoginIID = ReadString(e);
                else if (IsEqual(name, MSG_SESSIONID)) SessionID = ReadString(e);
                else if (IsEqual(name, MSG_LANGUAGEID)) LanguageID = ReadString(e);
                else if (IsEqual(name, MSG_UTCOFFSET)) UtcOffset = ReadInt32(e);
                else if (IsEqual(name, MSG_FLAG)) Flag = ReadInt32(e);
                else if (IsEqual(name, MSG_CLIENTTYPE)) ClientType = (ClientTypes)ReadInt32(e);
                else if (IsEqual(name, MSG_APPNAME)) AppName = ReadString(e);
                else if (IsEqual(name, MSG_SVETYPE)) ServiceType = ReadString(e);
                else if (IsEqual(name, MSG_METHOD)) MethodName = ReadString(e);
                else if (IsEqual(name, MSG_PARAMETERS)) Parameters = DeserializeParameters(e);
                else if (IsEqual(name, HEADERS))
                {
                    // Only children named Header are taken, and each must carry both Key and Val
                    // attributes or reading .Value on the missing attribute throws.
                    var q = e.Elements(HEADER);
                    foreach (var item in q)
                    {
                        string key = item.Attribute(KEY).Value;
                        string value = item.Attribute(VAL).Value;
                        _Headers.Add(new KeyValuePair<string, string>(key, value));
                    }
                }
            }
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);

            WriteString(node, MSG_VER, DATA_VER.ToString());
            WriteString(node, MSG_LOGINIID, LoginIID);
            WriteString(node, MSG_SESSIONID, SessionID);
            WriteString(node, MSG_LANGUAGEID, LanguageID);
            WriteInteger(node, MSG_UTCOFFSET, UtcOffset);
            WriteInteger(node, MSG_FLAG, Flag);
            WriteInteger(node, MSG_CLIENTTYPE, (int)ClientType);
            WriteString(node, MSG_APPNAME, AppName);
            WriteString(node, MSG_SVETYPE, ServiceType);
            WriteString(node, MSG_METHOD, MethodName);
            SerializeParameters(node, Parameters);

            // The Headers element is left out when the list is empty, so reading the XML back
            // leaves the list untouched.
            if (_Headers.Count > 0)
            {
                // WriteString returns the element it added, which then serves as the parent for
                // each Header element.
                XElement hsNode = WriteString(node, HEADERS, string.Empty);
                foreach (var kv in _Headers)
                {
                    var hNode = WriteString(hsNode, HEADER, string.Empty);
                    // XAttribute rejects a null value, so every header key and value must be
                    // non-null when writing XML.
                    hNode.Add(new XAttribute(KEY, kv.Key));
                    hNode.Add(new XAttribute(VAL, kv.Value));
                }
            }
        }
        #endregion      
    }
}
