/*
 * Checks that MakePackage.Encrypt gives the same text from any instance and that another instance
 * decrypts it back. It also checks that null encrypts to null and empty text decrypts to empty
 * text.
 */
using FI.FIC.Models;
using Xunit;

namespace Tests.FIModels
{
    public class MakePackageTests
    {
        [Fact]
        public void PackagePassword_IsKeptEncrypted_AndReadsBack()
        {
            var maker = new MakePackage();
            string sealedText = maker.Encrypt("s3cret pass");
            Assert.NotEqual("s3cret pass", sealedText);
            Assert.Equal(sealedText, new MakePackage().Encrypt("s3cret pass"));
            Assert.Equal("s3cret pass", new MakePackage().Decrypt(sealedText));
            Assert.Null(maker.Encrypt(null));
            Assert.Equal("", maker.Decrypt(""));
        }
    }
}
