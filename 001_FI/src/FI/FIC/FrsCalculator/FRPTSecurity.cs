/*
 * Symmetric encryption helpers for four kinds of data, each with its own embedded key and IV pair.
 * Report strings use AES and Base64 text, report lock passwords use TripleDES and hex text,
 * database passwords use DES through SecurityHelper and Base64 text, and packages use TripleDES
 * through SymmetricCrypt on raw bytes. WriteBytes is the shared stream routine for the paths built
 * on framework providers, and HexStrToBytes checks and parses hex text. Data encrypted by one
 * method decrypts only with its matching counterpart, because each kind has its own key and IV.
 */
using System.Security.Cryptography;
using System.IO;
using FI.FIC.Models.Security;
using Zenlanix.Security;
using System;
using System.Collections.Generic;

namespace FI.FIC.FrsCalculator
{
    public class FRPTSecurity
    {
        #region Frs 数据加密

        /// <summary>
        /// Frs报表加密Key
        /// </summary>
        private const string CKey = "<REPORT_AES_KEY_BASE64>";

        /// <summary>
        /// Frs报表加密IV
        /// </summary>
        private const string CIV = "<REPORT_AES_IV_BASE64>";

        /// <summary>
        /// Pakcage加密Key
        /// </summary>
        private const string PKGKey = "<PACKAGE_3DES_KEY_HEX>";

        /// <summary>
        /// Pakcage加密IV
        /// </summary>
        private const string PKGIV = "<PACKAGE_3DES_IV_HEX>";

        /// <summary>
        /// 报表锁定密码Key
        /// </summary>
        private const string RPTLOCKPASSWORDKEY = "<REPORT_LOCK_3DES_KEY_HEX>";

        /// <summary>
        /// 报表锁定密码IV
        /// </summary>
        private const string RPTLOCKPASSWORDIV = "<REPORT_LOCK_3DES_IV_HEX>";

        /// <summary>
        /// 数据库连接加密Key
        /// </summary>
        private const string DBKeyString = "<DB_DES_KEY_BASE64>";

        /// <summary>
        /// 数据库连接加密IV
        /// </summary>
        private const string DBIVString = "<DB_DES_IV_BASE64>";

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string EncryptString(string s)
        {
            // UTF-8 bytes of the input are encrypted with the AES provider and returned as Base64.
            // The provider's default cipher mode and padding apply, and a key or IV of the wrong
            // size makes the setter throw.
            AesCryptoServiceProvider tdc = new AesCryptoServiceProvider();
            tdc.Key = Convert.FromBase64String(CKey);
            tdc.IV = Convert.FromBase64String(CIV);
            return Convert.ToBase64String(WriteBytes(System.Text.Encoding.UTF8.GetBytes(s), tdc.CreateEncryptor()));
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string DecryptString(string s)
        {
            // Reverses EncryptString: Base64 decode, AES decrypt with the same key and IV, then
            // UTF-8 decode. Text that is not Base64 throws FormatException, and bad ciphertext or
            // padding throws CryptographicException.
            AesCryptoServiceProvider tdc = new AesCryptoServiceProvider();
            tdc.Key = Convert.FromBase64String(CKey); ;
            tdc.IV = Convert.FromBase64String(CIV); ;
            byte[] dec = WriteBytes(Convert.FromBase64String(s), tdc.CreateDecryptor());
            return System.Text.Encoding.UTF8.GetString(dec);
        }

        /// <summary>
        /// 执行对称算法
        /// </summary>
        /// <param name="bts">原始数据</param>
        /// <param name="transform">对称算法</param>
        /// <returns>加密或者解密以后的数据</returns>
        private static byte[] WriteBytes(byte[] bts, ICryptoTransform transform)
        {
            // FlushFinalBlock writes the last padded block; without it the output would lack its
            // final block. ToArray is called after the CryptoStream is disposed, which also closes
            // the MemoryStream; MemoryStream.ToArray still returns the data of a closed stream.
            using (MemoryStream s = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(s, transform, CryptoStreamMode.Write))
                {
                    cs.Write(bts, 0, bts.Length);
                    cs.FlushFinalBlock();
                }
                return s.ToArray();
            }
        }

