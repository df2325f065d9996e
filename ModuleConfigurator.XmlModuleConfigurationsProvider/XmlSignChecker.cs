/*
 * Checks an XML file's signature against an RSA public key supplied as an XML key string. The
 * result is true only when the document holds exactly one Signature element and SignedXml
 * validates it with that key. Every exception is logged and reported as false, whether it comes
 * from a malformed key, an unreadable or malformed file, or a malformed signature, so callers
 * always get a plain yes or no.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using NLog;
using ModuleConfigurator.XmlModuleConfigurationsProvider.Properties;

namespace ModuleConfigurator.XmlModuleConfigurationsProvider
{
    /// <summary>
    /// XML сигнатур проверщик.
    /// </summary>
    public static class XmlSignChecker
    {
        /// <summary>
        /// Объект логгер.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Check xml sign.
        /// </summary>
        /// <param name="publicKey">Публичный ключ</param>
        /// <param name="fileName">XML file name</param>
        /// <returns>Проверка успешна или нет</returns>
        [Localizable(true)]
        public static bool CheckXmlSign(string publicKey, string fileName)
        {
            try
            {
                var sw = Stopwatch.StartNew();                
                var rsa = new RSACryptoServiceProvider();
                // The key string must be an RSAKeyValue element with Modulus and Exponent. A
                // malformed string throws and ends in the catch below.
                rsa.FromXmlString(publicKey);

                // Whitespace is part of the signed content, so dropping it would change the digest
                // and reject correctly signed files. A null resolver stops Load from fetching
                // external resources.
                var xmlDoc = new XmlDocument
                {
                    PreserveWhitespace = true,
                    XmlResolver = null
                };
                
                xmlDoc.Load(fileName);
                var signedXml = new SignedXml(xmlDoc);
                var nodeList = xmlDoc.GetElementsByTagName("Signature");
                // A file with no Signature element fails without logging the check time.
                if (nodeList.Count <= 0)
                {
                    return false;
                }

                // Two or more Signature elements are refused outright rather than checking one of
                // them.
                if (nodeList.Count >= 2)
                {
                    return false;
                }

                signedXml.LoadXml((XmlElement)nodeList[0]);
                // The signature is verified only against the supplied key, not a key carried
                // inside the file.
                var ret = signedXml.CheckSignature(rsa);
                sw.Stop();
                // The format string takes the file name as {0} and the elapsed time as {1}.
                Logger.Debug(string.Format(Resources.CheckSignature, fileName, sw.Elapsed));
                return ret;
            }
            catch (Exception ex)
            {
                // The exception is logged and the check counts as failed.
                Logger.Error(ex);
                return false;
            }
        }
    }
}
