/*
 * Round trip of XMLSecurity on one file: fileEncryption replaces only the named element with an
 * EncryptedData element and leaves sibling elements readable, and fileDcryption restores the file
 * text exactly.
 */
using System.IO;
using Draronia.Legalization;
using Xunit;

namespace Draronia.Tests
{
    public class XMLSecurityTests : LicenceFolderTests
    {
        [Fact]
        public void EncryptionReplacesTheElementAndDecryptionPutsItBack()
        {
            string file = Path.Combine(Root, "FunctionInfo.xml");
            string original = "<FunctionInfo>\n  <User>张三</User>\n  <Function>Report</Function>\n</FunctionInfo>";
            File.WriteAllText(file, original);
            XMLSecurity xmlsecurity = new XMLSecurity();

            xmlsecurity.fileEncryption(file, "Function");
            string encrypted = File.ReadAllText(file);
            Assert.Contains("<EncryptedData", encrypted);
            Assert.DoesNotContain("Report", encrypted);
            Assert.Contains("<User>张三</User>", encrypted);

            // Only the path is passed here, and the result must equal the original string
            // character for character, newlines and indentation included.
            xmlsecurity.fileDcryption(file);
            Assert.Equal(original, File.ReadAllText(file));
        }
    }
}
