/*
 * Checks ExportCryptography's AES-128 pair. Text with Polish diacritics, encrypted under a
 * password, must decrypt back unchanged with a null error. Input that is not Base64, or a
 * ciphertext opened with a different password, must make DecryptAES128 return false with an error
 * description and a null result.
 */
using dorleNor.Common.Library;
using Xunit;

namespace dorleNor.Common.Library.Tests
{
    public class CryptographyTests
    {
        [Fact]
        public void EncryptAES128_DecryptAES128_RoundTrip()
        {
            Assert.True(ExportCryptography.EncryptAES128("Zażółć gęślą jaźń", "hasło", out string errorDesc, out string encrypted));
            Assert.Null(errorDesc);
            Assert.NotEqual("Zażółć gęślą jaźń", encrypted);

            Assert.True(ExportCryptography.DecryptAES128(encrypted, "hasło", out errorDesc, out string decrypted));
            Assert.Equal("Zażółć gęślą jaźń", decrypted);
        }

        [Theory]
        [InlineData("to nie jest Base64", "hasło")]
        [InlineData("sC8arGZvt3NFfOydIXMqXAQQ7D552cZhs3P+SXHii/U=", "inne hasło")]
        public void DecryptAES128_BadInputOrPassword_ReturnsError(string content, string password)
        {
            Assert.False(ExportCryptography.DecryptAES128(content, password, out string errorDesc, out string decrypted));
            Assert.NotNull(errorDesc);
            Assert.Null(decrypted);
        }
    }
}
