/*
 * End-to-end checks of certificate download and renewal through the Avalonia GUI, run headless
 * under xUnit. Each test starts the app with TestApp.Start, usually sets the user ID with
 * Configure, fills views found by control name and clicks buttons by caption. It then asserts on
 * the message box text and on certificates in the personal store or a PFX in
 * TestApp.OUTPUT_FOLDER. Successful cases expect one of the two constant messages, while refusal
 * and form cases match a fragment.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaGUI.Views;
using Solsalia.Views;
using Xunit;

namespace ClientTests
{
  public class CertificateTests
  {
    /// <summary>
    /// Expected text after a successful download or renewal saved to the store; the next one is for
    /// a PFX file.
    /// </summary>
    private const string TO_STORE = "New certificate successfully imported to system store";
    private const string TO_FILE = "New certificate successfully exported to file";

    [AvaloniaFact]
    public void Download_PutsTheCertificateWithItsKeyIntoTheStore()
    {
      var window = TestApp.Start();
      window.Configure("1234567");

      Assert.Equal(TO_STORE, window.Download("Test Company Ltd", "1234567890"));

      // Exactly one certificate for this ID must be found; the next checks show it kept its
      // private key and was issued by the test CA.
      X509Certificate2 certificate = Assert.Single(TestApp.StoredCertificates("My", "1234567"));
      Assert.True(certificate.HasPrivateKey);
      Assert.StartsWith("C=FI, CN=Test Company Ltd", certificate.Subject);
      Assert.Contains("CN=Miderel Test Corporate CA 03", certificate.Issuer);
    }

    [AvaloniaFact]
    public void Download_ToFile_With1024BitKeyAndSha1_WritesAPfxThatOpensWithThePassword()
    {
      var window = TestApp.Start();
      window.Configure("2345678");
      // Index 0 of the key and hash combos is taken as 1024 bits and SHA-1; only the key size is
      // checked below.
      window.View<CertificateView>().Named<ComboBox>("KeyCombo").SelectedIndex = 0;
      window.View<CertificateView>().Named<ComboBox>("HashCombo").SelectedIndex = 0;

      Assert.Equal(TO_FILE, window.Download("Example Trading Oy", "2345678901", "Secret123"));

      X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(TestApp.OUTPUT_FOLDER, "2345678.pfx"), "Secret123");
      Assert.Equal(1024, certificate.GetRSAPrivateKey().KeySize);
      Assert.Empty(TestApp.StoredCertificates("My", "2345678"));
    }

    /// <summary>
    /// Rows: a wrong activation code, a wrong receiver name (the message names the registered one),
    /// an unknown user ID, and an ID expected to get the same refusal.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("1234567", "Test Company Ltd", "1234567899", "due to wrong SMS activation code")]
    [InlineData("1234567", "Wrong Name Ltd", "1234567890", "Please correct the user name to: 'Test Company Ltd'")]
    [InlineData("7777777", "Test Company Ltd", "1234567890", "due to incorrect User ID or no active SMS activation code")]
    [InlineData("4567890", "Demo Holding AS", "1234567890", "due to incorrect User ID or no active SMS activation code")]
    public void Download_ServiceRefusalsGetTheirMessages(string userId, string name, string code, string message)
    {
      var window = TestApp.Start();
      window.Configure(userId);

      Assert.Contains(message, window.Download(name, code));
      // Only certificates whose subject holds the name tried must be absent, so a certificate for
      // 1234567 left by another test does not fail the row.
      Assert.Empty(TestApp.StoredCertificates("My", userId).Where(c => c.Subject.Contains(name)));
    }

    [AvaloniaFact]
    public void Download_ServiceNotReachable_ShowsAnError()
    {
      var window = TestApp.Start();
      window.Configure("1234567");
      window.View<MainView>().Click("Configuration");
      // Port 1 on the local machine, where no service is expected, so the request fails to connect
      // and the app reports an unexpected error.
      window.View<ConfigurationView>().Type("CertAddressBox", "http://127.0.0.1:1/services/CertificateService");
      window.View<ConfigurationView>().Click("Save");
      window.Ok();

      Assert.StartsWith("Unexpected error ocurred: ", window.Download("Test Company Ltd", "1234567890"));
    }

    /// <summary>
    /// One mistake per row, e.g. a 17-character ID over ID_MAX_LENGTH 16, 12345a with a letter in
    /// the code, country index -1 for none, secret123 without an upper-case letter, and Secret123,
    /// which passes the rules but differs from the Other123 typed as confirmation.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("", "1234567", "1234567890", 1, null, "Please enter the name of the certificate receiver")]
    [InlineData("N", "", "1234567890", 1, null, "Please enter a valid User ID")]
    [InlineData("N", "12345678901234567", "1234567890", 1, null, "maximum length is 16 characters")]
    [InlineData("N", "1234-567", "1234567890", 1, null, "only digits and letters (A-Z) are allowed")]
    [InlineData("N", "1234567", "", 1, null, "Please enter the activation code")]
    [InlineData("N", "1234567", "12345a", 1, null, "Please correct the SMS activation code")]
    [InlineData("N", "1234567", "1234567890", -1, null, "Please fill in the country code")]
    [InlineData("N", "1234567", "1234567890", 1, "secret123", "does not fit the required complexity")]
    [InlineData("N", "1234567", "1234567890", 1, "Secret123", "The passwords do not match")]
    public void Download_FormChecksReportEachMistake(string name, string userId, string code, int country, string password, string message)
    {
      var window = TestApp.Start();
      window.Configure(userId);
      window.View<MainView>().Click("Certificate Download");
      CertificateView view = window.View<CertificateView>();
      view.Type("NameTextBox", name);
      view.Type("SMSTextBox", code);
      view.Named<ComboBox>("CountryCombo").SelectedIndex = country;
      // A password makes the row choose saving to a file; rows with null keep the store option.
      view.Named<RadioButton>("SaveFileRadio").IsChecked = password != null;
      view.Type("PasswordTextBox", password);
      view.Type("Password2TextBox", "Other123");

      view.Click("Get Certificate");

      Assert.Contains(message, window.Message());
    }

    /// <summary>
    /// Goes from the main view to renewal, chooses a file with matching passwords when one is
    /// given, clicks, and returns the message after closing it; Back brings the main view again so
    /// a following call can start from there.
    /// </summary>
    private static string Renew(MainWindow window, string userId, string password = null)
    {
      window.View<MainView>().Click("Certificate Renewal");
      RenewView view = window.View<RenewView>();
      view.Type("IdTextBox", userId);
      if (password != null)
      {
        view.Named<RadioButton>("SaveFileRadio").IsChecked = true;
        view.Type("PasswordTextBox", password);
        view.Type("Password2TextBox", password);
      }
      view.Click("Renew Certificate");
      string message = window.Message();
      window.Ok();
      view.Click("Back");
      return message;
    }

    [AvaloniaFact]
    public void Renew_GetsANewCertificateIntoTheStore()
    {
      var window = TestApp.Start();
      window.Configure("3456789");
      Assert.Equal(TO_STORE, window.Download("Sample Logistics AB", "3456789012"));
      window.View<MainView>().Click("Certificate Renewal");

      // The request runs off the UI thread, so the window shows its progress meanwhile
      window.View<RenewView>().Click("Renew Certificate");
      // The first message read is the progress text; the result is read next.
      Assert.Equal("Getting new certificate", window.View<MessageBox>().Named<TextBlock>("Message").Text);
      Assert.Equal(TO_STORE, window.Message());

      X509Certificate2[] certificates = TestApp.StoredCertificates("My", "3456789");
      // The renewal adds a certificate: the downloaded one and the new one both remain, each with
      // its key.
      Assert.Equal(2, certificates.Length);
      Assert.All(certificates, c => Assert.True(c.HasPrivateKey));
    }

    [AvaloniaFact]
    public void Renew_ToFile_KeepsTheReplacedCertificate_WhichIsThenRevoked()
    {
      var window = TestApp.Start();
      window.Configure("5678901");
      Assert.Equal(TO_STORE, window.Download("Nordic Paper Oy", "5678901234"));

      Assert.Equal(TO_FILE, Renew(window, "5678901", "Secret123"));

      Assert.True(X509CertificateLoader.LoadPkcs12FromFile(Path.Combine(TestApp.OUTPUT_FOLDER, "5678901.pfx"), "Secret123").HasPrivateKey);
      // The replaced certificate stays in the store, so the second renewal signs with it again and
      // is expected to be refused as revoked.
      Assert.Single(TestApp.StoredCertificates("My", "5678901"));
      Assert.Contains("due to revoked user certificate", Renew(window, "5678901"));
    }

    [AvaloniaFact]
    public void Renew_NoCertificateForTheUser_SaysSo()
    {
      var window = TestApp.Start();
      window.Configure("TEST");

      // With no certificate for 9999999 in the store, the renewal stops before any network call,
      // with GenerateCertificateController's message.
      Assert.Contains("No valid certificate was found for User ID '9999999'", Renew(window, "9999999"));
    }

    /// <summary>
    /// No Configure call is needed, since every row is refused by the form before any request;
    /// Secret is under the eight-character minimum of PasswordRulesCheck.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("", null, "Please enter a valid User ID")]
    [InlineData("12345678901234567", null, "maximum length is 16 characters")]
    [InlineData("ab-12", null, "only digits and letters (A-Z) are allowed")]
    [InlineData("1234567", "Secret", "does not fit the required complexity")]
    [InlineData("1234567", "Secret123", "The passwords do not match")]
    public void Renew_FormChecksReportEachMistake(string userId, string password, string message)
    {
      var window = TestApp.Start();
      window.View<MainView>().Click("Certificate Renewal");
      RenewView view = window.View<RenewView>();
      view.Type("IdTextBox", userId);
      view.Named<RadioButton>("SaveFileRadio").IsChecked = password != null;
      view.Type("PasswordTextBox", password);
      view.Type("Password2TextBox", "Other123");

      view.Click("Renew Certificate");

      Assert.Contains(message, window.Message());
    }
  }
}
