/*
 * Stand-in for the certificate service, which can't be had here: it answers the client's new
 * certificate and renewal requests on 127.0.0.1 at the port it is given (default 8080), for any
 * path, so the client's Certificate Service Address is e.g.
 * http://127.0.0.1:8080/services/CertificateService. Its users come from users.txt beside it
 * (or the file given second). It issues real certificates, signed with the stand-in
 * "Miderel Test Corporate CA 03" key in ca03-key.pem, and answers:
 *   32 unknown user, no active activation code, a renewal not signed by a certificate of that CA
 *      for a known user, or (with "revoked" in the text) a certificate it has already renewed;
 *   33 a CSR whose CN is not the registered name (the text is the registered name);
 *   34 an HMAC over the CSR that the activation code doesn't reproduce.
 * Renewed certificates are remembered while it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace CertService
{
  public class Program
  {
    public static void Main(string[] args)
    {
      int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
      string usersFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "users.txt");
      StandInCertificateService service = new StandInCertificateService(port, usersFile);
      service.Start();
      Console.WriteLine("Stand-in certificate service listening at " + service.Address);
      Thread.Sleep(Timeout.Infinite);
    }
  }

  public class StandInCertificateService : IDisposable
  {
    private static readonly XNamespace SOAP = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace CER = "http://bxd.fi/CertificateService";
    private static readonly XNamespace BXD = "http://filetransfer.miderel.com/xmldata/";
    private static readonly string CN_OID = "2.5.4.3";
    private static readonly string SERIALNUMBER_OID = "2.5.4.5";

    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, (string Name, string Code)> users;
    private readonly X509Certificate2 ca;
    private readonly HashSet<string> renewedSerials = new HashSet<string>();

    public string Address { get; }

    public StandInCertificateService(int port, string usersFile)
    {
      Address = "http://127.0.0.1:" + port + "/services/CertificateService";
      listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
      users = File.ReadLines(usersFile)
        .Where(line => line.Trim() != "" && !line.StartsWith("#"))
        .Select(line => line.Split(';'))
        .ToDictionary(f => f[0].Trim(), f => (f[1].Trim(), f[2].Trim()));
      string dir = AppContext.BaseDirectory;
      ca = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "Miderel_Test_Corporate_CA_03.pem"), Path.Combine(dir, "ca03-key.pem"));
    }

    public void Start()
    {
      listener.Start();
      new Thread(() =>
      {
        while (listener.IsListening)
        {
          try { Handle(listener.GetContext()); }
          catch (HttpListenerException) { }
          catch (ObjectDisposedException) { }
        }
      }) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
      listener.Close();
    }

    private void Handle(HttpListenerContext context)
    {
      string reply;
      try
      {
        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
        string appRequest = Encoding.UTF8.GetString(Convert.FromBase64String(XDocument.Parse(body).Descendants(CER + "ApplicationRequest").Single().Value));
        reply = Envelope(new XElement(CER + "CertificateResponse",
          new XElement(CER + "ResponseCode", "00"),
          new XElement(CER + "ApplicationResponse", Convert.ToBase64String(Encoding.UTF8.GetBytes(Process(appRequest))))));
      }
      catch (Exception e)
      {
        context.Response.StatusCode = 500;
        reply = Envelope(new XElement(SOAP + "Fault", new XElement("faultcode", "soapenv:Client"), new XElement("faultstring", e.Message)));
      }
      byte[] bytes = Encoding.UTF8.GetBytes(reply);
      context.Response.ContentType = "text/xml; charset=utf-8";
      context.Response.OutputStream.Write(bytes);
      context.Response.Close();
    }

    // Answers one application request with the inner response document
    private string Process(string appRequest)
    {
      XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
      doc.LoadXml(appRequest);
      string userId = Field(doc, "CustomerId");
      byte[] csr = Convert.FromBase64String(Field(doc, "Content"));
      if (Field(doc, "Command") == "RenewCertificate")
      {
        return Renew(doc, userId, csr);
      }
      if (!users.TryGetValue(userId, out var user) || user.Code == "")
      {
        return Response("32", "Unknown user ID or no active activation code");
      }
      using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(user.Code)))
      {
        if (Convert.ToBase64String(hmac.ComputeHash(csr)) != Field(doc, "HMAC"))
        {
          return Response("34", "Activation code mismatch");
        }
      }
      CertificateRequest request = CertificateRequest.LoadSigningRequest(csr, HashAlgorithmName.SHA256, signerSignaturePadding: RSASignaturePadding.Pkcs1);
      if (NamePart(request.SubjectName, CN_OID) != user.Name)
      {
        return Response("33", user.Name);
      }
      return Issue(request);
    }

    private string Renew(XmlDocument doc, string userId, byte[] csr)
    {
      SignedXml signedXml = new SignedXml(doc);
      signedXml.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
      X509Certificate2 signer = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).First();
      if (!signedXml.CheckSignature(signer, true) || !IssuedByCa(signer)
          || NamePart(signer.SubjectName, SERIALNUMBER_OID) != userId || !users.ContainsKey(userId))
      {
        return Response("32", "Renewal not signed with a valid certificate of the user");
      }
      if (!renewedSerials.Add(signer.SerialNumber))
      {
        return Response("32", "The certificate has been revoked");
      }
      return Issue(CertificateRequest.LoadSigningRequest(csr, HashAlgorithmName.SHA256, signerSignaturePadding: RSASignaturePadding.Pkcs1));
    }

    private bool IssuedByCa(X509Certificate2 certificate)
    {
      using X509Chain chain = new X509Chain();
      chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
      chain.ChainPolicy.CustomTrustStore.Add(ca);
      chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
      return chain.Build(certificate);
    }

    // A certificate for the request's subject and public key, valid for a year
    private string Issue(CertificateRequest request)
    {
      request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
      byte[] serial = RandomNumberGenerator.GetBytes(16);
      serial[0] &= 0x7f;
      using X509Certificate2 issued = request.Create(ca, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1), serial);
      return Response("00", "OK", new XElement(BXD + "Certificate",
        new XElement(BXD + "Name", issued.Subject),
        new XElement(BXD + "Certificate", Convert.ToBase64String(issued.RawData))));
    }

    private static string Field(XmlDocument doc, string name)
    {
      return doc.DocumentElement[name, BXD.NamespaceName]?.InnerText;
    }

    private static string NamePart(X500DistinguishedName name, string oid)
    {
      return name.EnumerateRelativeDistinguishedNames().FirstOrDefault(n => n.GetSingleElementType().Value == oid)?.GetSingleElementValue();
    }

    private static string Response(string code, string text, XElement certificate = null)
    {
      return new XElement(BXD + "CertApplicationResponse", new XAttribute(XNamespace.Xmlns + "bxd", BXD),
        new XElement(BXD + "ResponseCode", code),
        new XElement(BXD + "ResponseText", text),
        certificate).ToString(SaveOptions.DisableFormatting);
    }

    private static string Envelope(XElement body)
    {
      return new XElement(SOAP + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", SOAP), new XAttribute(XNamespace.Xmlns + "cer", CER),
        new XElement(SOAP + "Body", body)).ToString(SaveOptions.DisableFormatting);
    }
  }
}
