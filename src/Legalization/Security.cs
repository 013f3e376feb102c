/*
 * Verifies a license folder by combining a USB device check, salted MD5 digests of the license
 * files and an RSA-SHA1 signature. VerifySignature reads the Base64 signature from
 * Authorization.tl. GetPlaintext then checks DevicesInfo.ini against DES-encrypted identifiers of
 * attached USB disks taken from UDiskInfo, and chains digests of UserInfo.xml, FunctionInfo.xml
 * and the matched device string into one hex string. The signature is checked over that string
 * with the embedded public key. A shared static RSA provider backs the key-export helpers. The DES
 * helpers use a built-in key when given "" and return their input unchanged on failure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;


namespace Draronia.Legalization
{
    public class Security
    {
        #region 字段
        /// <summary>
        /// Static and shared by every caller of GetPublicKeyFromRSA and GetPrivateKeyFromRSA, so
        /// both export the same key pair until RefreshRSAKeyGenerator replaces this instance.
        /// </summary>
        private static RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        /// <summary>
        /// Used as the IV by both EncryptDES and DecryptDES; it must stay 8 bytes, the DES block
        /// size, or CreateEncryptor and CreateDecryptor throw.
        /// </summary>
        private static byte[] Keys = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 }; //DES加密向量
        /// <summary>
        /// Default DES key used when a caller passes ""; its UTF-8 form must be exactly 8 bytes for
        /// DES.
        /// </summary>
        private static string eKey = "DESKEY01"; //加密密钥
        /// <summary>
        /// Salt appended after the first MD5 pass in GetMD5Default; changing it changes every
        /// digest GetPlaintext builds, and so no existing Authorization.tl signature would verify.
        /// </summary>
        private static string md5Key = "MD5_SALT_PLACEHOLDER";//密钥
        /// <summary>
        /// XML-form RSA public key, the key VerifySignatureFromRSA and VerifySignature check
        /// against; signatures must come from the matching private key through
        /// GetCiphertextFromRSA.
        /// </summary>
        private static string PublicKey = "<RSAKeyValue><Modulus>ovtlLinfRMjLP0zfLQT4B/SqZPZAxRX5ULtyyCLx+drroT7PIBet9IppjaGAOEyX/ALYrm7SCyfWszhUOBLYevuZlLsonj/X1l85GY0wZ40kG7YMv22i485DO5LAZ43CAVc8jNrXloyLelBBc6aQ900gL663rv6m8qxccw3MQcE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        #endregion

        #region DES加密/解密
        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="encryptString">加密的字符串</param>
        /// <returns>输出加密后的字符串</returns>
        public static string EncryptDES(string encryptString, string encryptKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            try
            {
                // Only an exact empty string selects eKey; a null key makes GetBytes throw, and
                // the catch returns encryptString unchanged.
                if (encryptKey == "")
                {
                    encryptKey = eKey;
                }
                // A key whose UTF-8 form is not 8 bytes makes CreateEncryptor throw, so the method
                // returns the plaintext as is.
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey);
                byte[] rgbIV = Keys;
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);

                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                // FlushFinalBlock writes the final PKCS7-padded block, so the ciphertext is always
                // a multiple of 8 bytes; for example a 5-byte input becomes 8 bytes, which is 12
                // Base64 characters.
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                // Because any failure returns the input, the return value alone does not show
                // whether the string was encrypted.
                return encryptString;
            }
        }

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="decryptString">解密的字符串</param>
        /// <returns>输出解密后的字符串</returns>
        public static string DecryptDES(string decryptString, string decryptKey)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            try
            {
                if (decryptKey == "")
                {
                    decryptKey = eKey;
                }

                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey);
                byte[] rgbIV = Keys;
                // Invalid Base64 throws here and, like a wrong key or bad padding in
                // FlushFinalBlock, ends in the catch that returns decryptString itself.
                byte[] inputByteArray = Convert.FromBase64String(decryptString);

                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, des.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                return decryptString;
            }
        }
        #endregion

        #region MD5加密
        public static string GetMD5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();
            // Convert the input string to a byte array and compute the hash.

            byte[] data = md5Hash.ComputeHash(System.Text.Encoding.Default.GetBytes(input));
            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();
            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                // Two lowercase hex digits per byte turn the 16-byte MD5 digest into a
                // 32-character string.
                sBuilder.Append(data[i].ToString("x2"));
            }      // Return the hexadecimal string.
            return sBuilder.ToString();
        }
        public static string GetMD5Default(string input)
        {
            // Hashes twice: the 32-character hex MD5 of input, with md5Key appended, is hashed
            // again to another 32-character hex string.
            return GetMD5Hash(GetMD5Hash(input) + md5Key);
        }
        #endregion

        #region RSA公钥/私钥获取与加密/解密
        /// <summary>
        /// 重新生成RSA私钥/公钥对
        /// </summary>
        public void RefreshRSAKeyGenerator()
        {
            // Replaces the shared static provider, so keys exported after this call differ from
            // those exported before; although this is an instance method, it affects all callers.
            rsa = new RSACryptoServiceProvider();
        }
        /// <summary>
        /// 得到RSA的公钥
        /// </summary>
        public static string GetPublicKeyFromRSA()
        {
            //把RSA的公钥转变成string类型
            return rsa.ToXmlString(false);
        }
        /// <summary>
        /// 得到RSA的私钥
        /// </summary>
        public static string GetPrivateKeyFromRSA()
        {
            //把RSA的私钥转变成string类型
            return rsa.ToXmlString(true);
        }
        /// <summary>
        /// 得到RSA的签名
        /// </summary>
        /// <param name="Plaintext">要签名的明文</param>
        /// <param name="PrivateKey">用来加密的私钥</param>
        public static string GetCiphertextFromRSA(string Plaintext, string PrivateKey)
        {
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
            {
                //用定制的私钥初始化RSA加密类
                provider.FromXmlString(PrivateKey);

                // PrivateKey must be XML that includes the private parameters, such as the output
                // of GetPrivateKeyFromRSA; a public-only key makes CreateSignature fail.
                RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(provider);
                formatter.SetHashAlgorithm("SHA1");

                SHA1Managed hasher = new SHA1Managed();
                // ASCII encoding turns each non-ASCII character into '?' before hashing; both
                // verify methods hash the same way, so the two sides still agree.
                byte[] hashdata = hasher.ComputeHash(Encoding.ASCII.GetBytes(Plaintext));
                byte[] signedHashValue = formatter.CreateSignature(hashdata);
                //注意这里得到的签名是一个byte类型的数组
                return Convert.ToBase64String(signedHashValue);
            }
        }
        /// <summary>
        /// 验证RSA签名
        /// </summary>
        /// <param name="Plaintext">要验证签名的明文</param>
        /// <param name="SignCode">签名字符串</param>
        /// <returns>false验证失败，true验证成功</returns>
        public static bool VerifySignatureFromRSA(string Plaintext, string SignCode)
        {
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
            {
                // Always verifies with the embedded PublicKey, not the shared rsa instance, so
                // only signatures from its matching private key pass.
                provider.FromXmlString(PublicKey);

                RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(provider);
                deformatter.SetHashAlgorithm("SHA1");

                // Malformed Base64 throws here, and this method has no catch, so the exception
                // reaches the caller instead of giving false.
                byte[] SignCode_Analy = Convert.FromBase64String(SignCode);

                SHA1Managed hasher = new SHA1Managed();

                byte[] hashdata = hasher.ComputeHash(Encoding.ASCII.GetBytes(Plaintext));
                if (deformatter.VerifySignature(hashdata, SignCode_Analy))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public static bool VerifySignature(string LicensePath, out string message)
        {
            try
            {
                // The signature file is read before the device check, so a missing
                // Authorization.tl fails through the catch with its IO message even when the
                // device would match.
                string signCode = GetSignCode(LicensePath);
                using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
                {
                    provider.FromXmlString(PublicKey);

                    RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(provider);
                    deformatter.SetHashAlgorithm("SHA1");

                    byte[] SignCode_Analy = Convert.FromBase64String(signCode);

                    SHA1Managed hasher = new SHA1Managed();
                    // GetPlaintext sets message; an empty result means a device or file failure,
                    // and the method returns false with that message before any hashing.
                    string Plaintext = GetPlaintext(LicensePath, out message);
                    if (Plaintext == "")
                    {
                        return false;
                    }

                    //原文全部验证
                    byte[] hashdata = hasher.ComputeHash(Encoding.ASCII.GetBytes(Plaintext));
                    // The signature covers only the final chained digest, so a change in
                    // UserInfo.xml, FunctionInfo.xml or DevicesInfo.ini fails here, with message
                    // left as "" by GetPlaintext.
                    if (deformatter.VerifySignature(hashdata, SignCode_Analy))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including bad Base64 or bad key XML, becomes false with the
                // exception text in message.
                message = err.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取明文
        /// </summary>
        /// <param name="LicensePath">明文路径</param>
        /// <param name="message"></param>
        /// <returns></returns>
        private static string GetPlaintext(string LicensePath, out string message)
        {
            try
            {
                //设备验证
                string str_DevicesInfo = File.ReadAllText(LicensePath + @"\DevicesInfo.ini");//整个DevicesInfo.ini文件
                string EncryptInfo = "";//加密后的字符串
                bool IsOK = false;
                // Only CRLF pairs and outer whitespace are removed before the emptiness test; a
                // blank file skips the device check and leaves EncryptInfo as "" for the digest
                // chain.
                if (str_DevicesInfo.Replace("\r\n", "").Trim() != "")
                {
                    UDiskInfo udiskinfo = new UDiskInfo();
                    udiskinfo.ReadAllSerialNumber();
                    if (udiskinfo.GetAllSerialNumbers().Count == 0)
                    {
                        message = "取不到设备信息";
                        return "";
                    }

                    str_DevicesInfo = str_DevicesInfo.Replace("\r\n", "").Trim();
                    foreach (string serialnumber in udiskinfo.GetAllSerialNumbers())
                    {
                        // Remove(0, 2) drops the drive letter and colon, such as "E:", that
                        // UDiskInfo puts first, so the license depends on the volume serial,
                        // device serial and size, not on the letter Windows assigns.
                        EncryptInfo = EncryptDES(serialnumber.Remove(0, 2), "");
                        // An exact, case-sensitive match against Base64 output under the default
                        // key, so DevicesInfo.ini must hold EncryptDES of that shortened
                        // identifier.
                        if (EncryptInfo == str_DevicesInfo)
                        {
                            IsOK = true;
                            break;
                        }
                    }
                }
                else//.ini无设备验证
                {
                    // With no device check, EncryptInfo stays "" and C below is the salted digest
                    // of an empty string.
                    IsOK = true;
                }

                if (!IsOK)
                {
                    message = "设备验证失败";
                    return "";
                }
                //MD5加密
                string userPlaintext = File.ReadAllText(LicensePath + @"\UserInfo.xml");
                string functionPlaintext = File.ReadAllText(LicensePath + @"\FunctionInfo.xml");
                // Both digests use the file text as read, line endings included, so any text
                // change in either XML file changes the final string.
                string A = Security.GetMD5Default(userPlaintext);
                string B = Security.GetMD5Default(functionPlaintext);
                string C = Security.GetMD5Default(EncryptInfo);
                // Order matters: D combines user and device digests, then Plaintext combines D
                // with the function digest; swapping operands gives a string the signature will
                // not match.
                string D = Security.GetMD5Default(A + C);
                string Plaintext = Security.GetMD5Default(D + B);
                message = "";
                return Plaintext;
            }
            catch (Exception err)
            {
                message = err.Message;
                return "";
            }
        }
        /// <summary>
        /// 验证DevicesInfo.ini中的USB驱动信息是否与当前插入的U盘相符
        /// </summary>
        /// <param name="LicensePath">License文件路径</param>
        /// <returns>合法：True 不合法：False</returns>
        public static bool VerifyUSBdriveInfo(string LicensePath)
        {
            //设备验证
            string str_DevicesInfo = File.ReadAllText(LicensePath + @"\DevicesInfo.ini");//整个DevicesInfo.ini文件
            string EncryptInfo = "";
            // Unlike GetPlaintext, a blank DevicesInfo.ini gives false here, and a missing file
            // throws to the caller because there is no catch.
            if (str_DevicesInfo.Replace("\r\n", "").Trim() != "")
            {
                UDiskInfo udiskinfo = new UDiskInfo();
                udiskinfo.ReadAllSerialNumber();
                if (udiskinfo.GetAllSerialNumbers().Count == 0)
                {
                    return false;
                }

                str_DevicesInfo = str_DevicesInfo.Replace("\r\n", "").Trim();
                foreach (string serialnumber in udiskinfo.GetAllSerialNumbers())
                {
                    // Same transform as GetPlaintext, so a device that passes there also passes
                    // here.
                    EncryptInfo = EncryptDES(serialnumber.Remove(0, 2), "");
                    if (EncryptInfo == str_DevicesInfo)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// 获取数字签名
        /// </summary>
        /// <param name="LicensePath">License文件路径</param>
        /// <returns>签名字符串</returns>
        private static string GetSignCode(string LicensePath)
        {
            // Returned untrimmed; a trailing newline still decodes because
            // Convert.FromBase64String ignores whitespace.
            string signCode = File.ReadAllText(LicensePath + @"\Authorization.tl");
            return signCode;
        }
        #endregion
        /// <summary>
        /// 获取授权功能
        /// </summary>
        /// <param name="LicensePath"> 授权文件路径</param>
        /// <returns>授权功能string</returns>
        public static string GetFunction(string LicensePath)
        {
            XMLSecurity xmlsecurity = new XMLSecurity();
            // Returns the decrypted XML without writing it back, while GetPlaintext hashes this
            // file's stored text.
            string FunctionStr = xmlsecurity.GetDcryption(LicensePath + @"\FunctionInfo.xml");
            return FunctionStr;
        }
    }
}
