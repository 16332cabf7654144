/*
 * Checks what a start does: the version label, the output folder and EULA file, each menu button
 * opening its screen and Back returning, and the offer to import CA certificates. The CA tests
 * first clear those certificates from the user's Root store so that the start finds them missing.
 * One test lets the import succeed, and the other blocks the store on disk so the import fails.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaGUI.Models;
using AvaloniaGUI.Views;
using SecureClientCore;
using Xunit;

namespace ClientTests
{
  public class StartTests
  {
    [AvaloniaFact]
    public void Start_ShowsVersionAndMenu_EachButtonOpensItsScreen_BackReturns()
    {
      var window = TestApp.Start();

      Assert.Equal("v" + VersionInfo.SOFTWARE_VERSION, window.Named<TextBlock>("VersionLabel").Text);
      Assert.True(Directory.Exists(TestApp.OUTPUT_FOLDER));
      Assert.True(File.Exists(Path.Combine(ConfigInstance.LOCAL_PATH + ConfigInstance.MIDEREL_FOLDER, "EULA.txt")));
      // The screens are fetched once, before the loop, so the same instances are checked on each
      // pass.
      foreach ((string button, Control view) in new (string, Control)[]
      {
        ("Configuration", window.View<ConfigurationView>()), ("Certificate Download", window.View<CertificateView>()),
        ("Certificate Renewal", window.View<RenewView>()), ("Signing", window.View<SigningView>())
      })
      {
        window.View<MainView>().Click(button);
        Assert.True(view.IsVisible);
        Assert.False(window.View<MainView>().IsVisible);
        view.Click("Back");
        Assert.True(window.View<MainView>().IsVisible);
        Assert.False(view.IsVisible);
      }
    }

    private static void RemoveCACertificates()
    {
      using X509Store store = new X509Store("Root", StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadWrite);
      // Every certificate whose subject carries the program's organization is removed, so the next
      // start sees none of them.
      store.RemoveRange(new X509Certificate2Collection(store.Certificates.Where(c => c.Subject.Contains("O=Miderel")).ToArray()));
    }

    [AvaloniaFact]
    public void CACertificates_MissingAreOffered_OkImportsThem_NextStartAsksNothing()
    {
      RemoveCACertificates();
      var window = TestApp.Start();
      Assert.Contains("CA certificates will be imported", window.Message());

      window.Ok();

      using (X509Store store = new X509Store("Root", StoreLocation.CurrentUser))
      {
        store.Open(OpenFlags.ReadOnly);
        // After OK, four such certificates are in Root.
        Assert.Equal(4, store.Certificates.Count(c => c.Subject.Contains("O=Miderel")));
      }
      // A second start finds them all present and shows no message box.
      Assert.False(TestApp.Start().View<MessageBox>().IsVisible);
    }

    [AvaloniaFact]
    public void CACertificates_FailedImportSaysSo()
    {
      RemoveCACertificates();
      // A file where the store's folder should be: the store can't be opened for writing
      string storeFolder = Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), ".dotnet/corefx/cryptography/x509stores/root");
      // A folder left by an earlier import is removed, so a file can take its place.
      if (Directory.Exists(storeFolder)) Directory.Delete(storeFolder, true);
      Directory.CreateDirectory(Path.GetDirectoryName(storeFolder));
      File.WriteAllText(storeFolder, "");
      try
      {
        var window = TestApp.Start();
        // OK accepts the import offer, and the failure message follows.
        window.Ok();
        Assert.Equal("Installation of Miderel CA certificates failed. Please contact your IT support.", window.Message());
      }
      finally
      {
        // The blocking file is removed even when an assertion fails, because every test shares
        // this HOME.
        File.Delete(storeFolder);
      }
    }
  }
}
