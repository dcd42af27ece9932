/*
 * Checks SecurityHelper's symmetric encryption, compression, hashing and random key generation
 * against fixed inputs. The fixed 32-byte key and 16-byte IV make the Rijndael and AES outputs
 * comparable byte for byte. The plaintext is longer than one 16-byte block, so chaining across
 * blocks and padding are both exercised.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;
using Zenlanix.Security;

namespace Tests.Zenlanix010
{
    public class SecurityHelperTests
    {
        static readonly byte[] Key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
        static readonly byte[] IV = Enumerable.Range(100, 16).Select(i => (byte)i).ToArray();
        static readonly byte[] Plain = Encoding.UTF8.GetBytes("Zenlanix secret text that spans more than one block.");

        [Fact]
        public void RijndaelAndAesRoundTripAndReadEachOthersCipher()
        {
            byte[] rij = SecurityHelper.RijndaelEncrypt(Plain, Key, IV);
            byte[] aes = SecurityHelper.AesEncrypt(Plain, Key, IV);
            // Plain is 52 bytes long, and PKCS7 pads it to 64.
            Assert.Equal(0, rij.Length % 16);
            // The leading bytes differ from the plaintext, which shows the data was actually
            // encrypted.
            Assert.NotEqual(Plain, rij.Take(Plain.Length).ToArray());
            Assert.Equal(Plain, SecurityHelper.RijndaelDecrypt(rij, Key, IV));
            // Both use 128-bit blocks, CBC and PKCS7, so either side reads the other's output.
            Assert.Equal(rij, aes);
            Assert.Equal(Plain, SecurityHelper.AesDecrypt(rij, Key, IV));

            byte[] key, iv;
            SecurityHelper.GenKeyAndIV(out key, out iv);
            // GenKeyAndIV yields a 256-bit key and a 128-bit IV.
            Assert.Equal(32, key.Length);
            Assert.Equal(16, iv.Length);
            Assert.Equal(Plain, SecurityHelper.AesDecrypt(SecurityHelper.AesEncrypt(Plain, key, iv), key, iv));
        }

        [Fact]
        public void CutCiphertextFailsToDecrypt()
        {
            byte[] enc = SecurityHelper.RijndaelEncrypt(Plain, Key, IV);
            // Removing 5 bytes from 64 leaves 59, which is not a whole number of blocks.
            byte[] cut = enc.Take(enc.Length - 5).ToArray();
            Assert.ThrowsAny<CryptographicException>(() => SecurityHelper.RijndaelDecrypt(cut, Key, IV));
            // Mono's AES provider reports the cut block as an ArgumentException.
            Assert.ThrowsAny<Exception>(() => SecurityHelper.AesDecrypt(cut, Key, IV));
        }

        [Fact]
        public void CompressRoundTripsAndPassesNullAndEmptyThrough()
        {
            // Longer than the 1024-byte read step of Decompress.
            byte[] data = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 600).Select(i => "row" + i + ";")));
            byte[] packed = SecurityHelper.Compress(data);
            // The repetitive text has to compress to fewer bytes than its input.
            Assert.True(packed.Length < data.Length);
            Assert.Equal(data, SecurityHelper.Decompress(packed));

            Assert.Null(SecurityHelper.Compress(null));
            Assert.Null(SecurityHelper.Decompress(null));
            var empty = new byte[0];
            // Empty input comes back as the same array instance, not as a new array.
            Assert.Same(empty, SecurityHelper.Compress(empty));
            Assert.Same(empty, SecurityHelper.Decompress(empty));
        }

        [Fact]
        public void HashesAndRandomKeys()
        {
            // This is the standard SHA-256 test vector for "abc".
            Assert.Equal("BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
                Zenlanix.FIUtility.ToHex(SecurityHelper.ComputeSHA256(Encoding.ASCII.GetBytes("abc"))));
            Assert.Equal(64, SecurityHelper.ComputeSHA512(Plain).Length);

            string k1 = SecurityHelper.CreateRNGKey(16), k2 = SecurityHelper.CreateRNGKey(16);
            // CreateRNGKey(16) gives 16 random bytes as 32 upper-case hex digits. Two calls giving
            // different keys shows the output is not fixed.
            Assert.Matches("^[0-9A-F]{32}$", k1);
            Assert.NotEqual(k1, k2);
        }
    }
}
