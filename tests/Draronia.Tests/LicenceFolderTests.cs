/*
 * Base class for tests that need licence files: each test gets a fresh temporary directory, which
 * Dispose removes with all its contents, and WriteLicence builds and signs a complete licence
 * folder inside it.
 */
using System;
using System.IO;
using Draronia.Legalization;

namespace Draronia.Tests
{
    /// <summary>
    /// 在临时文件夹里写授权文件的测试，用完删除。
    /// 代码以 LicensePath + @"\UserInfo.xml" 拼路径：Windows 之外反斜杠是文件名的一部分，测试照样写。
    /// </summary>
    public abstract class LicenceFolderTests : IDisposable
    {
        protected readonly string Root = Directory.CreateTempSubdirectory("draronia").FullName;

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// 写一个授权文件夹：FunctionInfo.xml 的 Function 元素加密，用本库生成的另一把私钥签名
        /// </summary>
        protected string WriteLicence(string devicesInfo)
        {
            string path = Path.Combine(Root, "licence");
            Directory.CreateDirectory(path);
            File.WriteAllText(path + @"\UserInfo.xml", "<UserInfo><Name>张三</Name></UserInfo>");
            File.WriteAllText(path + @"\FunctionInfo.xml", "<FunctionInfo><Function>Report,Export</Function></FunctionInfo>");
            // Encryption runs before hashing, so digest b covers the encrypted text of
            // FunctionInfo.xml, not the plain Function list.
            new XMLSecurity().fileEncryption(path + @"\FunctionInfo.xml", "Function");
            File.WriteAllText(path + @"\DevicesInfo.ini", devicesInfo);

            string a = Security.GetMD5Default(File.ReadAllText(path + @"\UserInfo.xml"));
            string b = Security.GetMD5Default(File.ReadAllText(path + @"\FunctionInfo.xml"));
            string c = Security.GetMD5Default(devicesInfo.Trim());
            // The signed value is the salted MD5 of the salted MD5 of a and c concatenated, with b
            // then appended; Trim keeps the trailing line break that device tests add out of c.
            string plaintext = Security.GetMD5Default(Security.GetMD5Default(a + c) + b);
            File.WriteAllText(path + @"\Authorization.tl", Security.GetCiphertextFromRSA(plaintext, Security.GetPrivateKeyFromRSA()));
            return path;
        }
    }
}
