/*
 * HMAC-SHA1 and XML signing; callers read a null SignXML result as no private key.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SecureClientCore
{
  public interface ICryptoProvider
  {
    string ComputeHmacSha1(string data, string key);
    XmlDocument SignXML(XmlDocument inputXml, X509Certificate2 certificate, string hashAlgo);
  }
}
