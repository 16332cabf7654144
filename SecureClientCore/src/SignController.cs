/*
 * Produces a signed XML copy of a file: the signer's certificate is looked up in the default
 * store, the file is read whole and embedded in base64 with its name by ApplicationRequest.Create,
 * and SignXML signs it with the given hash before it is saved in the output folder. Each failed
 * step ends with a ResultObject carrying a message; file errors are also logged and worded by
 * Utils.ProcessFileException.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace SecureClientCore
{
  // Wraps a file in an application request signed with the signer's certificate
  public class SignController : ISignController
  {
    private ICertificateManager certMngr;
    private ICryptoProvider cryptoProvider;

    public SignController()
    {
      certMngr = new CertificateManager();
      cryptoProvider = new CryptoProvider();
    }

    public ResultObject Sign(string customerId, string signerId, string filePath, string outputFolder, string hashAlgo)
    {
      X509Certificate2 certificate = certMngr.FindCertificateInDefaultStore(signerId);
      if (certificate == null)
      {
        return new ResultObject(false, "No valid certificate was found for Signer ID '" + signerId + "'. Please download a certificate first.");
      }

      byte[] content;
      try
      {
        // The whole file is held in memory, and base64 makes the embedded content about a third
        // larger.
        content = File.ReadAllBytes(filePath);
      }
      catch (Exception e)
      {
        Log.WriteError("Failed to read file to sign: " + filePath);
        return new ResultObject(false, "Failed to read the file: " + Utils.ProcessFileException(e));
      }

      string fileName = Path.GetFileName(filePath);
      XmlDocument request = ApplicationRequest.Create(customerId, ("FileName", fileName), ("Content", Convert.ToBase64String(content)));
      XmlDocument signedRequest = cryptoProvider.SignXML(request, certificate, hashAlgo);
      if (signedRequest == null)
      {
        return new ResultObject(false, "The certificate of Signer ID '" + signerId + "' has no private key.");
      }

      // Example: pay.xml becomes pay.xml.signed.xml in outputFolder, and Save overwrites a file
      // already there under that name.
      string outputPath = Path.Combine(outputFolder, fileName + ".signed.xml");
      try
      {
        signedRequest.Save(outputPath);
      }
      catch (Exception e)
      {
        Log.WriteError("Failed to write signed file: " + outputPath);
        return new ResultObject(false, "Failed to save the signed file: " + Utils.ProcessFileException(e));
      }
      Log.WriteInfo("Signed file written: " + outputPath);
      return new ResultObject(true, "The file was signed and saved as " + outputPath);
    }
  }
}
