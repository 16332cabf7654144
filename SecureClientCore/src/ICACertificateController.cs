using System.Security.Cryptography.X509Certificates;

namespace SecureClientCore
{
  public interface ICACertificateController
  {
    // Success when every CA certificate is in the store; Data holds the missing ones
    ResultObject CheckCACertificatesArePresent();
    ResultObject StoreCACertificates(X509Certificate2Collection certs);
  }
}
