/*
 * Static helpers for symmetric encryption through CryptoStream, SHA-256 and SHA-512 hashing,
 * random hex keys, AES key and IV generation, and raw Deflate compression. Encrypt and Decrypt
 * work with any SymmetricAlgorithm; the Rijndael wrappers pass a RijndaelManaged to them, while
 * the Aes methods repeat the same stream pattern inline. Data is decrypted correctly only with the
 * same algorithm, key and IV that encrypted it, under the provider's default mode and padding.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Zenlanix.Security
{
    public class SecurityHelper
    {
        /// <summary>
        /// Disposing the CryptoStream flushes the final padded block, so ToArray must come after
        /// the inner using. With the default PKCS7 padding and a 16-byte block, 20 input bytes give
        /// 32 output bytes. A key or IV of the wrong size makes CreateEncryptor throw.
        /// </summary>
        public static byte[] Encrypt(SymmetricAlgorithm sa, byte[] buffer, byte[] key, byte[] iv)
        {
            using (ICryptoTransform enc = sa.CreateEncryptor(key, iv))
            {
                using (MemoryStream ms = new MemoryStream() )
                {
                    using (CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Padding is checked when the CryptoStream is disposed, so a wrong key or corrupted data
        /// usually throws CryptographicException there.
        /// </summary>
        public static byte[] Decrypt( SymmetricAlgorithm sa, byte [] buffer, byte[] key, byte[] iv)
        {
            using (ICryptoTransform dec = sa.CreateDecryptor(key, iv))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Write))
                    {
                        cs.Write(buffer, 0, buffer.Length);
                    }
                    return ms.ToArray();
                }
            }
        }

        public static byte[] RijndaelEncrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            // RijndaelManaged defaults to a 128-bit block, so the IV must be 16 bytes; the key may
            // be 16, 24 or 32 bytes.
            using (RijndaelManaged r = new RijndaelManaged())
            {
                return Encrypt(r, buffer, key, iv);
            }
        }

        public static byte[] RijndaelDecrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            using (RijndaelManaged r = new RijndaelManaged())
            {
                return Decrypt(r, buffer, key, iv);
            }
        }

        public static byte[] AesEncrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            // AES takes a 16, 24 or 32-byte key and a 16-byte IV.
            using (AesCryptoServiceProvider r = new AesCryptoServiceProvider())
            {
                using (ICryptoTransform enc = r.CreateEncryptor(key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, enc, CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                        }
                        return ms.ToArray();
                    }
                }
            }
        }

        public static byte[] AesDecrypt(byte[] buffer, byte[] key, byte[] iv)
        {
            using (AesCryptoServiceProvider r = new AesCryptoServiceProvider())
            {
                using (ICryptoTransform dec = r.CreateDecryptor(key, iv))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, dec, CryptoStreamMode.Write))
                        {
                            cs.Write(buffer, 0, buffer.Length);
                        }
                        return ms.ToArray();
                    }
                }
            }
        }

        public static byte[] ComputeSHA256(byte[] buffer)
        {
            using (SHA256CryptoServiceProvider sha = new SHA256CryptoServiceProvider())
            {
                // Always returns 32 bytes.
                return sha.ComputeHash(buffer);
            }
        }

        public static byte[] ComputeSHA512(byte[] buffer)
        {
            using (SHA512CryptoServiceProvider sha = new SHA512CryptoServiceProvider())
            {
                // Always returns 64 bytes.
                return sha.ComputeHash(buffer);
            }
        }

        public static string CreateRNGKey( int len)
        {
            // len counts the random bytes, not the characters of the returned hex string.
            byte[] buffer = new byte[ len ];
            RNGCryptoServiceProvider RNG = new RNGCryptoServiceProvider();
            RNG.GetBytes(buffer);
            return FIUtility.ToHex(buffer); 
        }

        public static void GenKeyAndIV( out byte[] key, out byte[] iv)
        {
            // The provider's defaults give a 32-byte key and a 16-byte IV, both copied into fresh
            // arrays for the caller.
            using( AesCryptoServiceProvider r = new AesCryptoServiceProvider())
            {
                r.GenerateKey();
                r.GenerateIV();
                key = new byte[ r.Key.Length ];
                System.Buffer.BlockCopy( r.Key, 0, key, 0, r.Key.Length );

                iv = new byte[ r.IV.Length ];
                System.Buffer.BlockCopy( r.IV,0, iv, 0, r.IV.Length );
            }
        }

        //For compress and decompress
        //http://msdn.microsoft.com/en-us/library/system.io.compression.deflatestream.aspx
        public static byte[] Compress(byte[] data)
        {
            // Validate
            if (data == null || data.Length == 0)
            {
                // Null or empty input is returned as the same reference without compressing.
                return data;
            }

            using (MemoryStream compressedStream = new MemoryStream())
            {
                // leaveOpen is true so compressedStream can still be read after Close flushes the
                // deflate data. The output is raw Deflate without a zlib or gzip header, so it
                // must be read back with Decompress.
                using (System.IO.Compression.DeflateStream deflateStream =
                    new System.IO.Compression.DeflateStream(compressedStream,
                    System.IO.Compression.CompressionMode.Compress, true))
                {
                    deflateStream.Write(data, 0, data.Length);
                    deflateStream.Close();
                    var ret = compressedStream.ToArray();
                    compressedStream.Close();
                    return ret;
                }
            }
        }

        public static byte[] Decompress(byte[] data)
        {
            // Allocate the buffer variable here.
            const int bufferSize = 1024;
            // Null or empty input is returned unchanged, matching Compress.
            if (data == null || data.Length == 0)
            {
                return data;
            }

            using (MemoryStream ms = new MemoryStream(data, false))
            {
                ms.Position = 0;
                using (System.IO.Compression.DeflateStream deflateStream =
                    new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress, true))
                {
                    using (MemoryStream output = new MemoryStream())
                    {
                        byte[] buffer = new byte[bufferSize];
                        int count = 0;
                        // Reads 1024-byte chunks until Read returns 0; corrupt input makes
                        // DeflateStream throw InvalidDataException.
                        do
                        {
                            count = deflateStream.Read(buffer, 0, bufferSize);
                            if (count > 0)
                            {
                                output.Write(buffer, 0, count);
                            }
                        } while (count > 0);

                        var ret = output.ToArray();
                        ms.Close();
                        output.Close();
                        return ret;
                    }
                }
            }
        }
    }
}
