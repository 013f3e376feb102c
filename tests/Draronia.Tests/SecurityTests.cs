/*
 * Tests Security's primitives and a whole licence folder: a DES round trip with the default and an
 * explicit key, plain and salted MD5 hex, RSA key generation and signing, and VerifySignature on
 * folders from WriteLicence. A folder signed with a generated key fails with an empty message,
 * while a folder lacking a file fails with a message naming that file.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Draronia.Legalization;
using Xunit;

namespace Draronia.Tests
{
    public class SecurityTests : LicenceFolderTests
    {
        [Fact]
        public void DESGoesThereAndBackOnlyWithItsKey()
        {
            string text = "授权用户 Draronia 2026";
            // An empty key selects Security's default key, and the same empty key decrypts it
            // again.
            string byDefault = Security.EncryptDES(text, "");
            Assert.NotEqual(text, byDefault);
            Assert.Equal(text, Security.DecryptDES(byDefault, ""));

            string byKey = Security.EncryptDES(text, "12345678");
            Assert.NotEqual(byDefault, byKey);
            Assert.Equal(text, Security.DecryptDES(byKey, "12345678"));
            // Decrypting with the wrong key hands back the input unchanged instead of throwing,
            // and a four-character key leaves the text as it was.
            Assert.Equal(byKey, Security.DecryptDES(byKey, "87654321"));
            Assert.Equal(text, Security.EncryptDES(text, "1234"));
        }

        [Fact]
        public void MD5IsHexOfTheHashAndDefaultAddsTheSalt()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Security.GetMD5Hash("abc"));
            // The default variant yields a different 32-character lowercase hex digest for the
            // same input.
            Assert.Equal("7df9458b6874efe7a50b62a625de6268", Security.GetMD5Default("abc"));
        }

        [Fact]
        public void RSASignsWithANewPairButOnlyTheProductKeyVerifies()
        {
            // Each RefreshRSAKeyGenerator call replaces the pair that both getters return, so the
            // keys are read before the second refresh changes them.
            new Security().RefreshRSAKeyGenerator();
            string privateKey = Security.GetPrivateKeyFromRSA();
            string publicKey = Security.GetPublicKeyFromRSA();
            // The public key XML must not carry the private exponent element.
            Assert.DoesNotContain("<D>", publicKey);
            new Security().RefreshRSAKeyGenerator();
            Assert.NotEqual(publicKey, Security.GetPublicKeyFromRSA());

            string signCode = Security.GetCiphertextFromRSA("UserInfo", privateKey);
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
            {
                provider.FromXmlString(publicKey);
                // The generated public key verifies the signature as PKCS#1 v1.5 over SHA-1 of the
                // ASCII bytes, yet VerifySignatureFromRSA rejects it, so that check does not use
                // the generated pair.
                Assert.True(provider.VerifyData(Encoding.ASCII.GetBytes("UserInfo"), Convert.FromBase64String(signCode), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
            Assert.False(Security.VerifySignatureFromRSA("UserInfo", signCode));
        }

        [Fact]
        public void LicenceGivesItsFunctionButOnlyTheProductKeyPasses()
        {
            string path = WriteLicence("");
            Assert.Contains("<Function>Report,Export</Function>", Security.GetFunction(path));
            // GetFunction returns the decrypted Function element while the file on disk stays
            // encrypted.
            Assert.DoesNotContain("Report", File.ReadAllText(path + @"\FunctionInfo.xml"));

            string message;
            Assert.False(Security.VerifySignature(path, out message));
            Assert.Equal("", message);

            File.Delete(path + @"\DevicesInfo.ini");
            // Removing DevicesInfo.ini, or pointing at Root, which holds only the licence
            // subfolder, makes the message name the absent file.
            Assert.False(Security.VerifySignature(path, out message));
            Assert.Contains("DevicesInfo.ini", message);
            Assert.False(Security.VerifySignature(Root, out message));
            Assert.Contains("Authorization.tl", message);
        }
    }
}
