/*
 * Runs the tests on the headless Avalonia platform with the real App, one at a time, in a HOME and
 * working directory of their own (on Linux .NET keeps the certificate stores and the local
 * application data under HOME), and joins the main window as the program does.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using AvaloniaGUI.Views;
using CertService;
using Solsalia.Views;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(ClientTests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClientTests
{
  public static class TestApp
  {
    public static readonly string OUTPUT_FOLDER = "C:\\MiderelSC\\";

    [ModuleInitializer]
    internal static void UseOwnHome()
    {
      string home = Directory.CreateTempSubdirectory("client-tests-").FullName;
      Environment.SetEnvironmentVariable("HOME", home);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
      Directory.SetCurrentDirectory(home);
    }

    public static AppBuilder BuildAvaloniaApp()
    {
      return AppBuilder.Configure<DesktopApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    // The program's App under the desktop lifetime that the program starts it with
    public class DesktopApp : Solsalia.App
    {
      public override void RegisterServices()
      {
        ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime();
        base.RegisterServices();
      }
    }

    private static StandInCertificateService service;

    // The stand-in certificate service on a free port of this machine, started once
    public static string ServiceAddress()
    {
      if (service == null)
      {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        service = new StandInCertificateService(port, Path.Combine(AppContext.BaseDirectory, "users.txt"));
        service.Start();
      }
      return service.Address;
    }

    // The main window as the program opens it: the desktop lifetime's main window, shown
    public static MainWindow Start()
    {
      MainWindow window = new MainWindow();
      ((ClassicDesktopStyleApplicationLifetime)Application.Current.ApplicationLifetime).MainWindow = window;
      window.Show();
      return window;
    }

    public static T View<T>(this MainWindow window) where T : Control
    {
      return window.Find<T>(typeof(T).Name);
    }

    public static T Named<T>(this Control view, string name) where T : Control
    {
      return view.Find<T>(name);
    }

    // Clicks the visible button with that text through its command, as a click does
    public static void Click(this Control view, string text)
    {
      Button button = view.GetLogicalDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible && b.Content as string == text);
      Assert.True(button.Command.CanExecute(button.CommandParameter));
      button.Command.Execute(button.CommandParameter);
    }

    // The message box's OK button, whatever it reads
    public static void Ok(this MainWindow window)
    {
      window.View<MessageBox>().Named<Button>("OkButton").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    // Requests and signing run off the UI thread: their result comes with the OK button back
    public static string Message(this MainWindow window)
    {
      for (int waited = 0; waited < 30000 && !window.View<MessageBox>().Named<Button>("OkButton").IsVisible; waited += 10)
      {
        Thread.Sleep(10);
        Dispatcher.UIThread.RunJobs();
      }
      Assert.True(window.View<MessageBox>().IsVisible);
      return window.View<MessageBox>().Named<TextBlock>("Message").Text;
    }

    public static void Type(this Control view, string textBoxName, string text)
    {
      view.Named<TextBox>(textBoxName).Text = text;
    }

    // Saves the service address and IDs on the Configuration screen, as a user does
    public static void Configure(this MainWindow window, string signerId, string senderId = "SENDER01")
    {
      window.View<MainView>().Click("Configuration");
      ConfigurationView view = window.View<ConfigurationView>();
      view.Type("CertAddressBox", ServiceAddress());
      view.Type("SignerIdBox", signerId);
      view.Type("SenderIdBox", senderId);
      view.Type("OutputFolderBox", OUTPUT_FOLDER);
      view.Click("Save");
      window.Ok();
    }

    // Requests a certificate on the Certificate Download screen and gives back the message shown
    public static string Download(this MainWindow window, string name, string code, string password = null)
    {
      window.View<MainView>().Click("Certificate Download");
      CertificateView view = window.View<CertificateView>();
      view.Type("NameTextBox", name);
      view.Type("SMSTextBox", code);
      view.Named<ComboBox>("CountryCombo").SelectedIndex = 1;
      if (password != null)
      {
        view.Named<RadioButton>("SaveFileRadio").IsChecked = true;
        view.Type("PasswordTextBox", password);
        view.Type("Password2TextBox", password);
      }
      view.Click("Get Certificate");
      string message = window.Message();
      window.Ok();
      view.Click("Back");
      return message;
    }

    public static X509Certificate2[] StoredCertificates(string storeName, string userId)
    {
      using X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadOnly);
      return store.Certificates.Where(c => c.Subject.EndsWith("SERIALNUMBER=" + userId)).ToArray();
    }
  }
}
