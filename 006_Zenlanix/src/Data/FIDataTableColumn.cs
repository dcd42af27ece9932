/*
 * Writes a table column definition as a version byte, a one-byte column type and a length-prefixed
 * UTF-8 name, and reads the same layout back. The byte-array overloads wrap the BinaryWriter and
 * BinaryReader overloads around a MemoryStream.
 */
using System.Linq;
using System.Text;
using Zenlanix.Data;
using System.IO;

namespace Zenlanix.Data
{
    [System.Runtime.Serialization.DataContractAttribute]
    public sealed class FIDataTableColumn
    {
        private const byte VER = 0;

        [System.Runtime.Serialization.DataMemberAttribute]
        public string Name = string.Empty;

        [System.Runtime.Serialization.DataMemberAttribute]
        public FIDataTableColumnTypes DataType;

        public void ToArray(BinaryWriter bw)
        {
            bw.Write(VER);
            // The type is cast to a single byte, so only enum values from 0 to 255 survive a round
            // trip.
            byte columnType = (byte)DataType;
            bw.Write(columnType);
            // A null Name is written as an empty string, so it reads back as empty, never null.
            bw.Write(string.IsNullOrEmpty(Name) ? string.Empty : Name);
        }

        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms, Encoding.UTF8))
            {
                ToArray(bw);
                bw.Flush();
                return ms.ToArray();
            }
        }

        public void FillFromBuffer(BinaryReader br)
        {
            // The version byte is read and discarded, and its value is never checked.
            br.ReadByte(); //version.
            DataType = (FIDataTableColumnTypes)br.ReadByte();
            Name = br.ReadString();
        }

        public void FillFromBuffer(byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            using (BinaryReader br = new BinaryReader(ms, Encoding.UTF8))
            {
                FillFromBuffer(br);
            }
        }
    }
}
