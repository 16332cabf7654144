using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SecureClientCore
{
  internal class CryptoProvider : ICryptoProvider
  {
    public string ComputeHmacSha1(string data, string key)
    {
      var keyByte = Encoding.UTF8.GetBytes(key);
      byte[] msg = Convert.FromBase64String(data);
      byte[] hash = null;

      using (var hmac = new HMACSHA1(keyByte))
      {
        hash = hmac.ComputeHash(msg);
      }

      return Convert.ToBase64String(hash);
    }

    private string GetHashAlgoForDigest(string hashAlgo)
    {
      string algo = "";
      switch (hashAlgo)
      {
        case "SHA1":
          algo = "http://www.w3.org/2000/09/xmldsig#sha1";
          break;
        case "SHA2-256":
          algo = "http://www.w3.org/2001/04/xmlenc#sha256";
          break;
        default:
          algo = "http://www.w3.org/2001/04/xmlenc#sha256";
          break;

      }
      return algo;
    }

    private string GetHashAlgoForSignature(string hashAlgo)
    {
      string algo = "";
      switch (hashAlgo)
      {
        case "SHA1":
          algo = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
          break;
        case "SHA2-256":
          algo = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
          break;
        default:
          algo = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
          break;

      }
      return algo;
    }

    public XmlDocument SignXML(XmlDocument inputXml, X509Certificate2 certificate, string hashAlgo)
    {
      SignedXml signedXml = new SignedXml(inputXml);

      // Set the key used for signing
      if (certificate.HasPrivateKey)
      {
        signedXml.SigningKey = certificate.GetRSAPrivateKey();

        // Supports SHA256 and SHA1
        Reference reference = new Reference();
        reference.Uri = "";
        reference.DigestMethod = GetHashAlgoForDigest(hashAlgo);

        XmlDsigEnvelopedSignatureTransform envelopedSignature = new XmlDsigEnvelopedSignatureTransform(true);
        reference.AddTransform(envelopedSignature);

        // Add the reference to be signed
        signedXml.AddReference(reference);

        signedXml.SignedInfo.SignatureMethod = GetHashAlgoForSignature(hashAlgo);

        // Use the inclusive canonicalization with comments
        signedXml.SignedInfo.CanonicalizationMethod = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";


        // Compute the signature before adding KeyInfo, according to the specifications of XMLDSIG
        // Compute the signature. Must be done before adding KeyInfo
        signedXml.ComputeSignature();

        // Generate the KeyInfo section
        KeyInfo keyInfo = new KeyInfo();
        KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data(certificate);

        // Remove all unnecessary stuff from the the issuer name
        string issuer = certificate.IssuerName.Name;
        issuer = issuer.Substring(issuer.IndexOf("CN=") + 3);
        issuer = issuer.Split(',')[0];

        // Add the issuer name and serial of the certificate used for signing in the KeyInfo
        keyInfoX509Data.AddIssuerSerial(issuer, certificate.SerialNumber);

        // Add the KeyInfo in the signature command
        keyInfo.AddClause(keyInfoX509Data);
        signedXml.KeyInfo = keyInfo;

        // Add the signed XML and the signature at the right place in the XML
        XmlElement xmlDigitalSignature = signedXml.GetXml();
        XmlDocument doc = xmlDigitalSignature.OwnerDocument;
        doc.DocumentElement.AppendChild(xmlDigitalSignature);

        // Return the signed XML as a result
        return doc;

      }
      Log.WriteError("Certificate provided to SignXML has no private key");
      return null;
    }
  }
}
