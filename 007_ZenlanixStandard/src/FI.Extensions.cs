/*
 * Static helpers for byte buffers, streams, hex text, URL joining, sorting and searching. Buffers
 * are packed with BlockCopy and unpacked with BlockRead, which share one length-prefixed layout
 * and a running offset passed by ref. The sort helpers compare either through IComparable or, for
 * the overloads that take a name, through a public field or property found by reflection.
 * SplitBuffer and ReadEmbeddedResource are built on stream reads, and ShiftLeft and ShiftRight are
 * the one-bit rotations that ByteShift repeats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
namespace Zenlanix.Standard
{
    /// <summary>
    /// general utility
    /// </summary>
    public static class FIUtility
    {
        /// <summary>
        /// Has DateTimeKind.Unspecified, so results of FromUnixTime carry no zone; a value of 86400
        /// lands one day after this epoch, and negative seconds give times before it.
        /// </summary>
        static DateTime _unixstart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        public static DateTime FromUnixTime(int unixseconds)
        {
            return _unixstart.AddSeconds(unixseconds);
        }
        /// <summary>
        /// Copies from the stream's current position until Read returns 0, in chunks of up to 1
        /// MiB. The stream is not disposed here; that stays with the caller.
        /// </summary>
        public static byte[] ReadBytesFromStream(Stream stream)
        {
            using (var ms = new MemoryStream())
            {
                byte[] buff = new byte[1 * 1024 * 1024];
                int r = 0;
                do
                {
                    r = stream.Read(buff, 0, buff.Length);
                    if (r > 0)
                        ms.Write(buff, 0, r);
                } while (r != 0);
                ms.Flush();
                ms.Position = 0;
                return ms.ToArray();
            }
        }
        /// <summary>
        /// Writes a 4-byte length (BitConverter, machine byte order) and then the bytes. For
        /// example, a 3-byte src at destoffset 10 fills bytes 10..13 with the length and 14..16
        /// with the data, and leaves destoffset at 17. The caller must size dest for 4 + src.Length
        /// bytes per block.
        /// </summary>
        public static void BlockCopy(byte[] src, byte[] dest, ref int destoffset)
        {
            int length = src.Length;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, dest, destoffset, 4);
            destoffset += 4;
            Buffer.BlockCopy(src, 0, dest, destoffset, length);
            destoffset += length;
        }
        /// <summary>
        /// Inverse of BlockCopy: reads the 4-byte length at offset and copies that many bytes. It
        /// advances offset past both, so repeated calls walk consecutive blocks in the order they
        /// were written.
        /// </summary>
        public static byte[] BlockRead(byte[] src, ref int offset)
        {
            int length = BitConverter.ToInt32(src, offset);
            offset += 4;
            byte[] dest = new byte[length];
            Buffer.BlockCopy(src, offset, dest, 0, length);
            offset += length;
            return dest;
        }
        /// <summary>
        /// the following function used to compare two buffer
        /// </summary>
        /// <param name="buffer1"></param>
        /// <param name="buffer2"></param>
        /// <returns></returns>
        public static bool IsEqual(byte[] buffer1, byte[] buffer2)
        {
            // Either side null gives false, even when both are null.
            if (buffer1 == null || buffer2 == null)
                return false;
            if (buffer1.Length != buffer2.Length)
                return false;
            for (int i = 0; i < buffer1.Length; i++)
            {
                if (buffer1[i] != buffer2[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Expects an Int32 count followed by that many key/value pairs, each written as a
        /// BinaryReader length-prefixed UTF-8 string. Entries already in result are kept, and a
        /// duplicate key overwrites the earlier value.
        /// </summary>
        public static void ExtractBinaryTextResource(byte[] buffer, System.Collections.Generic.Dictionary<string, string> result)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            {
                using (BinaryReader br = new BinaryReader(ms, System.Text.Encoding.UTF8))
                {
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = br.ReadString();
                        string value = br.ReadString();

                        result[key] = value;
                    }
                }
            }
        }
        /// <summary>
        /// Two uppercase hex digits per byte, so {0x0A, 0xFF} becomes "0AFF"; null gives an empty
        /// string.
        /// </summary>
        public static string ToHex(byte[] buffer)
        {
            if (buffer == null)
                return "";
            StringBuilder c = new StringBuilder();

            for (int i = 0; i < buffer.Length; i++)
            {
                c.Append(String.Format("{0:X2}", buffer[i]));
            }

            return c.ToString();
        }
        /// <summary>
        /// Consumes two characters per byte, so "0AFF" gives {0x0A, 0xFF}. With an odd length,
        /// Substring throws on the last single character, and Convert.ToByte throws on non-hex
        /// digits.
        /// </summary>
        public static byte[] HexStrToBytes(string hexstr)
        {
            List<byte> buffer = new List<byte>();
            if (string.IsNullOrEmpty(hexstr))
                return buffer.ToArray();

            for (int i = 0; i < hexstr.Length; i = i + 2)
            {
                string b = hexstr.Substring(i, 2);
                buffer.Add(Convert.ToByte(b, 16));
            }
            return buffer.ToArray();

        }
        /// <summary>
        /// Adds a slash only when path1 does not already end with one: "a" + "b" and "a/" + "b"
        /// both give "a/b". A leading slash on path2 is kept. For an empty path1, LastIndexOf
        /// returns -1, which equals Length - 1, so path2 is returned alone.
        /// </summary>
        public static string CombinURL(string path1, string path2)
        {
            if (path1.LastIndexOf('/') == path1.Length - 1)
                return path1 + path2;

            return path1 + "/" + path2;
        }
        /// <summary>
        /// Public fields take precedence over a property of the same name; when neither exists the
        /// result is null.
        /// </summary>
        static Object GetFieldOrPerprotyInfo(Type tp, string fieldorpropertyname)
        {
            FieldInfo f = tp.GetField(fieldorpropertyname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            if (f != null)
                return f;
            return tp.GetProperty(fieldorpropertyname, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        }
        /// <summary>
        /// Values are cast to IComparable, so a member whose type does not implement it throws
        /// InvalidCastException. A null first value sorts first, including when both are null (-1).
        /// A null second value gives 1. When asc is false the sign is flipped for descending order.
        /// </summary>
        static int Compare(object fieldorproperty, object a, object b, string fieldorpropertyname, bool asc)
        {
            int result = 0;
            Object a1, b1;
            if (fieldorproperty is System.Reflection.FieldInfo)
            {
                FieldInfo f = fieldorproperty as FieldInfo;
                a1 = (IComparable)f.GetValue(a);
                b1 = (IComparable)f.GetValue(b);
            }
            else
            {
                PropertyInfo f = fieldorproperty as PropertyInfo;
                a1 = (IComparable)f.GetValue(a, null);
                b1 = (IComparable)f.GetValue(b, null);
            }
            if (a1 == null)
            {
                result = -1;

            }
            else if (b1 == null)
                result = 1;
            else
            {
                result = ((IComparable)a1).CompareTo(b1);
            }
            if (!asc)
                return -1 * result;

            return result;
        }
        /// <summary>
        /// Exchange sort: for each i it scans j from i upward and swaps whenever list[i] sorts
        /// after list[j], so slot i ends holding the smallest remaining item. Trace for [3,1,2]: at
        /// i=0, 3&gt;1 swaps to [1,3,2]; at i=1, 3&gt;2 swaps to [1,2,3]. This takes O(n^2)
        /// comparisons and does not keep the order of equal items.
        /// </summary>
        public static void BubbleSort<T>(List<T> list, bool asc) where T : IComparable
        {
            if (list == null || list.Count <= 1)
                return;
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = i; j < list.Count; j++)
                {
                    int result = list[i].CompareTo(list[j]);
                    if (!asc)
                        result = -1 * result;
                    if (result > 0)
                    {
                        var tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }
        /// <summary>
        /// Same exchange sort as the List overload, applied to an array in place.
        /// </summary>
        public static void BubbleSort<T>(T[] list, bool asc) where T : IComparable, IComparable<T>
        {
            if (list == null || list.Length <= 1)
                return;
            for (int i = 0; i < list.Length; i++)
            {
                for (int j = i; j < list.Length; j++)
                {
                    int result = list[i].CompareTo(list[j]);
                    if (!asc)
                        result = -1 * result;
                    if (result > 0)
                    {
                        var tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }
        /// <summary>
        /// Sorts by a named public field or property using the Compare helper. If the name matches
        /// neither, the lookup yields null and the first comparison throws NullReferenceException.
        /// </summary>
        public static void BubbleSort<T>(List<T> list, string field, bool asc)
        {
            if (list == null || list.Count <= 1)
                return;
            var f = GetFieldOrPerprotyInfo(typeof(T), field);
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = i; j < list.Count; j++)
                {
                    if (Compare(f, list[i], list[j], field, asc) > 0)
                    {
                        var tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }
        /// <summary>
        /// Array form of the name-based sort; the member is looked up once before the loops.
        /// </summary>
        public static void BubbleSort<T>(T[] list, string field, bool asc)
        {
            if (list == null || list.Length <= 1)
                return;
            var f = GetFieldOrPerprotyInfo(typeof(T), field);
            for (int i = 0; i < list.Length; i++)
            {
                for (int j = i; j < list.Length; j++)
                {
                    if (Compare(f, list[i], list[j], field, asc) > 0)
                    {
                        var tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the remaining byte count from src.Length, so the stream must support Length. Each
        /// chunk is exactly what one Read returned: 10 bytes with blocksize 4 give chunks of 4, 4
        /// and 2, with the last one copied into a right-sized array. A stream that returns short
        /// reads can produce short chunks before the end.
        /// </summary>
        public static byte[][] SplitBuffer(Stream src, int blocksize)
        {
            int remainlength = (int)src.Length;
            List<byte[]> buffers = new List<byte[]>();
            while (remainlength > 0)
            {
                byte[] buff = new byte[blocksize];
                int r = src.Read(buff, 0, blocksize);
                remainlength -= r;
                if (r == 0)
                    break;
                if (r == blocksize)
                    buffers.Add(buff);
                else
                {
                    byte[] buff1 = new byte[r];
                    Buffer.BlockCopy(buff, 0, buff1, 0, r);
                    buffers.Add(buff1);
                }
            }
            return buffers.ToArray();
        }
        /// <summary>
        /// The MemoryStream is read-only, so src is only read and never modified.
        /// </summary>
        public static byte[][] SplitBuffer(byte[] src, int blocksize)
        {
            using (MemoryStream ms = new MemoryStream(src, false))
            {
                return SplitBuffer(ms, blocksize);
            }
        }
        /// <summary>
        /// left shift
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static byte ShiftLeft(byte v)
        {
            // One-bit rotation rather than a shift: the top bit wraps to bit 0, so 0x81 becomes
            // 0x03.
            return (byte)((v << 1) | (v >> 7));
        }

        /// <summary>
        /// right shift
        /// </summary>
        /// <param name="v"></param>
        /// <returns></returns>
        public static byte ShiftRight(byte v)
        {
            // The low bit wraps to bit 7, so 0x81 becomes 0xC0.
            return (byte)((v >> 1) | (v << 7));
        }
        /// <summary>
        /// offset > 0, left shift. offset<0, right shift. offset = 0, no shift
        /// </summary>
        /// <param name="v"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static byte ByteShift(byte v, int offset)
        {
            // Rotates once per unit of |offset|. Because eight rotations restore the byte, offset
            // 9 gives the same result as 1, and 0x01 with offset -1 gives 0x80.
            if (offset == 0)
                return v;
            byte dest = v;
            if (offset > 0)
            {
                for (int i = 0; i < offset; i++)
                {
                    dest = FIUtility.ShiftLeft(dest);
                }
            }
            else
            {
                for (int i = 0; i > offset; i--)
                {
                    dest = FIUtility.ShiftRight(dest);
                }
            }

            return dest;

        }
        public static byte[] ReadEmbeddedResource(string path)
        {
            // GetCallingAssembly resolves to the assembly that called this method, so path must
            // name a resource embedded there. A missing name yields a null stream, and the read
            // then throws.
            using (var s = System.Reflection.Assembly.GetCallingAssembly().GetManifestResourceStream(path))
            {
                return ReadBytesFromStream(s);
            }
        }

        /// <summary>
        /// src must be sorted ascending. Returns the index of a matching element (any one of
        /// several duplicates) or -1 when there is none; unlike Array.BinarySearch, it does not
        /// return a negative insertion point.
        /// </summary>
        public static int BinarySearch(int[] src, int key)
        {
            int mid = 0;
            int begin = 0;
            int end = src.Length - 1;
            while (begin <= end)
            {
                mid = (begin + end) / 2;
                if (src[mid] < key)
                {
                    begin = mid + 1;
                }
                else if (src[mid] > key)
                {
                    end = mid - 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
        public static int BinarySearch(long[] src, long key)
        {
            int mid = 0;
            int begin = 0;
            int end = src.Length - 1;
            while (begin <= end)
            {
                mid = (begin + end) / 2;
                if (src[mid] < key)
                {
                    begin = mid + 1;
                }
                else if (src[mid] > key)
                {
                    end = mid - 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
        public static int BinarySearch(double[] src, double key)
        {
            int mid = 0;
            int begin = 0;
            int end = src.Length - 1;
            while (begin <= end)
            {
                mid = (begin + end) / 2;
                if (src[mid] < key)
                {
                    begin = mid + 1;
                }
                else if (src[mid] > key)
                {
                    end = mid - 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
        public static int BinarySearch(decimal[] src, decimal key)
        {
            int mid = 0;
            int begin = 0;
            int end = src.Length - 1;
            while (begin <= end)
            {
                mid = (begin + end) / 2;
                if (src[mid] < key)
                {
                    begin = mid + 1;
                }
                else if (src[mid] > key)
                {
                    end = mid - 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
        /// <summary>
        /// comparer must order src the same way it was sorted; a result below zero means src[mid]
        /// precedes key, so the search moves right.
        /// </summary>
        public static int BinarySearch<T>(T[] src, T key, IComparer<T> comparer)
        {
            int mid = 0;
            int begin = 0;
            int end = src.Length - 1;
            while (begin <= end)
            {
                mid = (begin + end) / 2;
                int result = comparer.Compare(src[mid], key);
                if (result < 0)
                {
                    begin = mid + 1;
                }
                else if (result > 0)
                {
                    end = mid - 1;
                }
                else
                {
                    return mid;
                }
            }
            return -1;
        }
        public static bool ContainText(string text, string val)
        {
            // Null or whitespace text gives false. The match is ordinal and case-insensitive. An
            // empty val matches any non-blank text because IndexOf returns 0, and a null val
            // throws.
            if (String.IsNullOrWhiteSpace(text))
                return false;
            return !(text.IndexOf(val, StringComparison.OrdinalIgnoreCase) < 0);
        }
    }
}
