/*
 * Drives the Configuration screen in the headless main window and checks both the screen and the
 * file on disk. Save must write all four fields and pass the new IDs to the download, renewal and
 * signing screens. Back must drop edits, and Reset To Defaults must ask before it writes anything.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using AvaloniaGUI.Models;
using AvaloniaGUI.Views;
using SecureClientCore;
using Xunit;

namespace ClientTests
{
  public class ConfigurationTests
  {
    private static Config Saved()
    {
      // Loads a new Config from disk, so a value held only by a view cannot make an assertion
      // pass.
      Config config = new Config(ConfigInstance.LOCAL_PATH + ConfigInstance.MIDEREL_FOLDER + ConfigInstance.CONFIG_NAME);
      Assert.True(config.Load().Success);
      return config;
    }

    [AvaloniaFact]
    public void Save_WritesTheSettings_AndTheOtherScreensTakeTheNewIds()
    {
      var window = TestApp.Start();
      window.View<MainView>().Click("Configuration");
      ConfigurationView view = window.View<ConfigurationView>();
      view.Type("CertAddressBox", "http://127.0.0.1:9/service");
      view.Type("SignerIdBox", "SIGNER9");
      view.Type("SenderIdBox", "SENDER9");
      view.Type("OutputFolderBox", "signed");

      view.Click("Save");

      // Save answers with a message box, and only its OK returns to the main screen.
      Assert.Equal("The configuration was saved successfully. Returning you to the main page.", window.Message());
      window.Ok();
      Assert.True(window.View<MainView>().IsVisible);
      Config saved = Saved();
      Assert.Equal(("SIGNER9", "SENDER9", "http://127.0.0.1:9/service", "signed"), (saved.SignerID, saved.SenderID, saved.CertServiceURL, saved.OutputFolder));
      Assert.Equal("SIGNER9", window.View<CertificateView>().UserId);
      Assert.Equal("SIGNER9", window.View<RenewView>().UserId);
      // The signing screen takes the Sender ID as its customer ID.
      Assert.Equal(("SIGNER9", "SENDER9"), (window.View<SigningView>().SignerId, window.View<SigningView>().CustomerId));
    }

    [AvaloniaFact]
    public void Back_DropsUnsavedEdits()
    {
      var window = TestApp.Start();
      // SIGNER1 is saved first, so Back has a stored value to fall back to.
      window.Configure("SIGNER1");
      window.View<MainView>().Click("Configuration");
      ConfigurationView view = window.View<ConfigurationView>();
      view.Type("SignerIdBox", "EDITED");

      view.Click("Back");

      // The box shows the saved value again, and the file still holds it.
      Assert.Equal("SIGNER1", view.Named<TextBox>("SignerIdBox").Text);
      Assert.Equal("SIGNER1", Saved().SignerID);
    }

    [AvaloniaFact]
    public void ResetToDefaults_AsksFirst_ThenSavesTheDefaults()
    {
      var window = TestApp.Start();
      window.Configure("SIGNER1");
      window.View<MainView>().Click("Configuration");
      ConfigurationView view = window.View<ConfigurationView>();
      // Click only presses visible buttons, and Reset To Defaults stays hidden until this menu is
      // opened.
      view.Click("☰");

      view.Click("Reset To Defaults");

      Assert.Equal("You are about to reset all values to default and return to the main page.", window.Message());
      // While the question is still open, nothing has been written.
      Assert.Equal("SIGNER1", Saved().SignerID);
      window.Ok();
      Config saved = Saved();
      Assert.Equal(("", "", "https://filetransfer.miderel.com/services/CertificateService", "C:\\MiderelSC\\"),
                   (saved.SignerID, saved.SenderID, saved.CertServiceURL, saved.OutputFolder));
      Assert.Equal("", view.Named<TextBox>("SignerIdBox").Text);
      Assert.True(window.View<MainView>().IsVisible);
    }
  }
}
