/*
 * Signs files end to end. Each test puts a certificate with its private key in the user's My
 * store, picks a file on the Signing screen, and verifies the signed XML in the output folder
 * against that certificate. Process first asks for confirmation, and its OK starts the signing,
 * whose outcome comes as a second message. Other cases check that a missing certificate or
 * unreadable file gives a message and no output, and that each form mistake gets its own message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaGUI.Views;
using Solsalia.Views;
using Xunit;

namespace ClientTests
{
  public class SigningTests
  {
    // A certificate for the signer ID in the user's store, issued under a known issuer name
    private static X509Certificate2 StoreSignerCertificate(string signerId, string issuer = "CN=Miderel Corporate CA 01, O=Test, C=FI")
    {
      // The certificate is backdated one hour, so it is already valid when the test signs.
      DateTimeOffset now = DateTimeOffset.UtcNow;
      using RSA caKey = RSA.Create(2048);
      // The subject key is not disposed: the certificate keeps using it through
      // CopyWithPrivateKey.
      RSA key = RSA.Create(2048);
      // The signer ID goes in the subject's SERIALNUMBER attribute, and the cases below expect the
      // program to find the certificate by that ID. The issuer is signed with a fresh key that
      // chains to nothing.
      X509Certificate2 certificate = new CertificateRequest("C=FI, CN=Signer, SERIALNUMBER=" + signerId, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
        .Create(new X500DistinguishedName(issuer), X509SignatureGenerator.CreateForRSA(caKey, RSASignaturePadding.Pkcs1),
                now.AddHours(-1), now.AddDays(30), new byte[] { 1, 2, 3 }).CopyWithPrivateKey(key);
      using X509Store store = new X509Store("My", StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      // The store gets a copy reloaded from PKCS#12 with PersistKeySet, so its private key stays
      // with the stored certificate.
      store.Add(X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.PersistKeySet));
      return certificate;
    }

    private static SigningView OpenSigning(MainWindow window, string signerId, string fileName)
    {
      window.Configure(signerId);
      window.View<MainView>().Click("Signing");
      SigningView view = window.View<SigningView>();
      // The file is given as a full path from the working directory that the test setup assigns to
      // each run.
      view.FilePath = Path.GetFullPath(fileName);
      return view;
    }

    [AvaloniaTheory]
    [InlineData("SIGNER1", 1, "http://www.w3.org/2001/04/xmlenc#sha256", "CN=Miderel Corporate CA 01, O=Test, C=FI")]
    [InlineData("SIGNER0", 0, "http://www.w3.org/2000/09/xmldsig#sha1", "CN=Miderel Corporate CA 01, O=Test, C=FI")]
    [InlineData("SIGNERCN", 1, "http://www.w3.org/2001/04/xmlenc#sha256", "CN=Miderel Corporate CA 01")]
    public void Sign_WritesTheFileSignedWithTheSignersCertificate(string signerId, int hashIndex, string digestMethod, string issuer)
    {
      X509Certificate2 certificate = StoreSignerCertificate(signerId, issuer);
      File.WriteAllText(signerId + ".txt", "Invoice 42");
      var window = TestApp.Start();
      SigningView view = OpenSigning(window, signerId, signerId + ".txt");
      // Index 1 selects SHA-256 and index 0 selects SHA-1, as the digest URIs in the cases show.
      view.Named<ComboBox>("HashCombo").SelectedIndex = hashIndex;

      view.Click("Process");
      // The first message only confirms, and its OK starts the signing off the UI thread.
      Assert.Equal("The file is ready to be signed", window.Message());
      window.Ok();

      // The output name is the input name plus .signed.xml, in the configured output folder.
      string output = Path.Combine(TestApp.OUTPUT_FOLDER, signerId + ".txt.signed.xml");
      Assert.Equal("The file was signed and saved as " + output, window.Message());
      // Whitespace is kept so the document is checked exactly as it was signed.
      XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
      doc.LoadXml(File.ReadAllText(output));
      SignedXml signedXml = new SignedXml(doc);
      signedXml.LoadXml((XmlElement)doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
      // With true, only the signature value is checked and not the certificate chain, which would
      // fail for the made-up issuer.
      Assert.True(signedXml.CheckSignature(certificate, true));
      Assert.Equal(digestMethod, ((Reference)signedXml.SignedInfo.References[0]).DigestMethod);
      // Only the issuer's common name is written, whether the issuer also has O and C parts (first
      // two cases) or only a CN (third case).
      Assert.Equal("Miderel Corporate CA 01", doc.GetElementsByTagName("X509IssuerName", SignedXml.XmlDsigNamespaceUrl)[0].InnerText);
      // The file's UTF-8 bytes are embedded base64-encoded in the Content element.
      Assert.Equal("Invoice 42", Encoding.UTF8.GetString(Convert.FromBase64String(doc.GetElementsByTagName("Content")[0].InnerText)));
      // The customer ID is the default sender ID that Configure saves.
      Assert.Equal("SENDER01", doc.GetElementsByTagName("CustomerId")[0].InnerText);
      window.Ok();
      // After the final OK, the chosen file is cleared.
      Assert.Equal("", view.FilePath);
    }

    [AvaloniaTheory]
    [InlineData("NOCERT1", "invoice.txt", "No valid certificate was found for Signer ID 'NOCERT1'. Please download a certificate first.")]
    [InlineData("SIGNERX", "missing.txt", "Failed to read the file: ")]
    public void Sign_NoCertificateOrUnreadableFile_SaysSo_AndWritesNothing(string signerId, string fileName, string message)
    {
      // A certificate exists for SIGNERX in both cases, so NOCERT1 shows that a certificate for
      // another ID is not used.
      StoreSignerCertificate("SIGNERX");
      File.WriteAllText("invoice.txt", "Invoice 43");
      var window = TestApp.Start();
      SigningView view = OpenSigning(window, signerId, fileName);

      view.Click("Process");
      // OK accepts the confirmation, and the failure comes as the next message.
      window.Ok();

      // The read failure message starts with this prefix, and a reason follows it.
      Assert.StartsWith(message, window.Message());
      Assert.False(File.Exists(Path.Combine(TestApp.OUTPUT_FOLDER, fileName + ".signed.xml")));
    }

    [AvaloniaTheory]
    [InlineData("", "SIGNER1", "invoice.txt", 1, "Please enter your Sender ID.")]
    [InlineData("12345678901234567", "SIGNER1", "invoice.txt", 1, "Please correct the Sender ID, maximum length is 16 characters.")]
    [InlineData("SEND_01", "SIGNER1", "invoice.txt", 1, "Please correct the Sender ID, only digits and letters (A-Z) are allowed.")]
    [InlineData("SENDER01", "SIGNER1", null, 1, "Please select the file to sign using the Browse button.")]
    [InlineData("SENDER01", "", "invoice.txt", 1, "Please enter your Signer ID.")]
    [InlineData("SENDER01", "12345678901234567", "invoice.txt", 1, "Please correct the Signer ID, maximum length is 16 characters.")]
    [InlineData("SENDER01", "SIGNER 1", "invoice.txt", 1, "Please correct the Signer ID, only digits and letters (A-Z) are allowed.")]
    [InlineData("SENDER01", "SIGNER1", "invoice.txt", -1, "Please select a hash algorithm for signing the input.")]
    public void Process_FormChecksReportEachMistake(string senderId, string signerId, string fileName, int hashIndex, string message)
    {
      var window = TestApp.Start();
      // No Configure step here: the IDs are typed straight into the signing screen's boxes.
      window.View<MainView>().Click("Signing");
      SigningView view = window.View<SigningView>();
      view.Type("IdTextBox", senderId);
      view.Type("SignerIdTextBox", signerId);
      // Null stands for no file chosen, which means an empty path.
      view.FilePath = fileName ?? "";
      // Index -1 leaves no hash algorithm selected.
      view.Named<ComboBox>("HashCombo").SelectedIndex = hashIndex;

      view.Click("Process");

      Assert.Equal(message, window.Message());
    }
  }
}
