/*
 * Static helpers that convert between bytes and text forms: binary strings of 0 and 1, hex
 * strings, UTF-8 strings and streams. They also rotate the bits of a byte and generate random
 * keys. Each parse method validates its whole input first and throws a plain Exception if it is
 * invalid, then converts fixed-size chunks. ToBinary and ToHex produce strings that BinaryToBytes
 * and HexStrToBytes accept, so the pairs round-trip.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace FI.FIC.Models.Security
{
    /// <summary>
    ///通用的转换类 
    /// </summary>
    [Serializable]
    public static class CommonConvert
    {
        /// <summary>
        /// Both lower-case and upper-case hex digits are accepted when parsing, though ToHex emits
        /// upper case.
        /// </summary>
        private static char[] HexChar = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };
        /// <summary>
        /// 2进制字符串转成字节数组
        /// </summary>
        /// <param name="binstr">2进制字符串</param>
        /// <returns>字节数组</returns>
        public static byte[] BinaryToBytes(string binstr)
        {
            //创建字节数据存储容器
            List<byte> lst = new List<byte>();
            // Null or empty input returns an empty array without validation.
            if (!string.IsNullOrEmpty(binstr))
            {
                //检查字符串的有效性
                if (!IsValidBinaryString(binstr))
                {
                    // The exception is thrown before any conversion, so no partial result is
                    // returned.
                    throw new Exception("Invalid Binary String");
                }


                // Validation guarantees a length that is a multiple of 8, so each Substring has 8
                // characters; "0000111100000101" gives 15 and 5.
                for (int i = 0; i < binstr.Length; i = i + 8)
                {
                    //取得字符串片段
                    string temp = binstr.Substring(i, 8);
                    //转换成字节并加入容器
                    lst.Add(Convert.ToByte(temp, 2));
                }
            }

            //转换成byte数组
            return lst.ToArray();
        }

        /// <summary>
        /// 把字节向左或向右移特定位数
        /// </summary>
        /// <param name="v">要移动的字节</param>
        /// <param name="offset">偏移位置。正数时，为左移，负数时为右移。 </param>
        /// <returns>移动后的字节.改字节时循环移动的字节.</returns>
        public static byte ByteShift(byte v, int offset)
        {
            //判断是否为0，为0时返回本身，以退高速移动算法
            if (offset == 0)
            {
                return v;
            }

            //创建临时的字节储存容器。
            byte temp = v;

            //判断向左移或向右移。
            if (offset > 0)
            {
                //循环向左移动
                for (int i = 0; i < offset; i++)
                {
                    // Each call rotates by one bit, so the bit leaving one end re-enters at the
                    // other. Offsets of 8 or -8 return the original byte, and the loop runs once
                    // per unit of offset.
                    temp = ShiftLeft(temp);
                }
                return temp;
            }
            else
            {
                //循环向右移动
                for (int i = 0; i > offset; i--)
                {
                    temp = ShiftRight(temp);
                }
                return temp;
            }
        }

        /// <summary>
        /// 创建RNG（随机数)加密Key,并返回16进制表示的Key字符串
        /// </summary>
        /// <returns>16进制表示的Key字符串</returns>
        /// <param name="len">Key的字节数长度，建议在16~32之间，可以被空格</param>
        public static string CreateRNGKey(int len)
        {
            //创建字节容器
            byte[] key = new byte[len];
            //创建加密机，并获取Key
            new RNGCryptoServiceProvider().GetBytes(key);

            // Each byte becomes two upper-case hex digits, so the result has 2 × len characters; a
            // len of 0 gives an empty string, and a negative len throws when the array is created.
            return ToHex(key);
        }

        /// <summary>
        /// 16进制进制字符串转成字节数据
        /// </summary>
        /// <param name="hexstr">16进制字符串</param>
        ///  /// <returns>还吧数据</returns>
        public static byte[] HexStrToBytes(string hexstr)
        {
            //创建字节数据容器
            List<byte> lst = new List<byte>();
            if (!string.IsNullOrEmpty(hexstr))
            {
                //检查字符串的有效性
                if (!IsValidHexString(hexstr))
                {
                    throw new Exception("Invalid Hex String!");
                }

                // Steps two characters per byte; "0aFF" gives 0x0A and 0xFF. Validation has
                // already ensured an even length.
                for (int i = 0; i < hexstr.Length; i++, i++)
                {
                    //取得字符串片段。
                    string temp = hexstr.Substring(i, 2);
                    //转换成字节并加入容器。
                    lst.Add(Convert.ToByte(temp, 16));
                }
            }

            //转换成字节数据
            return lst.ToArray();
        }

        private static bool IsEven(int n)
        {
            return n % 2 == 0;
        }
        private static bool IsValidBinaryString(string binstr)
        {
            //检查字符容
            for (int i = 0; i < binstr.Length; i++)
            {
                //只有0和1是合法的。
                if (binstr[i] != '0' && binstr[i] != '1')
                {
                    return false;
                }
            }

            //2进制的字符串必须是8的整数倍

            return binstr.Length % 8 == 0;
        }

        private static bool IsValidHexChar(char c)
        {
            //遍历所有16进制有效字母表
            for (int i = 0; i < HexChar.Length; i++)
            {
                //如果匹配返回true.
                if (c == HexChar[i])
                {
                    return true;
                }
            }
            //没有匹配返回false
            return false;
        }

        private static bool IsValidHexString(string hexstr)
        {
            //遍历所有字符，检查每个字符是否是有效的字符。
            for (int i = 0; i < hexstr.Length; i++)
            {
                if (!IsValidHexChar(hexstr[i]))
                {
                    return false;
                }
            }

            //每两个16进制字符表示一个字节，所以16进制表示的字符串长度必须是偶数。
            return IsEven(hexstr.Length);
        }

        private static byte ShiftLeft(byte v)
        {

            // Moves the top bit to the bottom: 0x81 (10000001) becomes 0x03 (00000011).
            return (byte)((v << 1) | (v >> 7));
        }

        private static byte ShiftRight(byte v)
        {
            // Moves the bottom bit to the top: 0x01 becomes 0x80.
            return (byte)((v >> 1) | (v << 7));
        }

        /// <summary>
        /// 把流转存到字节数组
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static byte[] StreamToBytes(System.IO.Stream data)
        {
            //最终数据
            byte[] buf = new byte[data.Length];
            //总数
            int total = (int)data.Length;
            //当前位置
            int start = 0;
            //每次读取的字节数目
            int readlen = 4096;
            //表示正在读取中
            while (total > 0)
            {
                //读取数据
                int a = data.Read(buf, start, Math.Min(readlen, total));
                //表示读取结束
                if (a == 0)
                {
                    // The buffer is sized from data.Length, so the stream must support Length.
                    // Reading starts at the current position; if Read returns 0 before Length
                    // bytes arrive, the unread tail of buf stays zero.
                    return buf;
                }
                //前进
                start += a;
                //减去已经读取的数据
                total -= a;
            }

            return buf;
        }
        private static byte[] StringToBytes(string s)
        {
            // UTF-8 is used, so non-ASCII characters take more than one byte each.
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// 把字节数组转成2进制表示的字符串
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <returns>2进制字符串</returns>
        public static string ToBinary(byte[] buffer)
        {
            string res = "";

            //逐个转化直接加入结果字符串中
            for (int i = 0; i < buffer.Length; i++)
            {
                // PadLeft keeps leading zeros so each byte is exactly 8 characters: 5 becomes
                // 00000101.
                res += Convert.ToString(buffer[i], 2).PadLeft(8, '0');
            }

            return res;
        }

        /// <summary>
        /// 把字符串转化成2进制(UTF-8)的表示方式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ToBinary(string str)
        {
            return ToBinary(StringToBytes(str));
        }


        /// <summary>
        /// 把字节转换成16进制的表示方式
        /// </summary>
        /// <param name="buffer">字节</param>
        /// <returns>返回16进制表示的字符串</returns>
        public static string ToHex(byte[] buffer)
        {
            //使用StringBuilder构建结果,减少不必要的临时字符串，提高性能
            StringBuilder sb = new StringBuilder();
            //循环把byte类型数据加入到字符串中
            for (int i = 0; i < buffer.Length; i++)
            {
                //格式化成16进制加入字符串中。
                sb.Append(string.Format("{0:X2}", buffer[i]));
            }

            return sb.ToString();
        }
        /// <summary>
        /// 把字符串转化成16进制的表示方式
        /// </summary>
        /// <param name="str">字符串</param>
        /// <returns>16进制表示的字符串</returns>
        public static string ToHex(string str)
        {
            // With UTF-8, "AB" gives 4142, and a two-byte character gives four hex digits.
            return ToHex(StringToBytes(str));
        }
    }
}
