/*
 * Keeps a fixed set of CA certificates, loaded from four embedded PEM resources, and checks or
 * installs them in a named certificate store through a CertificateManager. The constructor fills
 * CACerts and sets StoreName to the user trusted store. CheckCACertificatesArePresent returns the
 * certificates missing from that store in its result Data, and callers can pass that collection to
 * StoreCACertificates. Both methods use whatever StoreName holds at call time.
 */
using System.Security.Cryptography.X509Certificates;

namespace SecureClientCore
{
  public class CACertificateController : ICACertificateController
  {

    private ICertificateManager certMngr;

    public X509Certificate2Collection CACerts { get; }

    public string StoreName { get; set; }

    public CACertificateController()
    {
      CACerts = new X509Certificate2Collection();
      CACerts.ImportFromPem(Properties.Resources.Miderel_Prod_Corporate_CA_01);
      CACerts.ImportFromPem(Properties.Resources.Miderel_Prod_Corporate_CA_04);
      CACerts.ImportFromPem(Properties.Resources.Miderel_Test_Corporate_CA_03);
      CACerts.ImportFromPem(Properties.Resources.Miderel_Test_Corporate_CA_04);

      certMngr = new CertificateManager();
      StoreName = ICertificateManager.USER_TRUSTED_STORE_NAME;
    }

    public ResultObject CheckCACertificatesArePresent()
    {
      ResultObject result = new ResultObject(true);
      X509Certificate2Collection missingCerts = new X509Certificate2Collection();

      foreach (X509Certificate2 cert in CACerts)
      {
        if (!certMngr.IsCertificateInStore(cert, StoreName))
        {
          missingCerts.Add(cert);
          result.Success = false;
        }
      }
      // Data is set even on success, so callers always get a collection, which is empty when every
      // certificate was found.
      result.Data = missingCerts;

      if (missingCerts.Count > 0)
      {
        Log.WriteInfo("Following certificates not found in " + StoreName);
        foreach (X509Certificate2 cert in missingCerts)
        {
          Log.WriteInfo("  *  " + cert.Thumbprint);
        }
      }

      return result;
    }

    /// <summary>
    /// Returns failure at the first certificate the store rejects, and certificates saved before it
    /// stay in the store. An empty collection returns success.
    /// </summary>
    public ResultObject StoreCACertificates(X509Certificate2Collection certs)
    {
      foreach (X509Certificate2 cert in certs)
      {
        Log.WriteInfo("Storing certificate " + cert.Thumbprint + " to " + StoreName);
        if (!certMngr.SaveToStore(cert, StoreName).Success)
        {
          return new ResultObject(false);
        }
      }
      return new ResultObject(true);
    }



  }
}
