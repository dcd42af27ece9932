using System;
using System.Security.Cryptography;
using System.Text;
using FI.FIC.Models.Security;

namespace FI.FIC.Models
{
    /// <summary>
    /// Protects the password a package carries. The key is derived from a fixed passphrase, so a
    /// package made on one installation opens on any other.
    /// </summary>
    public class MakePackage
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("FIC.Package");
        private const string Passphrase = "FIC package password";

        /// <summary>
        /// Base64 text of the encrypted password; null and empty stay as they are.
        /// </summary>
        public string Encrypt(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return password;
            }
            return CreateCrypt().Encrypt(password);
        }

        /// <summary>
        /// The password back from the text Encrypt gave; null and empty stay as they are.
        /// </summary>
        public string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return CreateCrypt().Decrypt(text);
        }

        private static SymmetricCrypt CreateCrypt()
        {
            var crypt = new SymmetricCrypt(CryptType.Rijndael);
            using (var derive = new Rfc2898DeriveBytes(Passphrase, Salt, 1000))
            {
                crypt.Key = derive.GetBytes(32);
                crypt.IV = derive.GetBytes(16);
            }
            return crypt;
        }
    }
}
