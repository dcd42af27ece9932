// SQL Server stand-in: TDS packets (8-byte header, big-endian length) in and out, and the byte
// readers and writers of the messages they carry.
using System;
using System.IO;
using System.Text;

namespace SqlServerStub.Tds
{
    /// <summary>One client message: the payloads of its packets up to the one marked end-of-message.</summary>
    sealed class TdsMessage
    {
        public byte Type;
        /// <summary>Status of the first packet (0x08/0x10: reset the connection).</summary>
        public byte Status;
        public byte[] Data;

        /// <summary>
        /// Both bits lead to the same full reset in this stub. SQL Server keeps the open
        /// transaction when only 0x10 is set.
        /// </summary>
        public bool ResetConnection => (Status & 0x18) != 0;

        /// <summary>Reads the next message; null when the client has closed the connection.</summary>
        public static TdsMessage Read(Stream s)
        {
            var header = new byte[8];
            var body = new MemoryStream();
            TdsMessage m = null;
            while (true)
            {
                if (!ReadFully(s, header, 8)) return null;
                int len = header[2] << 8 | header[3];
                if (len < 8) throw new InvalidDataException("Bad TDS packet length " + len);
                var payload = new byte[len - 8];
                if (!ReadFully(s, payload, payload.Length)) return null;
                if (m == null) m = new TdsMessage { Type = header[0], Status = header[1] };
                body.Write(payload, 0, payload.Length);
                if ((header[1] & 0x01) != 0) break;
            }
            m.Data = body.ToArray();
            // The client gave the message up (ignore bit): read the next one.
            return (m.Status & 0x02) != 0 && m.Type != 6 ? Read(s) : m;
        }

        static bool ReadFully(Stream s, byte[] buf, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Read(buf, got, count - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        /// <summary>Sends data as one message of packets of at most packetSize bytes.</summary>
        public static void Send(Stream s, byte type, byte[] data, int packetSize, ushort spid)
        {
            int chunk = packetSize - 8, pos = 0;
            byte id = 1;
            var packet = new byte[packetSize];
            do
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                packet[0] = type;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = id++;
                packet[7] = 0;
                Buffer.BlockCopy(data, pos, packet, 8, n);
                s.Write(packet, 0, n + 8);
                pos += n;
            } while (pos < data.Length);
            s.Flush();
        }
    }

    /// <summary>Little-endian reader over a message.</summary>
    sealed class TdsReader
    {
        readonly byte[] buf;
        public int Pos;

        public TdsReader(byte[] data, int pos = 0) { buf = data; Pos = pos; }

        public byte[] Data => buf;
        public bool AtEnd => Pos >= buf.Length;
        public int Remaining => buf.Length - Pos;

        void Need(int n)
        {
            if (Pos + n > buf.Length) throw new InvalidDataException("TDS message ends early");
        }

        public byte Byte() { Need(1); return buf[Pos++]; }
        public byte Peek() { Need(1); return buf[Pos]; }
        public ushort UShort() { Need(2); var v = (ushort)(buf[Pos] | buf[Pos + 1] << 8); Pos += 2; return v; }
        public int Int() { Need(4); var v = BitConverter.ToInt32(buf, Pos); Pos += 4; return v; }
        public uint UInt() { return (uint)Int(); }
        public long Long() { Need(8); var v = BitConverter.ToInt64(buf, Pos); Pos += 8; return v; }
        public void Skip(int n) { Need(n); Pos += n; }

        public byte[] Bytes(int n)
        {
            Need(n);
            var r = new byte[n];
            Buffer.BlockCopy(buf, Pos, r, 0, n);
            Pos += n;
            return r;
        }

        public string Unicode(int chars) { Need(chars * 2); var s = Encoding.Unicode.GetString(buf, Pos, chars * 2); Pos += chars * 2; return s; }
        public string BVarChar() { return Unicode(Byte()); }
        public string USVarChar() { return Unicode(UShort()); }
    }

    /// <summary>Little-endian writer of tokens.</summary>
    sealed class TdsWriter
    {
        readonly MemoryStream ms = new MemoryStream();

        public int Position => (int)ms.Position;
        public int Length => (int)ms.Length;

        public void Byte(byte b) { ms.WriteByte(b); }
        public void UShort(int v) { ms.WriteByte((byte)v); ms.WriteByte((byte)(v >> 8)); }
        public void Int(int v) { Bytes(BitConverter.GetBytes(v)); }
        public void Long(long v) { Bytes(BitConverter.GetBytes(v)); }
        public void Bytes(byte[] b) { ms.Write(b, 0, b.Length); }
        public void Bytes(byte[] b, int offset, int count) { ms.Write(b, offset, count); }
        public void Unicode(string s) { Bytes(Encoding.Unicode.GetBytes(s ?? "")); }

        public void BVarChar(string s)
        {
            s = s ?? "";
            if (s.Length > 255) s = s.Substring(0, 255);
            Byte((byte)s.Length);
            Unicode(s);
        }

        public void USVarChar(string s)
        {
            s = s ?? "";
            if (s.Length > 65535) s = s.Substring(0, 65535);
            UShort(s.Length);
            Unicode(s);
        }

        /// <summary>Writes a 2-byte placeholder; PatchLength fills in the bytes written after it.</summary>
        public int LengthPlaceholder() { int at = Position; UShort(0); return at; }

        public void PatchLength(int at)
        {
            int len = Position - at - 2;
            var buf = ms.GetBuffer();
            buf[at] = (byte)len;
            buf[at + 1] = (byte)(len >> 8);
        }

        public byte[] ToArray() { return ms.ToArray(); }
        public void Clear() { ms.SetLength(0); }
    }
}
