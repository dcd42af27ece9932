/*
 * Carries the result of a service call: a numeric error code, message and detail strings and one
 * result object. Binary and XML serialization write a version marker and then the fields, with
 * Result passed through the base helpers that record its data type. Readers must use the same
 * field order as the writers.
 */
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.IO;

namespace Zenlanix.ServiceModel
{
    [DataContract]
    public sealed class NetResponseObject : DataTransferObject2
    {
        #region Fields...
        [DataMemberAttribute]
        public uint ErrorCode = 0;
        [DataMemberAttribute]
        public string ErrorMessage = string.Empty;
        [DataMemberAttribute]
        public string ErrorDetail = string.Empty;
        [DataMemberAttribute]
        public object Result = null;

        private const string MSG_VER = "VER";
        private const string ERROR_CODE = "ErrorCode";
        private const string ERROR_MESSAGE = "ErrorMessage";
        private const string ERROR_DETAIL = "ErrorDetail";
        private const string RESULT = "Result";

        private const byte DATA_VER = 0;
        #endregion

        #region Methods...
        /// <summary>
        /// Reads the version byte and then the fields in the order OnSerialize writes them; Result
        /// comes last because its length depends on its type.
        /// </summary>
        protected override void OnDeserialize(BinaryReader br)
        {
            base.OnDeserialize(br);
            byte ver = br.ReadByte();

            this.ErrorCode = br.ReadUInt32();
            this.ErrorMessage = br.ReadString();
            this.ErrorDetail = br.ReadString();
            
            SupportedTypes dataType;
            this.Result = DeserializeObject(br, out dataType);
        }
        protected override void OnSerialize(BinaryWriter bw)
        {
            base.OnSerialize(bw);
            bw.Write(DATA_VER);

            bw.Write(this.ErrorCode);
            WriteString(bw, this.ErrorMessage);
            WriteString(bw, this.ErrorDetail);
            SerializeObject(bw, this.Result);
        }
        /// <summary>
        /// The VER element written by OnXmlSerialize matches no branch here, so it is skipped like
        /// any other unknown element; a member whose element is absent keeps its default.
        /// </summary>
        protected override void OnXmlDeserialize(XElement node)
        {
            base.OnXmlDeserialize(node);

            foreach (XElement e in node.Elements())
            {
                string name = e.Name.ToString();

                if (IsEqual(name, ERROR_CODE)) ErrorCode = ReadUInt32(e);
                else if (IsEqual(name, ERROR_MESSAGE)) ErrorMessage = e.Value;
                else if (IsEqual(name, ERROR_DETAIL)) ErrorDetail = e.Value;
                else if (IsEqual(name, RESULT))
                {
                    SupportedTypes dataType;
                    Result = DeserializeObject(e, out dataType);
                }
            }            
        }
        protected override void OnXmlSerialize(XElement node)
        {
            base.OnXmlSerialize(node);
            
            WriteString(node, MSG_VER, DATA_VER.ToString());
            WriteInteger(node, ERROR_CODE, ErrorCode);
            WriteString(node, ERROR_MESSAGE, ErrorMessage);
            WriteString(node, ERROR_DETAIL, ErrorDetail);
            // SerializeObject creates the Result element under the node; OnXmlDeserialize passes
            // that same element back to DeserializeObject.
            SerializeObject(node, RESULT, Result);
        }
        #endregion    
    }
}
