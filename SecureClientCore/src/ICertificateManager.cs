/*
 * Certificate operations the controllers rely on: key generation and disposal, CSR creation,
 * reading the certificate from the service reply, and finding or saving certificates, with Root
 * and My naming the trusted and personal stores.
 */
using System.Security.Cryptography.X509Certificates;

namespace SecureClientCore
{
  public interface ICertificateManager
  {
    public const string USER_TRUSTED_STORE_NAME = "Root";
    public const string USER_PERSONAL_STORE_NAME = "My";

    bool SetKeyParameters(string keySize, string hashAlgo);
    void GenerateKeyPair();
    void DiscardKeys();
    string GenerateCSRRequestString(string serialNumber, string signerName, string countryCode);
    /// <summary>
    /// SendAndSave casts Data to string when this succeeds.
    /// </summary>
    ResultObject GetCertificateFromSOAPReply(string soapReply);
    X509Certificate2 CreateFullCertificate(string publicCerDER);
    X509Certificate2 FindCertificateInDefaultStore(string userId);
    bool IsCertificateInStore(X509Certificate2 requestedCert, string storeName);
    ResultObject SaveToFile(X509Certificate2 certificate, string path, string certificatePin);
    ResultObject SaveToDefaultStore(X509Certificate2 certificate);
    ResultObject SaveToStore(X509Certificate2 certificate, string storeName);
  }
}
