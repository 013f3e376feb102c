/*
 * Encrypts or decrypts one element of an XML file using the XML Encryption format and an AES
 * (Rijndael) key built from a fixed string. fileEncryption replaces the first element with the
 * given tag by an EncryptedData element and saves over the file. fileDcryption and GetDcryption
 * replace the first EncryptedData element with its plaintext; the first saves to disk, and the
 * second returns the document's XML. Each public method builds its own key object and clears it
 * after use.
 */
using System;
using System.Text;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Xml;
namespace Draronia.Legalization
{
    public class XMLSecurity
    {
        /// <summary>
        /// UTF-16 gives 2 bytes per character, so a 16-character string yields a 32-byte key, which
        /// Encrypt labels as AES-256.
        /// </summary>
        private byte[] byteKey = System.Text.Encoding.Unicode.GetBytes("XML_KEY_PLACEHDR");
        /// <summary>
        /// 加密XML文件
        /// </summary>
        /// <param name="Doc">XML文档</param>
        /// <param name="ElementName">要加密元素名</param>
        /// <param name="Key">密钥</param>
        private void Encrypt(XmlDocument Doc, string ElementName, SymmetricAlgorithm Key)
        {
            // Only the first matching element is encrypted; if none exists the cast gives null and
            // EncryptData throws.
            XmlElement ElementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;
            EncryptedXml eXml = new EncryptedXml();
            // false encrypts the whole element, tags included, which matches the XmlEncElementUrl
            // type and the false passed to ReplaceElement.
            byte[] EncryptedElement = eXml.EncryptData(ElementToEncrypt, Key, false);
            EncryptedData edElement = new EncryptedData();
            edElement.Type = EncryptedXml.XmlEncElementUrl;
            string encryptionMethod = null;

            if (Key is TripleDES)
            {
                encryptionMethod = EncryptedXml.XmlEncTripleDESUrl;
            }
            else if (Key is DES)
            {
                encryptionMethod = EncryptedXml.XmlEncDESUrl;
            }
            // RijndaelManaged, the one algorithm the public methods pass, takes this branch; a key
            // size other than 128, 192 or 256 leaves encryptionMethod null.
            if (Key is Rijndael)
            {
                switch (Key.KeySize)
                {
                    case 128:
                        encryptionMethod = EncryptedXml.XmlEncAES128Url;
                        break;
                    case 192:
                        encryptionMethod = EncryptedXml.XmlEncAES192Url;
                        break;
                    case 256:
                        encryptionMethod = EncryptedXml.XmlEncAES256Url;
                        break;
                }
            }

            edElement.EncryptionMethod = new EncryptionMethod(encryptionMethod);
            edElement.CipherData.CipherValue = EncryptedElement;
            EncryptedXml.ReplaceElement(ElementToEncrypt, edElement, false);
        }
        /// <summary>
        /// 解密XML文件
        /// </summary>
        /// <param name="Doc">XML文档</param>
        /// <param name="Alg">密钥</param>
        private void Decrypt(XmlDocument Doc, SymmetricAlgorithm Alg)
        {
            // Only the first EncryptedData element is decrypted; if there is none, LoadXml
            // receives null and throws.
            XmlElement EncryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;
            EncryptedData edElement = new EncryptedData();
            edElement.LoadXml((XmlElement)EncryptedElement);
            EncryptedXml exml = new EncryptedXml();
            // EncryptData stores the IV at the front of the cipher value and DecryptData reads it
            // from there, so only the key has to match.
            byte[] rgbOutput = exml.DecryptData(edElement, Alg);
            exml.ReplaceData(EncryptedElement, rgbOutput);
        }
        /// <summary>
        /// 对XML文件中的指定元素进行加密，并保存回原文件
        /// </summary>
        public void fileEncryption(string savePath, string ElementName)
        {
            RijndaelManaged Key = new RijndaelManaged();//定义密钥
            Key.Key = byteKey;
            XmlDocument Doc = new XmlDocument();
            Doc.PreserveWhitespace = true;
            Doc.Load(savePath);
            Encrypt(Doc, ElementName, Key);
            if (Key != null)
            {
                Key.Clear();
            }
            // Overwrites the source file; PreserveWhitespace keeps the document's whitespace as it
            // was loaded.
            Doc.Save(savePath);
        }
        /// <summary>
        /// 文档解密
        /// </summary>
        public void fileDcryption(string savePath)
        {
            RijndaelManaged Key = new RijndaelManaged();
            Key.Key = byteKey;
            XmlDocument Doc = new XmlDocument();
            Doc.PreserveWhitespace = true;
            Doc.Load(savePath);
            Decrypt(Doc, Key);
            if (Key != null)
            {
                Key.Clear();
            }
            Doc.Save(savePath);
        }
        public string GetDcryption(string savePath)
        {
            RijndaelManaged Key = new RijndaelManaged();
            Key.Key = byteKey;
            XmlDocument Doc = new XmlDocument();
            Doc.PreserveWhitespace = true;
            Doc.Load(savePath);
            Decrypt(Doc, Key);
            if (Key != null)
            {
                Key.Clear();
            }
            // The file on disk stays encrypted; only the returned string holds plaintext.
            return Doc.OuterXml;
        }
    }
}
