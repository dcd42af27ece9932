/*
 * Tests for SymmetricCrypt and CommonConvert. Text, bytes, streams and files are encrypted and
 * then decrypted, for each CryptType, and decrypting with another key must not give back the text.
 * Key and IV made by one instance go to a second instance only as KeyString and IVString, so
 * decryption depends on nothing else from the sender. The last tests pin the hex and binary text
 * conversions, their refusals of bad input, and ByteShift's bit rotation.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FI.FIC.Models.Security;
using Xunit;

namespace Tests.FIModels
{
    public class SymmetricCryptTests
    {
        /// <summary>
        /// One fresh pair per algorithm: the sender makes its own key and IV, and the receiver gets
        /// them only as strings. Decrypting with a key string leaves that key on the receiver, so
        /// its KeyString then equals the sender's.
        /// </summary>
        [Theory]
        [InlineData(CryptType.DES)]
        [InlineData(CryptType.RC2)]
        [InlineData(CryptType.Rijndael)]
        [InlineData(CryptType.TripleDES)]
        [InlineData(CryptType.AES)]
        public void Encrypt_ThenDecryptWithTheSameKey_GivesTheText(CryptType type)
        {
            var sender = new SymmetricCrypt(type);
            sender.GenKey();
            sender.GenIV();
            // Umlauts and CJK characters check that the text encoding survives the trip, not just
            // the cipher.
            string secret = sender.Encrypt("Grüße, 報表 42");
            Assert.NotEqual("Grüße, 報表 42", secret);

            var receiver = new SymmetricCrypt(type);
            Assert.Equal("Grüße, 報表 42", receiver.Decrypt(secret, sender.KeyString, sender.IVString));
            Assert.Equal(sender.KeyString, receiver.KeyString);
        }

        [Fact]
        public void BytesAndStreams_RoundTrip_WithGivenKeys()
        {
            var crypt = new SymmetricCrypt(CryptType.DES);
            // DES takes an 8-byte key and an 8-byte IV, so both ASCII strings are exactly 8
            // characters.
            byte[] key = Encoding.ASCII.GetBytes("k3y-8byt"), iv = Encoding.ASCII.GetBytes("iv-8byte");
            byte[] data = Encoding.UTF8.GetBytes("some report data");

            byte[] sealedBytes = crypt.Encrypt(data, key, iv);
            // Encrypting with an explicit key also stores that key on the instance.
            Assert.Equal(key, crypt.Key);
            Assert.Equal(data, new SymmetricCrypt(CryptType.DES).Decrypt(sealedBytes, key, iv));

            // EncryptStream takes key and IV as Base64 text. Its output must match the byte
            // overload byte for byte, so both paths use the same cipher settings.
            Stream sealedStream = crypt.EncryptStream(new MemoryStream(data), Convert.ToBase64String(key), Convert.ToBase64String(iv));
            Assert.Equal(sealedBytes, CommonConvert.StreamToBytes(sealedStream));
            // Rewinds the stream so DecryptStream reads it from its first byte.
            sealedStream.Position = 0;
            Assert.Equal(data, CommonConvert.StreamToBytes(crypt.DecryptStream(sealedStream, key, iv)));
        }

        [Fact]
        public void Files_RoundTrip_AndAMissingFileIsRefused()
        {
            // A unique directory per run. The finally block deletes it even when an assertion
            // fails.
            string dir = Path.Combine(Path.GetTempPath(), "symcrypt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // One instance encrypts and decrypts without any key being passed in, so both file
                // calls use the key the instance already holds.
                var crypt = new SymmetricCrypt(CryptType.Rijndael);
                File.WriteAllText(Path.Combine(dir, "a.txt"), "line one\nline two");
                crypt.EncryptFile(Path.Combine(dir, "a.txt"), Path.Combine(dir, "a.bin"));
                Assert.NotEqual(File.ReadAllBytes(Path.Combine(dir, "a.txt")), File.ReadAllBytes(Path.Combine(dir, "a.bin")));
                crypt.DecryptFile(Path.Combine(dir, "a.bin"), Path.Combine(dir, "b.txt"));
                Assert.Equal("line one\nline two", File.ReadAllText(Path.Combine(dir, "b.txt")));

                // Assert.Throws matches the exact type, so both methods must throw a plain
                // Exception with this message, not a subclass.
                Assert.Equal("Files not exists!", Assert.Throws<Exception>(() => crypt.EncryptFile(Path.Combine(dir, "none"), Path.Combine(dir, "x"))).Message);
                Assert.Equal("Files not exists!", Assert.Throws<Exception>(() => crypt.DecryptFile(Path.Combine(dir, "none"), Path.Combine(dir, "x"))).Message);
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>
        /// A wrong key can fail the padding check and throw, or it can decrypt to other bytes. Both
        /// outcomes pass, as long as the plain text does not come back.
        /// </summary>
        [Fact]
        public void WrongKey_DoesNotGiveTheText()
        {
            var crypt = new SymmetricCrypt(CryptType.TripleDES);
            crypt.GenKey();
            crypt.GenIV();
            string secret = crypt.Encrypt("top secret text");
            var other = new SymmetricCrypt(CryptType.TripleDES);
            other.GenKey();
            string result;
            // Only the decrypting call's key differs; the IV is the right one, so the key alone
            // decides the outcome.
            try { result = other.Decrypt(secret, other.KeyString, crypt.IVString); }
            catch (CryptographicException) { result = null; }
            Assert.NotEqual("top secret text", result);
        }

        /// <summary>
        /// Hex output is upper case, while hex input is read in either case. ToHex of a string
        /// encodes its character codes, so "ABC" gives 41 42 43. Binary text has 8 bits per byte,
        /// most significant first: 65 is 01000001.
        /// </summary>
        [Fact]
        public void CommonConvert_HexAndBinaryTexts()
        {
            Assert.Equal("00FF7E", CommonConvert.ToHex(new byte[] { 0, 255, 126 }));
            Assert.Equal(new byte[] { 0, 255, 126 }, CommonConvert.HexStrToBytes("00ff7E"));
            Assert.Equal("414243", CommonConvert.ToHex("ABC"));
            Assert.Equal("0100000111111111", CommonConvert.ToBinary(new byte[] { 65, 255 }));
            Assert.Equal(new byte[] { 65, 255 }, CommonConvert.BinaryToBytes("0100000111111111"));
            Assert.Empty(CommonConvert.HexStrToBytes(null));
            // The result is twice as long as the requested count, 32 for 16.
            Assert.Equal(32, CommonConvert.CreateRNGKey(16).Length);
            // Refused input: an odd number of hex digits, a non-hex digit, a digit other than 0 or
            // 1, and a bit count that is not a multiple of 8.
            Assert.Throws<Exception>(() => CommonConvert.HexStrToBytes("ABC"));
            Assert.Throws<Exception>(() => CommonConvert.HexStrToBytes("0G"));
            Assert.Throws<Exception>(() => CommonConvert.BinaryToBytes("0102"));
            Assert.Throws<Exception>(() => CommonConvert.BinaryToBytes("0101"));
        }

        /// <summary>
        /// 0x81 is 10000001. Rotating left by 1 carries the top bit round to give 00000011 (0x03).
        /// Rotating right by 1 gives 11000000 (0xC0). A shift of 8 is a full turn and a shift of 0
        /// does nothing, so both leave 0x81.
        /// </summary>
        [Theory]
        [InlineData(0x81, 1, 0x03)]
        [InlineData(0x81, -1, 0xC0)]
        [InlineData(0x81, 8, 0x81)]
        [InlineData(0x81, 0, 0x81)]
        public void ByteShift_RotatesBits(int value, int offset, int expected)
        {
            Assert.Equal((byte)expected, CommonConvert.ByteShift((byte)value, offset));
        }
    }
}
