/*
 * Offers symmetric encryption, hashing, random byte generation and deflate compression as static
 * methods on byte arrays. Encryption and decryption both push the input through a CryptoStream in
 * write mode into a MemoryStream. Disposing the CryptoStream writes the final padded block before
 * the output is read. RijndaelEncrypt and RijndaelDecrypt pass a newly created algorithm object to
 * the generic Encrypt and Decrypt, while the AES pair repeats the same steps inline. A key and IV
 * from GenKeyAndIV fit the AES methods.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Zenlanix.Standard.Security
{
	public class SecurityHelper
	{
		public static byte[] Encrypt(SymmetricAlgorithm sa, byte[] buffer, byte[] key, byte[] iv)
		{
			using (ICryptoTransform ct = sa.CreateEncryptor(key, iv))
			using (MemoryStream ms = new MemoryStream())
			{
				// The inner using must end before ms.ToArray, because disposing the CryptoStream
				// flushes the last block and adds padding; reading earlier would return cut-off
				// output.
				using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
				{
					cs.Write(buffer, 0, buffer.Length);
				}
				return ms.ToArray();
			}
		}
		public static byte[] Decrypt(SymmetricAlgorithm sa, byte[] buffer, byte[] key, byte[] iv)
		{
			using (ICryptoTransform ct = sa.CreateDecryptor(key, iv))
			using (MemoryStream ms = new MemoryStream())
			{
				// Decryption also runs in write mode. The padding is checked and removed when the
				// stream is disposed, which throws CryptographicException for a wrong key or
				// damaged data.
				using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
				{
					cs.Write(buffer, 0, buffer.Length);
				}
				return ms.ToArray();
			}
		}
		public static byte[] RijndaelEncrypt(byte[] buffer, byte[] key, byte[] iv)
		{
			using (var sa = Rijndael.Create())
			{
				return Encrypt(sa, buffer, key, iv);
			}
		}
		public static byte[] RijndaelDecrypt(byte[] buffer, byte[] key, byte[] iv)
		{
			using (var sa = Rijndael.Create())
			{
				return Decrypt(sa, buffer, key, iv);
			}
		}
        public static byte[] AesEncrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            using (var sa = Aes.Create())
            {
                using (ICryptoTransform ct = sa.CreateEncryptor(key, iv))
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
        /// <summary>
        /// Fills len bytes from the platform's cryptographic generator, for example 16 bytes for an
        /// AES IV.
        /// </summary>
        public static byte[] CreateRandomNumber(int len)
        {
            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
            {
                var r = new byte[len];
                rnd.GetBytes(r);
                return r;
            }
        }
        public static byte[] AesDecrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            using (var sa = Aes.Create())
            {
                using (ICryptoTransform ct = sa.CreateDecryptor(key, iv))
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
        public static byte[] ComputeSHA256(byte[] buffer)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(buffer);
            }
        }
        public static byte[] ComputeSHA512(byte[] buffer)
        {
            using (SHA512 sha = SHA512.Create())
            {
                return sha.ComputeHash(buffer);
            }
        }
        /// <summary>
        /// Copies the generated key and IV into new arrays before the Aes object is disposed. With
        /// the default Aes settings the key is 32 bytes and the IV 16 bytes.
        /// </summary>
        public static void GenKeyAndIV(out byte[] key, out byte[] iv)
        {
            using (Aes sa = Aes.Create())
            {
                sa.GenerateKey();
                sa.GenerateIV();

                key = new byte[sa.Key.Length];
                Buffer.BlockCopy(sa.Key, 0, key, 0, sa.Key.Length);

                iv = new byte[sa.IV.Length];
                Buffer.BlockCopy(sa.IV, 0, iv, 0, sa.IV.Length);
            }
	    }
        /// <summary>
        /// Null or empty input is returned as it is; anything else is compressed to raw deflate,
        /// the format Decompress expects.
        /// </summary>
        public static byte[] Compress(byte[] data)
        {
            if (data == null || data.Length == 0) return data;

            using (MemoryStream ms = new MemoryStream())
            {
                using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                {
                    ds.Write(data, 0, data.Length);
                    ds.Close();
                    var r = ms.ToArray();
                    ms.Close();
                    return r;
                }
            }
        }
        /// <summary>
        /// Reads the inflated output in 1 MiB chunks until Read returns 0. The input must be raw
        /// deflate data, such as the output of Compress.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            if (data == null || data.Length == 0) return data;

            using (MemoryStream ms1 = new MemoryStream(data, false))
            {
                ms1.Position = 0;
                using (System.IO.Compression.DeflateStream ds = new System.IO.Compression.DeflateStream(ms1, System.IO.Compression.CompressionMode.Decompress, true))
                using (MemoryStream ms = new MemoryStream())
                {
                    var buffer = new byte[1 * 1024 * 1024];
                    int d = 0;
                    do
                    {
                        d = ds.Read(buffer, 0, 1 * 1024 * 1024);
                        if (d > 0)
                        {
                            ms.Write(buffer, 0, d);
                        }
                    } while (d > 0);
                    var r = ms.ToArray();
                    ms1.Close();
                    ms.Close();
                    return r;
                }
            }
        }
	}
}
