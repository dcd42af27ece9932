using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FI.FIC.Models.Security
{
    /// <summary>
    /// 对称加密算法封闭
    /// </summary>
    [Serializable]
    public sealed class SymmetricCrypt
    {
        /// <summary>
        /// All key and IV state lives in this object. The string-key overloads overwrite it, and
        /// later parameterless calls use whatever was set last.
        /// </summary>
        private SymmetricAlgorithm sa;

        /// <summary>
        /// 指定给定的加密类型创建加密对象
        /// </summary>
        /// <param name="ct">要创建的加密类型</param>
        /// <remarks>
        /// 不同加密类型安全性相差十分悬殊.强烈建议使用RijndaelManaged
        /// </remarks>
        public SymmetricCrypt(CryptType ct)
        {
            //根据不用的类型创建不同的加密算法对象
            switch (ct)
            {
                case CryptType.RC2:
                    {
                        //创建 RC2 算法的一个 System.Security.Cryptography.RC2CryptoServiceProvider 加密服务提供程序 (CSP) 版本。
                        sa = new RC2CryptoServiceProvider();
                        break;
                    }
                case CryptType.Rijndael:
                    {
                        //创建 Rijndael 算法的一个加密对象。
                        sa = new RijndaelManaged();
                        break;

                    }
                // A CryptType value not listed in a case also gets DES, because default shares
                // this block.
                case CryptType.DES:
                default:
                    {
                        //创建数据加密标准 (DES) 算法的加密服务提供程序 (CSP) 版本的加密对象
                        sa = new DESCryptoServiceProvider();
                        break;

                    }
                case CryptType.TripleDES:
                    {
                        //创建三重数据加密标准 (3DES) 算法的加密服务提供程序 (CSP) 版本的一个加密对象。
                        sa = new TripleDESCryptoServiceProvider();
                        break;

                    }
                case CryptType.AES:
                    {
                        //创建高级加密标准 (AES) 的加密服务提供程序 (CSP) 版本的加密对象
                        sa = new AesCryptoServiceProvider();
                        break;

                    }

            }
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="str">需要解密的字符串</param>
        /// <returns>解密后的字符串</returns>
        public string Decrypt(string str)
        {
            // Uses the key and IV currently held. They must match those used to encrypt, or
            // decryption throws CryptographicException.
            return this.Decrypt(str, this.KeyString, this.IVString);
        }

        /// <summary>
        /// 解密字符串
        /// </summary>
        /// <param name="str">需要解密的字符串</param>
        /// <param name="akey">Base64格式的密钥</param>
        /// <param name="aiv">Base64格式的初始化化向量</param>
        /// <returns></returns>
        public string Decrypt(string str, string akey, string aiv)
        {
            // Throws FormatException if str is not Base64. The key and IV are stored on the
            // instance before decrypting and stay in effect afterwards.
            byte[] bts = Convert.FromBase64String(str);
            KeyString = akey;
            IVString = aiv;
            // Key and IV are read back from the algorithm, so they are the values the setters just
            // stored.
            byte[] btRet = DecryptBytes(bts, Key, IV);

            // Decoded as UTF-8, matching Encrypt(string).
            return System.Text.Encoding.UTF8.GetString(btRet);

        }

        /// <summary>
        /// 使用特定的密钥解密
        /// </summary>
        /// <param name="data">要解密的字节数据</param>
        /// <param name="akey">8位 密钥</param>
        /// <param name="aiv">8位 初始化向量</param>
        /// <returns>解密后的数据</returns>
        public byte[] Decrypt(byte[] data, byte[] akey, byte[] aiv)
        {
            // Also leaves akey and aiv stored on the instance. A key length the algorithm does not
            // support throws CryptographicException.
            sa.Key = akey;
            sa.IV = aiv;
            return this.DecryptBytes(data, this.Key, this.IV);
        }


        /// <summary>
        /// 解密一个字节数组
        /// </summary>
        /// <param name="bts">要解密的字节数组</param>
        /// <returns></returns>
        public byte[] DecryptBytes(byte[] bts)
        {
            return DecryptBytes(bts, this.Key, this.IV);
        }
        /// <summary>
        /// 解密一个字节数组
        /// </summary>
        /// <param name="bts">要解密的字节数组</param>
        /// <param name="akey">8位密码数组</param>
        /// <param name="aiv">8位偏移量数组</param>
        /// <returns>解密后的字节数组</returns>
        public byte[] DecryptBytes(byte[] bts, byte[] akey, byte[] aiv)
        {
            //创建解密对象
            ICryptoTransform ict = sa.CreateDecryptor(akey, aiv);
            //创建内存流对象
            MemoryStream ms = new MemoryStream();
            //创建加密流对象
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            //开始解密
            cs.Write(bts, 0, bts.Length);
            //提交流中的所有的暂存数据
            cs.FlushFinalBlock();
            //解密结束
            cs.Close();

            //返回字节数组
            return ms.ToArray();
        }

        /// <summary>
        /// 解密一个文件
        /// </summary>
        /// <param name="srcfile">要解密的文件</param>
        /// <param name="destfile">目标文件</param>
        public void DecryptFile(string srcfile, string destfile)
        {
            //判断要解密的文件是否存在
            if (!File.Exists(srcfile))
            {
                // The whole file is read into memory and decrypted in one pass, so file size is
                // bounded by memory and array size.
                throw (new Exception("Files not exists!"));
            }


            //创建文件流对象打开指定文件
            FileStream fs = new FileStream(srcfile, FileMode.Open, FileAccess.Read, FileShare.Read);
            //创建字节数组
            byte[] btr = new byte[fs.Length];
            //把文件的所有数据读取到内存中。
            fs.Read(btr, 0, btr.Length);
            //解除文件占用
            fs.Close();

            //只是解密

            byte[] btd = DecryptBytes(btr, sa.Key, sa.IV);

            //把解密后的内存数据写到文件中。
            fs = new FileStream(destfile, FileMode.Create, FileAccess.Write);
            // FileMode.Create truncates an existing destination. The source was read and closed
            // first, so the same path can be used for both.
            fs.Write(btd, 0, btd.Length);
            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// 解密数据流
        /// </summary>
        /// <param name="data">要解密的数据流</param>
        /// <param name="akey">密钥</param>
        /// <param name="aiv">偏移量</param>
        /// <returns>解密后的数据流</returns>
        public Stream DecryptStream(Stream data, byte[] akey, byte[] aiv)
        {
            //创建解密对象
            ICryptoTransform ict = sa.CreateDecryptor(akey, aiv);
            //创建内存流对象
            MemoryStream ms = new MemoryStream();
            //创建加密流对象
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            //开始解密
            cs.Write(CommonConvert.StreamToBytes(data), 0, (int)data.Length);
            //提交流中的所有的暂存数据
            cs.FlushFinalBlock();
            //解密结束
            cs.Close();

            //返回可读取的数据流
            return new MemoryStream(ms.ToArray());
        }
        /// <summary>
        /// 解密数据流
        /// </summary>
        /// <param name="data">要解密的数据流</param>
        /// <param name="akey">Base64格式的密钥</param>
        /// <param name="aiv">Base64格式的偏移量</param>
        /// <returns>解密后的数据流同</returns>
        public Stream DecryptStream(Stream data, string akey, string aiv)
        {
            // Decoded from Base64 into the algorithm, so these become the key and IV for later
            // calls as well.
            KeyString = akey;
            IVString = aiv;

            return this.DecryptStream(data, this.Key, this.IV);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <returns>加密后的字符串</returns>
        public string Encrypt(string str)
        {
            // If no key or IV was ever set, the algorithm supplies random ones. They must be saved
            // through KeyString and IVString to decrypt later.
            return this.Encrypt(str, this.KeyString, this.IVString);
        }

        /// <summary>
        /// 加密字符串
        /// </summary>
        /// <param name="str">需要加密的字符串</param>
        /// <param name="akey">Base64格式编码的密匙</param>
        /// <param name="aiv">Base64格式编码的初始化向量</param>
        /// <returns>加密后的字符串</returns>
        public string Encrypt(string str, string akey, string aiv)
        {
            // With the default PKCS7 padding, output grows to whole blocks: 5 bytes under AES give
            // 16 bytes, or 24 Base64 characters. 16 bytes give 32, because a full padding block is
            // added.
            byte[] bts = System.Text.Encoding.UTF8.GetBytes(str);
            KeyString = akey;
            IVString = aiv;

            //返回Base64格式的加密后的数据
            return Convert.ToBase64String(EncryptBytes(bts, Key, IV));
        }

        /// <summary>
        /// 使用特定的密钥加密
        /// </summary>
        /// <param name="data">要加密的字节数据</param>
        /// <param name="akey">8位 密钥</param>
        /// <param name="aiv">8位 初始化向量</param>
        /// <returns>加密后的数据</returns>
        public byte[] Encrypt(byte[] data, byte[] akey, byte[] aiv)
        {
            // Like the decrypt overload, this keeps akey and aiv as the instance's key and IV.
            sa.Key = akey;
            sa.IV = aiv;
            return this.EncryptBytes(data, this.Key, this.IV);
        }

        /// <summary>
        /// 加密一个字节数组
        /// </summary>
        /// <param name="bts">要加密的字节数组</param>
        /// <returns></returns>
        public byte[] EncryptBytes(byte[] bts)
        {
            return EncryptBytes(bts, this.Key, this.IV);
        }

        /// <summary>
        /// 加密一个字节数组
        /// </summary>
        /// <param name="bts">要加密的字节数组</param>
        /// <param name="akey">8位密码数组</param>
        /// <param name="aiv">8位偏移量数组</param>
        /// <returns>加密后的字节数组</returns>
        public byte[] EncryptBytes(byte[] bts, byte[] akey, byte[] aiv)
        {
            //获取加密对象
            ICryptoTransform ict = sa.CreateEncryptor(akey, aiv);
            //创建内存流对象
            MemoryStream ms = new MemoryStream();
            //加密流对象
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            //写入数据开始加密
            cs.Write(bts, 0, bts.Length);
            //提交所有暂存数据
            cs.FlushFinalBlock();
            //结束加密
            cs.Close();


            //返回字节数组
            return ms.ToArray();
        }

        /// <summary>
        /// 加密一个文件,主要对小文件
        /// </summary>
        /// <param name="srcfile">要加密的文件</param>
        /// <param name="destfile">目标文件</param>
        public void EncryptFile(string srcfile, string destfile)
        {
            //判断要加密的文件是否存在
            if (!File.Exists(srcfile))
            {
                // The whole file is held in memory, which suits small files.
                throw (new Exception("Files not exists!"));
            }


            //创建文件流对象打开指定文件
            FileStream fs = new FileStream(srcfile, FileMode.Open, FileAccess.Read, FileShare.Read);
            //创建字节数组
            byte[] btr = new byte[fs.Length];
            //把文件的所有数据读取到内存中。
            fs.Read(btr, 0, btr.Length);
            //解除文件占用
            fs.Close();

            //只是加密

            byte[] btd = EncryptBytes(btr, sa.Key, sa.IV);

            //把加密后的内存数据写到文件中。
            fs = new FileStream(destfile, FileMode.Create, FileAccess.Write);
            // The destination is truncated. Source and destination may be the same path, because
            // the source is closed before this write.
            fs.Write(btd, 0, btd.Length);
            fs.Flush();
            fs.Close();
        }

        /// <summary>
        /// 加密数据流
        /// </summary>
        /// <param name="data">要加密的数据流</param>
        /// <param name="akey">密钥</param>
        /// <param name="aiv">偏移量</param>
        /// <returns>加密后的数据流</returns>
        public Stream EncryptStream(Stream data, byte[] akey, byte[] aiv)
        {
            //创建加密对象
            ICryptoTransform ict = sa.CreateEncryptor(akey, aiv);
            //创建内存流对象
            MemoryStream ms = new MemoryStream();
            //创建加密流对象
            CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
            //开始加密
            cs.Write(CommonConvert.StreamToBytes(data), 0, (int)data.Length);
            //提交流中的所有的暂存数据
            cs.FlushFinalBlock();
            //加密结束
            cs.Close();

            //返回可读取的数据流
            return new MemoryStream(ms.ToArray());
        }

        /// <summary>
        /// 加密数据流
        /// </summary>
        /// <param name="data">要加密的数据流</param>
        /// <param name="akey">Base64格式的密钥</param>
        /// <param name="aiv">Base64格式的偏移量</param>
        /// <returns>加密后的数据流</returns>
        public Stream EncryptStream(Stream data, string akey, string aiv)
        {
            KeyString = akey;
            IVString = aiv;

            return this.EncryptStream(data, this.Key, this.IV);
        }

        /// <summary>
        /// 初始化一个新的初始化向量 
        /// </summary>
        public void GenIV()
        {
            // Data encrypted under the previous IV can only be decrypted if IVString was saved
            // before this call.
            sa.GenerateIV();
        }

        /// <summary>
        /// 初始化一个新的密匙,用于加密解密过程
        /// </summary>
        /// <remarks>使用次方法可以快速生成新的密匙，它将自动选择一个动态的密匙。因此要注意保管好已知的密匙，以免为长时间加密 的数据引起麻烦</remarks>
        /// <seealso cref="Key"/>
        /// <seealso cref="KeyString"/>
        public void GenKey()
        {
            // Data encrypted under the previous key can only be decrypted if KeyString was saved
            // before this call.
            sa.GenerateKey();
        }


        private void SetKey(byte[] bt)
        {
            // The length must suit the algorithm, for example 8 bytes for DES or 16, 24 or 32 for
            // AES. Otherwise CryptographicException is thrown.
            sa.Key = bt;
        }

        /// <summary>
        /// 使用Base64格式的字符串设置密钥
        /// </summary>
        /// <param name="str">Base64格式的字符串</param>
        private void SetKey(string str)
        {
            //Base64格式转换成字节数组
            byte[] bt = Convert.FromBase64String(str);
            // Throws FormatException if str is not Base64.
            SetKey(bt);
        }

        /// <summary>
        /// 初始化向量,用户加密和解密的过程中，不同的初始化向量使密钥产生不同的形态.该值与Key一起使用时才可以解密出你所需要的数据
        /// </summary>
        public byte[] IV
        {
            get { return sa.IV; }
            set { sa.IV = value; }
        }

        /// <summary>
        /// 把向量值转换为Base64格式的字符串
        /// </summary>
        public string IVString
        {
            get { return Convert.ToBase64String(sa.IV); }
            // The IV length must equal the block size in bytes: 8 for DES, TripleDES and RC2, and
            // 16 for AES and default Rijndael.
            set { sa.IV = Convert.FromBase64String(value); }
        }

        /// <summary>
        /// 密钥,用户加密和解密的过程中,通常用于保证加密解密的安全性。该值与IV（初始化向量）一起使用时才可以解密出你所需要的数据
        /// </summary>
        public byte[] Key
        {
            get { return sa.Key; }
            // Goes through SetKey, so the same length rule applies.
            set { SetKey(value); }
        }

        /// <summary>
        /// 密钥的长度.使用该类型的不同加密方式密匙的长度除了一下值不能设定外一些可用的密匙长度如下:
        /// <list type="">
        ///<item>RC2:40,128</item>
        ///<item>Rijndael:128，192，256</item>
        ///<item>DES:8</item>
        ///<item>TripleDES:128，192</item>
        /// </list>
        ///
        /// </summary>
        public int KeySize
        {
            get { return sa.KeySize; }
            // Measured in bits, so 128 means a 16-byte key. Setting it discards the current key,
            // and the next read of Key generates a random one.
            set { sa.KeySize = value; }
        }

        /// <summary>
        ///密钥的Base64表示方式
        /// </summary>
        public string KeyString
        {
            set
            {
                SetKey(value);
            }
            get
            {
                // If no key has been set, reading this generates a random one and returns it.
                return Convert.ToBase64String(sa.Key);
            }
        }
    }
}
