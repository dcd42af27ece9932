/*
 * Stateless helpers: a length-prefixed block format where BlockCopy writes records and BlockRead
 * reads them back in the same order, stream draining, hex and URL strings, date part replacement,
 * exchange sorts keyed on a named field or property, fixed-size splitting, byte rotation, resource
 * loading and a time-zone estimate. The field-keyed sorts resolve the member once with
 * GetFieldOrPerprotyInfo and then call Compare for each pair, and ByteShift repeats the one-bit
 * rotations.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Collections.Generic;

namespace Zenlanix
{
    /// <summary>
    /// 一些通用的辅助方法
    /// </summary>
    public static class FIUtility
    {
        /// <summary>
        /// 从流中读取该流中全部的数据
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public static byte[] ReadBytesFromStream(Stream stream)
        {
            // Drains the stream from its current position in 1024-byte chunks until Read returns
            // 0; the caller's stream is not closed here.
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buffer = new byte[1024];
                int count = 0;
                do
                {
                    count = stream.Read(buffer, 0, 1024);
                    if (count == 0)
                        break;

                    ms.Write(buffer, 0, count);
                } while (true);

                ms.Flush();
                ms.Position = 0;
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 将src的全部内容按如下格式复制到dest中去:[长度][内容][长度][内容]...
        /// 复制到dest中的偏移位置
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <param name="destoffset"></param>
        public static void BlockCopy(byte[] src, byte[] dest, ref int destoffset)
        {
            // Writes a 4-byte length in BitConverter's machine byte order, then the bytes, and
            // advances destoffset past both so calls append records back to back. Example: 3 bytes
            // at destoffset 10 fill 10-13 and 14-16 and leave 17; dest must have that room or
            // Buffer.BlockCopy throws.
            int length = src.Length;
            Buffer.BlockCopy(BitConverter.GetBytes(length), 0, dest, destoffset, 4);
            destoffset += 4;

            Buffer.BlockCopy(src, 0, dest, destoffset, length);
            destoffset += length;
        }

        /// <summary>
        /// 按由BlockCopy复制的格式读取出内容
        /// 传入的是复制出来的内容在内容中的偏移
        /// </summary>
        /// <param name="src"></param>
        /// <param name="offset"></param>
        public static byte[] BlockRead(byte[] src, ref int offset)
        {
            // Reverses BlockCopy: it reads the length at offset, copies that many bytes and moves
            // offset to the next record, so records must be read in the order they were written.
            int length = BitConverter.ToInt32(src, offset);
            offset += 4;

            byte[] buffer = new byte[length];
            Buffer.BlockCopy(src, offset, buffer, 0, length);
            offset += length;

            return buffer;
        }

        /// <summary>
        /// 判断两个缓冲区的内容是否相同
        /// </summary>
        /// <param name="buffer1"></param>
        /// <param name="buffer2"></param>
        /// <returns></returns>
        public static bool IsEqual(byte[] buffer1, byte[] buffer2)
        {
            try
            {
                // A null argument throws inside the try and is reported as not equal, so even two
                // nulls return false.
                if (buffer1.Length != buffer2.Length)
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            for (int i = 0; i < buffer1.Length; i++)
            {
                if (buffer1[i] != buffer2[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 将字取出到字符串字典中
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="result"></param>
        public static void ExtractBinaryTextResource(byte[] buffer, Dictionary<string, string> result)
        {
            using (MemoryStream ms = new MemoryStream(buffer, false))
            using (BinaryReader reader = new BinaryReader(ms, Encoding.UTF8))
            {
                // Layout is an Int32 count, then that many name/value pairs of BinaryReader
                // length-prefixed UTF-8 strings. Pairs merge into the caller's dictionary, and a
                // repeated name keeps its last value.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string name = reader.ReadString();
                    string value = reader.ReadString();

                    result[name] = value;
                }
            }
        }

        public static string ToHex(byte[] buffer)
        {
            // Null gives an empty string; otherwise each byte becomes two uppercase hex digits, so
            // {0x0A, 0xFF} gives "0AFF".
            if (buffer == null)
                return "";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
                sb.Append(string.Format("{0:X2}", buffer[i]));

            return sb.ToString();
        }

        public static byte[] HexStrToBytes(string hexstr)
        {
            List<byte> furl = new List<byte>();
            if (string.IsNullOrEmpty(hexstr))
                return furl.ToArray();

            // Takes two characters per byte, so "0AFF" gives {0x0A, 0xFF}; an odd length throws
            // from Substring on the last character, and a non-hex pair throws from Convert.ToByte.
            for (int i = 0; i < hexstr.Length; i++, i++)
            {
                string str = hexstr.Substring(i, 2);
                furl.Add(Convert.ToByte(str, 16));
            }

            return furl.ToArray();
        }

        public static string CombinURL(string path1, string path2)
        {
            // A slash goes in only when path1 lacks a trailing one, and path2 is appended as
            // given. An empty path1 makes both sides -1, so path2 comes back alone.
            if (path1.LastIndexOf('/') == path1.Length - 1)
                return path1 + path2;
            else
                return path1 + '/' + path2;

        }

        // 不处理天数溢出的问题
        public static DateTime ChageTime(DateTime dt, int hour, int minute, int second, int millisecond)
        {
            // Keeps dt's date and replaces the time of day; out-of-range parts throw, and the
            // result's Kind is Unspecified whatever dt had.
            return new DateTime(dt.Year, dt.Month, dt.Day, hour, minute, second, millisecond);
        }

        public static DateTime ChageDate(DateTime dt, int year, int month, int day)
        {
            // Keeps dt's time and replaces the date, so an invalid date such as 30 February
            // throws.
            return new DateTime(year, month, day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond);
        }

        #region 排序

        /// <summary>
        /// 获取指定对象的属性或者字段
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="fieldorpropertyname"></param>
        /// <returns></returns>
        private static object GetFieldOrPerprotyInfo(Type tp, string fieldorpropertyname)
        {
            // Finds a public or non-public instance member ignoring case, and a field wins over a
            // property of the same name. If neither exists the result is null, and the first
            // Compare then throws.
            FieldInfo field = tp.GetField(fieldorpropertyname, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (field != null)
                return field;

            return tp.GetProperty(fieldorpropertyname, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }

        private static int Compare(object fieldorproperty, object a, object b, string fieldorpropertyname, bool asc)
        {
            int result = 0;
            IComparable value_a, value_b;

            // If the member's type does not implement IComparable, the cast throws
            // InvalidCastException here.
            if (fieldorproperty is FieldInfo)
            {
                FieldInfo f = (FieldInfo)fieldorproperty;

                value_a = (IComparable)f.GetValue(a);
                value_b = (IComparable)f.GetValue(b);
            }
            else
            {
                PropertyInfo p = (PropertyInfo)fieldorproperty;

                value_a = (IComparable)p.GetValue(a, null);
                value_b = (IComparable)p.GetValue(b, null);
            }

            // A null left value ranks first even when the right is null too, and a null only on
            // the right ranks last. Negating the result gives descending order.
            if (value_a == null)
                result = -1;
            else if (value_b == null)
                result = 1;
            else
                result = value_a.CompareTo(value_b);

            if (!asc)
                return -1 * result;

            return result;
        }

        public static void BubbleSort<T>(List<T> list, bool asc) where T : IComparable
        {
            if (list == null || list.Count <= 1)
                return;

            // Exchange sort: each later element that belongs before list[i] is swapped in, so
            // position i is settled before i moves on. Example ascending [3,1,2]: i=0 swaps 3 and
            // 1, giving [1,3,2]; i=1 swaps 3 and 2, giving [1,2,3]. It makes about n²/2
            // comparisons, and equal elements may change order.
            for (int i = 0; i < list.Count; i++)
            {
                for (int j = i; j < list.Count; j++)
                {
                    int result = list[i].CompareTo(list[j]);
                    if (!asc)
                        result = -1 * result;

                    if (result > 0)
                    {
                        T tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }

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
                        T tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }

        public static void BubbleSort<T>(List<T> list, string field, bool asc)
        {
            if (list == null || list.Count <= 1)
                return;

            object field_pro = GetFieldOrPerprotyInfo(typeof(T), field);

            for (int i = 0; i < list.Count; i++)
            {
                for (int j = i; j < list.Count; j++)
                {
                    // Compare has already applied asc, so a positive result means list[j] belongs
                    // before list[i].
                    int result = Compare(field_pro, list[i], list[j], field, asc);
                    if (result > 0)
                    {
                        T tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }

        public static void BubbleSort<T>(T[] list, string field, bool asc)
        {
            if (list == null || list.Length <= 1)
                return;

            object field_pro = GetFieldOrPerprotyInfo(typeof(T), field);

            for (int i = 0; i < list.Length; i++)
            {
                for (int j = i; j < list.Length; j++)
                {
                    int result = Compare(field_pro, list[i], list[j], field, asc);
                    if (result > 0)
                    {
                        T tmp = list[i];
                        list[i] = list[j];
                        list[j] = tmp;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// 用位移的方式分割流
        /// </summary>
        /// <param name="src"></param>
        /// <param name="blocksize"></param>
        /// <returns></returns>
        public static byte[][] SplitBuffer(Stream src, int blocksize)
        {
            // The budget is the stream's full Length, not what remains after Position. A read of 0
            // stops early, and a short read is trimmed to its count. Example: 2500 bytes with
            // blocksize 1024 give blocks of 1024, 1024 and 452.
            int length = (int)src.Length;

            List<byte[]> result = new List<byte[]>();
            while (length > 0)
            {
                byte[] block = new byte[blocksize];

                int count = src.Read(block, 0, blocksize);

                length -= count;

                if (count == 0)
                    break;
                else if (count == blocksize)
                    result.Add(block);
                else
                {
                    byte[] newblock = new byte[count];
                    Buffer.BlockCopy(block, 0, newblock, 0, count);
                    result.Add(newblock);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 用位移的方式分割byte[]
        /// </summary>
        /// <param name="src"></param>
        /// <param name="blocksize"></param>
        /// <returns></returns>
        public static byte[][] SplitBuffer(byte[] src, int blocksize)
        {
            using (MemoryStream ms = new MemoryStream(src, false))
            {
                return SplitBuffer(ms, blocksize);
            }
        }

        public static byte ShiftLeft(byte v)
        {
            // Rotates left by one bit, so the top bit wraps to bit 0 and 0x81 becomes 0x03.
            return (byte)(((uint)v << 1) | ((uint)v >> 7));
        }

        public static byte ShiftRight(byte v)
        {
            // Rotates right by one bit, so bit 0 wraps to the top and 0x01 becomes 0x80.
            return (byte)(((uint)v >> 1) | ((uint)v << 7));
        }

        /// <summary>
        /// 二位数位移
        /// >0 左移
        /// <0 右移
        /// 0 不动
        /// </summary>
        /// <param name="v"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static byte ByteShift(byte v, int offset)
        {
            // Rotates |offset| times, left for a positive offset and right for a negative one;
            // eight rotations restore the byte, so offset 9 gives the same result as 1.
            if (offset == 0)
                return v;

            byte result = v;

            if (offset > 0)
            {
                for (int i = 0; i < offset; i++)
                {
                    result = ShiftLeft(result);
                }
            }
            else
            {
                for (int i = 0; i > offset; i--)
                {
                    result = ShiftRight(result);
                }  
            }

            return result;
        }

        public static byte[] ReadEmbeddedResource(string path)
        {
            // Looks in the assembly whose code called this method. An unknown resource name yields
            // a null stream, and ReadBytesFromStream then throws on it.
            using (System.IO.Stream stream = Assembly.GetCallingAssembly().GetManifestResourceStream(path))
                return ReadBytesFromStream(stream);
        }

        public static int CaculateTimeZone(double longitude)
        {
            int result;
            // The cast truncates toward zero and the remainder keeps the longitude's sign, so
            // Math.Abs lets one 7.5-degree threshold round away from zero on either side.
            // Examples: 120 gives 8, 127.5 gives 9, and -100 truncates to -6 with remainder 10,
            // giving -7.
            int baseresult = (int)(longitude / 15);
            double remainder = Math.Abs(longitude % 15);
            if (remainder < 7.5)
            {
                result = baseresult;
            }
            else
            {
                result = baseresult + (longitude > 0 ? 1 : -1);
            }

            return result;
        }
    }
}