        /// <summary>
        /// 加密报表锁定密码
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string EncryptReportLockPassword(string password)
        {
            // Null or empty input is encrypted as the empty string, so a hex string is always
            // returned. The hex comes from CommonConvert.ToHex, and DecryptReportLockPassword
            // reads it back with HexStrToBytes.
            string pw = password;
            if (string.IsNullOrEmpty(pw))
                pw = "";
            byte[] pwbytes = System.Text.Encoding.UTF8.GetBytes(pw);
            return CommonConvert.ToHex(new SymmetricCrypt(CryptType.TripleDES) { Key = CommonConvert.HexStrToBytes(RPTLOCKPASSWORDKEY), IV = CommonConvert.HexStrToBytes(RPTLOCKPASSWORDIV) }
                .EncryptBytes(pwbytes));
        }

        /// <summary>
        /// 解密报表锁定密码
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string DecryptReportLockPassword(string password)
        {
            // Unlike encryption, an empty value is rejected here with an exception. The hex text
            // is parsed by HexStrToBytes, which also throws on odd length or non-hex characters.
            if (string.IsNullOrEmpty(password))
                throw new Exception("Invalid password");

            byte[] b = HexStrToBytes(password);
            TripleDESCryptoServiceProvider tdc = new TripleDESCryptoServiceProvider();
            tdc.Key = HexStrToBytes(RPTLOCKPASSWORDKEY); ;
            tdc.IV = HexStrToBytes(RPTLOCKPASSWORDIV); ;
            byte[] dec = WriteBytes(b, tdc.CreateDecryptor());
            return System.Text.Encoding.UTF8.GetString(dec);
        }

        /// <summary>
        /// 将HEX String转换为byte[]
        /// </summary>
        /// <param name="hexstr"></param>
        /// <returns></returns>
        public static byte[] HexStrToBytes(string hexstr)
        {
            // Null or empty text gives an empty array. Odd length or any non-hex character throws.
            // Otherwise each pair of characters becomes one byte, so "0aFF" gives { 0x0A, 0xFF }.
            List<byte> bs = new List<byte>();
            if (!string.IsNullOrEmpty(hexstr))
            {
                if (!IsValidHexString(hexstr))
                    throw new Exception("Invalid Hex String!");
                for (int i = 0; i < hexstr.Length; i += 2)
                {
                    string s = hexstr.Substring(i, 2);
                    bs.Add(Convert.ToByte(s, 16));
                }
            }
            return bs.ToArray();
        }
        private static bool IsValidHexString(string hexstr)
        {
            for (int i = 0; i < hexstr.Length; i++)
            {
                if (!IsValidHexChar(hexstr[i]))
                    return false;
            }
            return IsEven(hexstr.Length);
        }

        /// <summary>
        /// Both lowercase and uppercase hex digits are accepted.
        /// </summary>
        private static readonly char[] HexChar = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f',
                                                   'A', 'B', 'C', 'D', 'E', 'F'
                                                 };
        private static bool IsValidHexChar(char c)
        {
            for (int i = 0; i < HexChar.Length; i++)
            {
                if (c == HexChar[i])
                    return true;
            }
            return false;
        }
        private static bool IsEven(int n)
        {
            return n % 2 == 0;
        }

        public static string DecryptDBPassword(string pass)
        {
            // Null or empty input comes back unchanged. EncryptDBPassword has no such check, and
            // Encoding.GetBytes throws on a null string.
            if (string.IsNullOrEmpty(pass))
                return pass;
            return System.Text.Encoding.UTF8.GetString(
                SecurityHelper.Decrypt(new DESCryptoServiceProvider(),
                    Convert.FromBase64String(pass),
                    Convert.FromBase64String(DBKeyString),
                    Convert.FromBase64String(DBIVString)));
        }
        public static string EncryptDBPassword(string pass)
        {
            return Convert.ToBase64String(
                SecurityHelper.Encrypt(new DESCryptoServiceProvider(),
                    System.Text.Encoding.UTF8.GetBytes(pass),
                    Convert.FromBase64String(DBKeyString),
                    Convert.FromBase64String(DBIVString)));
        }

        /// <summary>
        /// Packages are byte buffers, so no text encoding or Base64 step is involved.
        /// DecryptPackage uses the same key and IV pair.
        /// </summary>
        public static byte[] EncryptPackage(byte[] buffer)
        {
            return new SymmetricCrypt(CryptType.TripleDES)
            {
                Key = CommonConvert.HexStrToBytes(PKGKey),
                IV = CommonConvert.HexStrToBytes(PKGIV),
            }.EncryptBytes(buffer);
        }
        public static byte[] DecryptPackage(byte[] buffer)
        {
            return new SymmetricCrypt(CryptType.TripleDES)
            {
                Key = CommonConvert.HexStrToBytes(PKGKey),
                IV = CommonConvert.HexStrToBytes(PKGIV),
            }.DecryptBytes(buffer);
        }

        #endregion

    }
}
