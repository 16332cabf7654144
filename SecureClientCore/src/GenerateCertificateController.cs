/*
 * Obtains a user certificate from a SOAP certificate service, either new or as a renewal, and
 * stores it. Both public methods generate a key pair in the shared certificate manager, build a
 * CSR, wrap it with ApplicationRequest.Create and pass it to SendAndSave. A new request is proved
 * by an HMAC keyed with the activation code, and a renewal by an XML signature made with the old
 * certificate. SendAndSave posts through Send, takes the certificate text out of the reply, builds
 * the certificate and saves it to a PFX file or the default store, and DiscardKeys runs after each
 * attempt.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace SecureClientCore
{
  // Requests a new certificate, or renews one, from the certificate service and saves it
  public class GenerateCertificateController : IGenerateCertificateController
  {
    private static readonly string SERVICE_NAMESPACE = "http://bxd.fi/CertificateService";
    /// <summary>
    /// Shared by every instance; Send calls it synchronously, so each request blocks the calling
    /// thread until a reply, an error or the client's timeout.
    /// </summary>
    private static readonly HttpClient httpClient = new HttpClient();

    private ICertificateManager certMngr;
    private ICryptoProvider cryptoProvider;

    public GenerateCertificateController()
    {
      certMngr = new CertificateManager();
      cryptoProvider = new CryptoProvider();
    }

    public ResultObject RequestCertificate(RequestCertParameters parameters)
    {
      // Only new requests check these; a renewal never calls SetKeyParameters, so KeyLength and
      // HashAlgo play no part there.
      if (!certMngr.SetKeyParameters(parameters.KeyLength, parameters.HashAlgo))
      {
        return new ResultObject(false, "Invalid key length '" + parameters.KeyLength + "' or hash algorithm '" + parameters.HashAlgo + "'.");
      }
      try
      {
        // The keys are generated inside the try so that DiscardKeys runs even when sending or
        // saving fails or throws.
        certMngr.GenerateKeyPair();
        string csr = certMngr.GenerateCSRRequestString(parameters.UserId, parameters.CertificateReceiver, parameters.CountryCode);
        // The activation code proves the request: it keys an HMAC over the CSR
        string hmac = cryptoProvider.ComputeHmacSha1(csr, parameters.SMSActivationCode);
        XmlDocument request = ApplicationRequest.Create(parameters.UserId, ("Command", "GetCertificate"), ("Content", csr), ("HMAC", hmac));
        return SendAndSave(request, parameters);
      }
      finally
      {
        certMngr.DiscardKeys();
      }
    }

    public ResultObject RenewCertificate(RequestCertParameters parameters)
    {
      X509Certificate2 oldCertificate = certMngr.FindCertificateInDefaultStore(parameters.UserId);
      if (oldCertificate == null)
      {
        return new ResultObject(false, "No valid certificate was found for User ID '" + parameters.UserId + "'.");
      }
      try
      {
        certMngr.GenerateKeyPair();
        CsrSubject subject = new CsrSubject(oldCertificate.Subject);
        // Serial number, signer name and country come from the old certificate's subject, not from
        // the form, so the renewal keeps the old identity; the signature hash below is fixed at
        // SHA2-256 whatever HashAlgo says.
        string csr = certMngr.GenerateCSRRequestString(subject.SerialNumber, subject.SignerName, subject.CountryCode);
        // A renewal has no activation code: the request is signed with the certificate it replaces
        XmlDocument request = cryptoProvider.SignXML(ApplicationRequest.Create(parameters.UserId, ("Command", "RenewCertificate"), ("Content", csr)), oldCertificate, "SHA2-256");
        // A null from SignXML is reported as a missing private key; the finally block still
        // discards the keys just generated.
        if (request == null)
        {
          return new ResultObject(false, "The certificate found for User ID '" + parameters.UserId + "' has no private key.");
        }
        return SendAndSave(request, parameters);
      }
      finally
      {
        certMngr.DiscardKeys();
      }
    }

    /// <summary>
    /// Stops at the first failed step and returns that result unchanged. The file name is the user
    /// ID plus .pfx, e.g. 2345678.pfx in FilePath, the same name for every download or renewal of
    /// that user.
    /// </summary>
    private ResultObject SendAndSave(XmlDocument request, RequestCertParameters parameters)
    {
      ResultObject result = Send(request, parameters.ServerAddress);
      if (!result.Success)
      {
        return result;
      }
      result = certMngr.GetCertificateFromSOAPReply((string)result.Data);
      if (!result.Success)
      {
        return result;
      }
      X509Certificate2 certificate = certMngr.CreateFullCertificate((string)result.Data);
      if (parameters.SaveToFile)
      {
        return certMngr.SaveToFile(certificate, Path.Combine(parameters.FilePath, parameters.UserId + ".pfx"), parameters.UserPin);
      }
      return certMngr.SaveToDefaultStore(certificate);
    }

    // Posts the request, base64 in a SOAP envelope, and gives back the reply text as Data
    private static ResultObject Send(XmlDocument request, string serverAddress)
    {
      string soap = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:cer=\"" + SERVICE_NAMESPACE + "\">"
                  + "<soapenv:Body><cer:CertificateRequest><cer:ApplicationRequest>"
                  + Convert.ToBase64String(Encoding.UTF8.GetBytes(request.OuterXml))
                  + "</cer:ApplicationRequest></cer:CertificateRequest></soapenv:Body></soapenv:Envelope>";
      try
      {
        using HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, serverAddress);
        message.Content = new StringContent(soap, Encoding.UTF8, "text/xml");
        message.Headers.Add("SOAPAction", "\"\"");
        using HttpResponseMessage response = httpClient.Send(message);
        // A SOAP fault comes with status 500 and is reported from the reply itself
        if (!response.IsSuccessStatusCode && response.StatusCode != HttpStatusCode.InternalServerError)
        {
          // Other error statuses, such as 404 for a wrong path, end here without the body being
          // read.
          return new ResultObject(false, "The certificate service answered " + (int)response.StatusCode + " " + response.ReasonPhrase + ". Please check Certificate Service Address in Configuration.");
        }
        using StreamReader reader = new StreamReader(response.Content.ReadAsStream());
        // Success here only means a reply arrived; a fault or refusal inside it is judged by
        // GetCertificateFromSOAPReply.
        return new ResultObject(true) { Data = reader.ReadToEnd() };
      }
      catch (Exception e)
      {
        // Bad addresses, refused connections and timeouts all end here, so no exception from the
        // exchange reaches the caller.
        Log.WriteError("Certificate service request failed: " + e.Message);
        return new ResultObject(false, "The certificate service could not be reached (" + e.Message + "). Please check Certificate Service Address in Configuration.");
      }
    }
  }
}
