/*
 * Manages RSA key pairs, certificate signing requests and X509 certificate stores for the client.
 * GenerateKeyPair creates a key held in generatedKeyPair, and GenerateCSRRequestString signs a
 * PKCS#10 request with it using the hash chosen by SetKeyParameters. After
 * GetCertificateFromSOAPReply extracts the issued certificate, CreateFullCertificate joins it with
 * that same private key, and SaveToFile or SaveToStore persists the result. The find, check and
 * remove methods walk stores through IterateCertificateStore, matching by issuer, subject serial
 * number or thumbprint.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace SecureClientCore
{
  internal class CertificateManager : ICertificateManager
  {

    /// <summary>
    /// Issuer common names accepted by FindCertificateInStore; CheckCertificateIssuer looks for
    /// each one as a substring of the full issuer name.
    /// </summary>
    private static string[] MIDEREL_ISSUER_NAMES = new string[]
    {
      "CN=Miderel Service CA 01",
      "CN=neXus System CA Miderel 2015 GI",
      "CN=Miderel CA for servercertificates 02",
      "CN=Miderel Corporate CA 01",
      "CN=Miderel Corporate CA 04",
      "CN=Miderel Corporate Server CA 01",
      "CN=Miderel Ticket CA 01",
      "CN=Miderel Ticket CA 02",
      "CN=Miderel Trusted Services CA",
      "CN=Miderel Webservices CA 03",
      "CN=Miderel Webservices CA 05",
      "CN=Temp Certificate Intermediate CA 01",
      "CN=Miderel TEST CBA CA 01",
      "CN=Miderel Test Client CA 03",
      "CN=Miderel Test Corporate CA 03",
      "CN=Miderel TEST Corporate CA 04",
      "CN=Miderel Test Secure Server CA 03",
      "CN=Miderel Test Server CA 03",
      "CN=Miderel TEST Service CA 01",
      "CN=Test Temp Certificate Intermediate CA 01",
      "CN=Miderel Test Ticket CA 03",
      "CN=Miderel Test Ticket CA 04",
      "CN=Miderel Test Ticket CA 05",
      "CN=Miderel Test Trusted Services CA 03",
      "CN=Miderel Test Webservices CA 03",
      "CN=Miderel Test Webservices CA 04"
    };
    /// <summary>
    /// SaveToDefaultStore writes to this store, while the default find, check and remove methods
    /// search CERTIFICATE_STORE_NAMES; both name the user personal store.
    /// </summary>
    private static string MIDEREL_STORE_NAME = ICertificateManager.USER_PERSONAL_STORE_NAME;
    private static string[] CERTIFICATE_STORE_NAMES = new string[] { ICertificateManager.USER_PERSONAL_STORE_NAME };

    private static string DEFAULT_CSP_NAME = "Microsoft Enhanced RSA and AES Cryptographic Provider"; // PROV_RSA_AES

    /// <summary>
    /// Provider type passed together with DEFAULT_CSP_NAME whenever a CspParameters is built for a
    /// new key container.
    /// </summary>
    private static int DEFAULT_CSP_TYPE = 24;

    /// <summary>
    /// Container names are this prefix plus DateTime.Now.Ticks, so each generated key gets a
    /// container distinct from earlier ones.
    /// </summary>
    private static string KEY_CONTAINER_NAME_PREFIX = "NSC_KeyContainer_";

    private static readonly int DEFAULT_KEY_SIZE = 2048;
    private static readonly HashAlgorithmName DEFAULT_HASH_ALGO = HashAlgorithmName.SHA256;

    /// <summary>
    /// Key size and hash used for new keys and CSRs; they start at 2048 and SHA-256 and change only
    /// through SetKeyParameters.
    /// </summary>
    private int KeySize = DEFAULT_KEY_SIZE;
    private HashAlgorithmName HashAlgo = DEFAULT_HASH_ALGO;

    /// <summary>
    /// Key pair shared by GenerateKeyPair, the GenerateCSRRequestString overload without a key
    /// argument, and CreateFullCertificate; null before the first generation and after DiscardKeys.
    /// </summary>
    private RSACryptoServiceProvider generatedKeyPair;

    // Set our key parameter properties, such as key size and the hashing algorithm
    public bool SetKeyParameters(string keySize, string hashAlgo)
    {
      // Both inputs are checked before anything is assigned, so one bad value leaves KeySize and
      // HashAlgo unchanged. For example, ("2048", "SHA1") sets 2048 and SHA-1 and returns true,
      // while ("4096", "SHA1") returns false and keeps the previous pair.
      bool validValues = true;
      int k = 0;
      HashAlgorithmName h = HashAlgorithmName.SHA256;

      switch (keySize)
      {
        case "1024":
          k = 1024;
          break;
        case "2048":
          k = 2048;
          break;
        default:
          validValues = false;
          break;
      }

      switch (hashAlgo)
      {
        case "SHA1":
          h = HashAlgorithmName.SHA1;
          break;
        case "SHA2-256":
          h = HashAlgorithmName.SHA256;
          break;
        default:
          validValues = false;
          break;
      }

      if(validValues)
      {
        KeySize = k;
        HashAlgo = h;
      }

      return validValues;
    }

    /// <summary>
    /// Creates a key of DEFAULT_KEY_SIZE in a container named with the prefix, "TEST_" and the
    /// current ticks. It ignores KeySize, keeps no reference to the key and leaves generatedKeyPair
    /// untouched.
    /// </summary>
    public void GenerateAndStoreTest()
    {
      CspParameters csp = new CspParameters(DEFAULT_CSP_TYPE, DEFAULT_CSP_NAME);
      csp.KeyContainerName = KEY_CONTAINER_NAME_PREFIX + "TEST_" + DateTime.Now.Ticks.ToString();

      new RSACryptoServiceProvider(DEFAULT_KEY_SIZE, csp);
    }

    /// <summary>
    /// Callback for IterateCertificateStore: returning true ends the entire walk, and returning
    /// false moves on to the next certificate.
    /// </summary>
    private delegate bool ProcessCertificate(X509Certificate2 certificate, X509Store store);

    public void GenerateKeyPair()
    {
      // Releases any earlier provider through Clear before the field is replaced with the new key.
      DiscardKeys();

      // Generate a unique name so the new key pair does not overwirte the old one
      CspParameters csp = new CspParameters(DEFAULT_CSP_TYPE, DEFAULT_CSP_NAME);
      csp.KeyContainerName = KEY_CONTAINER_NAME_PREFIX + DateTime.Now.Ticks.ToString();

      // CspParameters and the key container info need Windows CAPI; elsewhere the key has no container
      generatedKeyPair = OperatingSystem.IsWindows() ? new RSACryptoServiceProvider(KeySize, csp) : new RSACryptoServiceProvider(KeySize);
      Log.WriteInfo("New keys generated");
      Log.WriteInfo("Generated key pair info:");
      if (OperatingSystem.IsWindows()) Log.WriteInfo(generatedKeyPair.CspKeyContainerInfo.ProviderName + " - " + generatedKeyPair.CspKeyContainerInfo.KeyContainerName);
    }

    public void DiscardKeys()
    {
      // Does nothing when no key is held, so it can be called more than once.
      if (generatedKeyPair != null)
      {
        generatedKeyPair.Clear();
        generatedKeyPair = null;
        Log.WriteInfo("Keys discarded");
      }
    }

    /// <summary>
    /// publicCerDER is the base64 DER text returned as Data by GetCertificateFromSOAPReply.
    /// CopyWithPrivateKey binds it to generatedKeyPair, so the key that signed the CSR must still
    /// be held, with no GenerateKeyPair or DiscardKeys call in between, and its public key must
    /// match the certificate.
    /// </summary>
    public X509Certificate2 CreateFullCertificate(string publicCerDER)
    {
      X509Certificate2 publicCert = new X509Certificate2(Convert.FromBase64String(publicCerDER));
      Log.WriteInfo("CreateFullCertificate key info:");
      if (OperatingSystem.IsWindows()) Log.WriteInfo(generatedKeyPair.CspKeyContainerInfo.ProviderName + " - " + generatedKeyPair.CspKeyContainerInfo.KeyContainerName);
      return publicCert.CopyWithPrivateKey(generatedKeyPair);
    }

    /// <summary>
    /// Returns false instead of throwing when the subject has no CN= value, leaving FriendlyName
    /// unchanged; SaveToFile and SaveToStore ignore this result.
    /// </summary>
    public bool SetCertificateFriendlyNameToCn(X509Certificate2 certificate)
    {
      try
      {
        Log.Write(LogLevel.Info, "Friendly Name: Using the Common Name from the Subject '" + certificate.Subject + "'");

        // Extract the common name, and return it as the description, or blank if this fails
        string commonName = CsrSubject.GetFlagValue(certificate.Subject, CsrSubject.NAME_FLAG);
        Log.Write(LogLevel.Info, "Friendly Name: '" + commonName + "'");
        certificate.FriendlyName = commonName;
      }
      catch (Exception e)
      {
        Log.WriteError("Failed to get the certificate CN for the purpose of setting the Friendly Name");
        Log.WriteError(e.Message);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Visits every StoreLocation value and, within each location, every named store. The default
    /// flags open only stores that already exist, and a store that fails to open with
    /// CryptographicException is skipped. A callback returning true closes the store and ends the
    /// whole walk across all locations, not just the current store.
    /// </summary>
    private static void IterateCertificateStore(string[] storeNames, ProcessCertificate processFunction, OpenFlags flags = OpenFlags.OpenExistingOnly)
    {

      foreach (StoreLocation location in Enum.GetValues<StoreLocation>())
      {
        foreach (string storeName in storeNames)
        {
          using X509Store store = new X509Store(storeName, location);
          try
          {
            store.Open(flags);
            foreach (var certificate in store.Certificates)
            {

              // Run the process function over the certificate
              // If the function returns true, stop looking for a certificate
              if (processFunction(certificate, store)) { store.Close(); return; }
            }
            store.Close();
          }
          catch (CryptographicException)
          {
            // If we cannot access one of the certificate stores, move on to the next store
            continue;
          }
        }
      }
    }

    /// <summary>
    /// Searches CERTIFICATE_STORE_NAMES, that is the personal store, in every store location.
    /// </summary>
    public X509Certificate2 FindCertificateInDefaultStore(string userId)
    {
      return FindCertificateInStore(userId, CERTIFICATE_STORE_NAMES);
    }

    public X509Certificate2 FindCertificateInStore(string userId, string storeName)
    {
      string[] storeNames = new string[] { storeName };
      return FindCertificateInStore(userId, storeNames);
    }

    /// <summary>
    /// Returns the currently valid certificate with the latest NotBefore whose issuer is in the
    /// accepted list and whose subject SERIALNUMBER equals userId, or null if none qualifies. The
    /// callback always returns false, so every store is searched.
    /// </summary>
    public X509Certificate2 FindCertificateInStore(string userId, string[] storeNames)
    {
      X509Certificate2 result = null;

      // Local method to run on each certificate we find on the machine
      IterateCertificateStore(storeNames, (X509Certificate2 certificate, X509Store store) =>
      {

        // Check the issuer name
        if (CheckCertificateIssuer(certificate.IssuerName.Name))
        {

          // Check the user id
          if (CheckCertificateUserId(certificate, userId))
          {


            // Check that it is currently valid
            if (certificate.NotAfter > DateTime.Now && certificate.NotBefore < DateTime.Now)
            {

              // Save the newest certificate
              if (result == null || certificate.NotBefore > result.NotBefore)
              {
                // A later NotBefore replaces the current pick, so of two matches starting at 09:00
                // and 10:00 the 10:00 one wins; with equal NotBefore the first one found is kept.
                result = certificate;
              }
            }
          }
        }

        // Keep looking for a certificate
        return false;

      });

      return result;
    }

    /// <summary>
    /// True when any listed name occurs anywhere in the issuer name, so components such as O= or C=
    /// around the CN do not matter. The match is case-sensitive.
    /// </summary>
    private static bool CheckCertificateIssuer(string issuerName)
    {
      foreach (string issuer in MIDEREL_ISSUER_NAMES)
      {
        if (issuerName.Contains(issuer)) { return true; }
      }
      return false;
    }

    /// <summary>
    /// Compares the subject's SERIALNUMBER= value with userId by exact ordinal string equality.
    /// </summary>
    private static bool CheckCertificateUserId(X509Certificate2 certificate, string userId)
    {
      return CsrSubject.GetFlagValue(certificate.Subject, CsrSubject.SERIAL_FLAG) == userId;
    }

    public bool IsCertificateInDefaultStore(X509Certificate2 requestedCert)
    {
      return IsCertificateInStore(requestedCert, CERTIFICATE_STORE_NAMES);
    }

    public bool IsCertificateInStore(X509Certificate2 requestedCert, string storeName)
    {
      string[] storeNames = new string[] { storeName };
      return IsCertificateInStore(requestedCert, storeNames);
    }

    /// <summary>
    /// Matches by thumbprint only and stops at the first hit; the result stays false when no store
    /// that could be opened holds the certificate.
    /// </summary>
    public bool IsCertificateInStore(X509Certificate2 requestedCert, string[] storeNames)
    {
      bool result = false;

      // Local method to run on each certificate we find on the machine
      IterateCertificateStore(storeNames, (X509Certificate2 certificate, X509Store store) =>
      {
        if (certificate.Thumbprint == requestedCert.Thumbprint)
        {
          result = true;
          return true;
        }
        return false;
      });

      return result;
    }

    // Used to solve the problem with the SHA1 hash algo
    private sealed class RSASha1Pkcs1SignatureGenerator : X509SignatureGenerator
    {
      /// <summary>
      /// Generator created by CreateForRSA with PKCS#1 padding. Signing and the public key are
      /// delegated to it, and only the algorithm identifier is supplied by this class.
      /// </summary>
      private readonly X509SignatureGenerator _realRsaGenerator;

      internal RSASha1Pkcs1SignatureGenerator(RSA rsa)
      {
        // Build a logical clone of the RSA generator that
        // existed before. But we want to choose its padding.
        _realRsaGenerator = CreateForRSA(rsa, RSASignaturePadding.Pkcs1);
      }

      protected override PublicKey BuildPublicKey()
      {
        // This is never called (it's an internal detail)
        return _realRsaGenerator.PublicKey;
      }

      /// <summary>
      /// Answers only for SHA-1; any other hash throws InvalidOperationException, so this generator
      /// must be paired with a SHA-1 request.
      /// </summary>
      public override byte[] GetSignatureAlgorithmIdentifier(
        HashAlgorithmName hashAlgorithm)
      {
        if (hashAlgorithm == HashAlgorithmName.SHA1)
        {
          // The SHA1 identifier is 1.2.840.113549.1.1.5
          // and RFC 3279 § 2.2.1 says that the
          // value of the Parameters block should be NULL
          // (in DER, 0x05 0x00)
          return new byte[]
          {
            // SEQUENCE (OID, NULL)
            0x30,
            0x0D,
            0x06,
            0x09,

            // OID 1.2.840.113549.1.1.5
            0x2A,
            0x86,
            0x48,
            0x86,
            0xF7,
            0x0D,
            0x01,
            0x01,
            0x05,

            // NULL
            0x05,
            0x00
          };
        }
        throw new InvalidOperationException();
      }

      public override byte[] SignData(
        byte[] data,
        HashAlgorithmName hashAlgorithm)
      {
        // If this was called on us that means our identifier just passed
        // back from GetSignatureAlgorithmIdentifier was processed.
        return _realRsaGenerator.SignData(data, hashAlgorithm);
      }
    }

    /// <summary>
    /// Builds a PKCS#10 request for subjectName with keyPair's public key, signs it and returns the
    /// DER bytes as base64. For SHA-1 the request is signed through RSASha1Pkcs1SignatureGenerator,
    /// which supplies the algorithm identifier. Other hashes use the signing built into
    /// CertificateRequest with the given padding.
    /// </summary>
    public string GenerateCSRRequestString(
      string subjectName,         //"C=FI, CN=JS1234, SERIALNUMBER=987654"),
      HashAlgorithmName hashAlgo, //HashAlgorithmName.SHA256
      RSASignaturePadding padding,//RSASignaturePadding.Pkcs1),
      RSACryptoServiceProvider keyPair)
    {

      CertificateRequest cr = new CertificateRequest(subjectName, keyPair, hashAlgo, padding);

      byte[] pkcs10 = null;

      // The solution considers the case where we need to decide between SHA256
      // and SHA1 based on the hash algorithm named in the certificate request.
      // https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509signaturegenerator.getsignaturealgorithmidentifier?view=net-5.0
      if (hashAlgo == HashAlgorithmName.SHA1)
      {
        // We need to use an X509SignatureGenerator
        pkcs10 = cr.CreateSigningRequest(new RSASha1Pkcs1SignatureGenerator(keyPair));
      }
      else
      {
        pkcs10 = cr.CreateSigningRequest();
      }

      return Convert.ToBase64String(pkcs10);
    }

    /// <summary>
    /// Builds the subject through CsrSubject in C, CN, SERIALNUMBER order and signs with the
    /// HashAlgo chosen by SetKeyParameters and PKCS#1 padding.
    /// </summary>
    public string GenerateCSRRequestString(string serialNumber, string signerName, string countryCode, RSACryptoServiceProvider keyPair)
    {
      CsrSubject sub = new CsrSubject(countryCode, signerName, serialNumber);
      string subjectStr = sub.GetSubjectString();
      return GenerateCSRRequestString(subjectStr, HashAlgo, RSASignaturePadding.Pkcs1, keyPair);
    }

    /// <summary>
    /// Uses generatedKeyPair, so GenerateKeyPair must run first, and the same key must stay held
    /// until CreateFullCertificate.
    /// </summary>
    public string GenerateCSRRequestString(string serialNumber, string signerName, string countryCode)
    {
      return GenerateCSRRequestString(serialNumber, signerName, countryCode, generatedKeyPair);
    }

    public void RemoveCertificateFromDefaultStore(X509Certificate2 cert)
    {
      RemoveCertificateFromStore(cert, CERTIFICATE_STORE_NAMES);
    }

    public void RemoveCertificateFromStore(X509Certificate2 cert, string storeName)
    {
      string[] storeNames = new string[] { storeName };
      RemoveCertificateFromStore(cert, storeNames);
    }

    /// <summary>
    /// Opens stores read-write. The walk ends after one removal, so copies in other stores or
    /// locations remain.
    /// </summary>
    public void RemoveCertificateFromStore(X509Certificate2 cert, string[] storeNames)
    {
      // Search the given certificate stores for our certificate and remove the first match
      IterateCertificateStore(storeNames, (X509Certificate2 certificate, X509Store store) =>
      {
        if (certificate.Thumbprint == cert.Thumbprint)
        {
          // Match is found, so we can delete this from the store(s)
          store.Remove(certificate);
          return true;
        }
        return false;
      }, OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
    }

    /// <summary>
    /// Sets the friendly name on the caller's certificate itself, then exports it as a PFX
    /// protected by certificatePin. Only the file write is inside the try, so an export failure is
    /// thrown to the caller instead of being returned as a ResultObject.
    /// </summary>
    public ResultObject SaveToFile(X509Certificate2 certificate, string path, string certificatePin)
    {
      SetCertificateFriendlyNameToCn(certificate);
      byte[] certData = certificate.Export(X509ContentType.Pfx, certificatePin);
      try
      {
        System.IO.File.WriteAllBytes(path, certData);
      }
      catch (Exception e)
      {
        Log.WriteError("Failed to save certificate to file: " + path);
        Log.WriteError(e.Message);
        return new ResultObject(false, "Failed to save the file: " + Utils.ProcessFileException(e));
      }
      return new ResultObject(true);
    }

    public ResultObject SaveToDefaultStore(X509Certificate2 certificate)
    {
      return SaveToStore(certificate, MIDEREL_STORE_NAME);
    }

    public ResultObject SaveToStore(X509Certificate2 certificate, string storeName)
    {
      // Round-trips the certificate through a PFX export with an empty password and re-imports it
      // with PersistKeySet, so the private key is stored persistently and outlives the disposal of
      // autCert. Exportable lets the key be exported again later, and the friendly name is set
      // only on this copy.
      using (X509Certificate2 autCert = new X509Certificate2(certificate.Export(X509ContentType.Pfx), "", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet))
      {
        SetCertificateFriendlyNameToCn(autCert);
        using X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
        try
        {
          store.Open(OpenFlags.ReadWrite);
          store.Add(autCert);
          store.Close();
        }
        catch (Exception ex)
        {
          Log.WriteError("Failed to import certificate to certificate store. ");
          Log.WriteError(ex.Message);
          return new ResultObject(false, "Failed to import certificate to certificate store.");
        }
        return new ResultObject(true);
      }
    }

    /// <summary>
    /// Parses a two-level reply: the SOAP envelope carries an ApplicationResponse whose text is
    /// base64 of a UTF-8 XML document, and that inner document holds the certificate. Checks run in
    /// this order: the envelope parses, there is no Fault, ApplicationResponse is non-empty,
    /// ResponseCode exists, the inner ResponseCode is "00", and a nested Certificate element
    /// exists. On success Data is the inner certificate text, the input for CreateFullCertificate.
    /// </summary>
    public ResultObject GetCertificateFromSOAPReply(string soapReply)
    {
      Log.WriteInfo("Parsing certificate reply.");
      XmlDocument outerDoc = new XmlDocument();
      // A null resolver keeps the parser from fetching external DTDs or entities that the reply
      // references.
      outerDoc.XmlResolver = null;
      try
      {
        outerDoc.LoadXml(soapReply);
      }
      catch
      {
        return new ResultObject(false, "Unexpected server reply received. Please check Certificate Server Address in Configuration.");
      }
      XmlNamespaceManager outerMngr = new XmlNamespaceManager(outerDoc.NameTable);
      outerMngr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
      outerMngr.AddNamespace("cer", "http://bxd.fi/CertificateService");
      outerMngr.AddNamespace("wsse", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd");
      outerMngr.AddNamespace("wsu", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd");

      // Each path starts with //, so every lookup takes the first match anywhere in the document
      // rather than at a fixed position.
      XmlNode faultNode = outerDoc.SelectSingleNode("//soapenv:Fault", outerMngr);
      // check first for faults
      if (faultNode != null)
      {
        Log.WriteError("Faulted server response received.");
        Log.WriteError(soapReply);
        return new ResultObject(false, "Faulted message from server: \"" + faultNode.InnerText + "\"");
      }
      // Check for outer message
      XmlNode outerAppRespNode = outerDoc.SelectSingleNode("//cer:ApplicationResponse", outerMngr);
      if (outerAppRespNode == null || outerAppRespNode.InnerText == "")
      {
        Log.WriteError("Invalid server response received. No ApplicationResponse found");
        Log.WriteError(soapReply);
        return new ResultObject(false, "Malformed server reply received.");
      }
      // Check for outer response code
      XmlNode outerResponseCode = outerDoc.SelectSingleNode("//cer:ResponseCode", outerMngr);
      if (outerResponseCode == null || outerResponseCode.InnerText == null)
      {
        Log.WriteError("Invalid server response received. No ResponseCode.");
        Log.WriteError(soapReply);
        return new ResultObject(false, "Malformed server reply received.");
      }
      // Check for success in outer response code
      if (outerResponseCode.InnerText != "00")
      {
        // A non-"00" outer code is only logged; parsing continues, and the inner code decides
        // success.
        Log.WriteWarning("Non-success code in Soap message.");
        Log.WriteWarning("Reposonse code: " + outerResponseCode.InnerText);
      }
      byte[] appByteArr = Convert.FromBase64String(outerAppRespNode.InnerText);
      string appResponse = System.Text.Encoding.UTF8.GetString(appByteArr);
      XmlDocument innerDoc = new XmlDocument();
      innerDoc.XmlResolver = null;
      innerDoc.LoadXml(appResponse);

      XmlNamespaceManager innerMngr = new XmlNamespaceManager(innerDoc.NameTable);
      innerMngr.AddNamespace("bxd", "http://filetransfer.miderel.com/xmldata/");
      innerMngr.AddNamespace("default", "http://www.w3.org/2000/09/xmldsig#");

      // Check for inner response code
      XmlNode innerRespCodeNode = innerDoc.SelectSingleNode("//bxd:ResponseCode", innerMngr);
      if (innerRespCodeNode == null)
      {
        Log.WriteError("Malformed inner message, missing ResponseCode.");
        Log.WriteError(appResponse);
        return new ResultObject(false, "Malformed server reply received.");
      }
      // For a non-"00" code, the parsed number and the ResponseText, which may be null, are passed
      // into the result; for example, inner code "12" gives a ResultObject built with 12.
      if (innerRespCodeNode.InnerText != "00")
      {
        int code = int.Parse(innerRespCodeNode.InnerText);
        string message = innerDoc.SelectSingleNode("//bxd:ResponseText", innerMngr)?.InnerText;
        Log.WriteError("Non-successful code in inner message: " + innerRespCodeNode.InnerText + " : " + message);
        Log.WriteError(appResponse);
        return new ResultObject(false, message, code);
      }
      // In document order the first bxd:Certificate is the outer wrapper, and the certificate text
      // is read from its first direct child that is also named Certificate in the bxd namespace.
      XmlNode innerOuterCertNode = innerDoc.SelectSingleNode("//bxd:Certificate", innerMngr);
      if (innerOuterCertNode == null || innerOuterCertNode.InnerText == null)
      {
        Log.WriteError("Malformed inner message, missing outer Certificate Node.");
        Log.WriteError(appResponse);
        return new ResultObject(false, "Malformed server reply received.");
      }
      XmlNode innerCertNode = null;
      foreach (XmlNode cn in innerOuterCertNode.ChildNodes)
      {
        if (cn.LocalName == "Certificate" && cn.NamespaceURI == innerMngr.LookupNamespace("bxd") && cn.InnerText != null)
        {
          innerCertNode = cn;
          break;
        }
      }
      if (innerCertNode == null)
      {
        Log.WriteError("Malformed inner message, missing inner Certificate Node.");
        Log.WriteError(appResponse);
        return new ResultObject(false, "Malformed server reply received.");
      }
      string encodedCert = innerCertNode.InnerText;
      return new ResultObject(true) { Data = encodedCert };
    }
  }
}
