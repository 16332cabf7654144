/*
 * Main window that, while being constructed, loads its XAML and shows the version, checks the CA
 * certificates and offers to install missing ones through a named MessageBox control, then creates
 * the configured output folder. Afterwards it switches between named UserControl views by toggling
 * their visibility, remembering the visible one in currentView_. A static event lets any code
 * signal configuration changes to subscribers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using AvaloniaGUI.Models;
using AvaloniaGUI.Views;
using SecureClientCore;

namespace Solsalia.Views
{
    public class MainWindow : Window
    {
        /// <summary>
        /// Name of the visible view; it starts as MainView, so that control is hidden on the first
        /// switch.
        /// </summary>
        string currentView_ = "MainView";

        public delegate void ConfigChanged();
        public static event ConfigChanged OnConfigChanged;
        public static void NotifyConfigChanged()
        {
            OnConfigChanged?.Invoke();
        }

        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it looks up the MessageBox control from the
            // loaded XAML.
            HandleCACertificates();
            ConfigInstance.GetInstance().CreateDefaultOutputFolder();
        }

        void HandleCACertificates()
        {
            ICACertificateController caController = new CACertificateController();
            ResultObject checkResult = caController.CheckCACertificatesArePresent();
            if (checkResult.Success)
            {
                Log.WriteInfo("All CA certificates present in trusted certificate store.");
                return;
            }

            MessageBox messageBox = this.Find<MessageBox>("MessageBox");
            messageBox.SetMessage("Miderel CA certificates will be imported into your System Certificate Store");
            messageBox.ShowOkButton();
            messageBox.ShowCloseButton();
            messageBox.SetOkDelegate(() =>
            {
                // The check result's Data is passed on as the certificate collection to store.
                if (caController.StoreCACertificates(checkResult.Data as System.Security.Cryptography.X509Certificates.X509Certificate2Collection).Success)
                {
                    Log.WriteInfo("CA cert(s) successfully installed in trusted store!");
                }
                else
                {
                    // On failure the box is shown again with an error message, no close button and
                    // no OK action.
                    messageBox.Hide();
                    messageBox.SetMessage("Installation of Miderel CA certificates failed. Please contact your IT support.");
                    messageBox.ShowOkButton();
                    messageBox.HideCloseButton();
                    messageBox.ClearOkDelegate();
                    messageBox.Show();
                }
            });
            
            messageBox.Show();
        }

        void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);


            var versionLabel = this.Find<TextBlock>("VersionLabel");
            if (versionLabel != null)
            {
                versionLabel.Text = "v" + VersionInfo.SOFTWARE_VERSION;
            }
        }

        public void SwitchView(string newViewName)
        {
            UserControl currentUserControl = this.Find<UserControl>(currentView_);
            if(currentUserControl != null)
            {
                currentUserControl.IsVisible = false;
            }

            // If the new view is not found, the old one stays hidden and currentView_ keeps its
            // old name.
            UserControl newUserControl = this.Find<UserControl>(newViewName);
            if (newUserControl != null)
            {
                newUserControl.IsVisible = true;
                currentView_ = newViewName;
            }
        }

        public void BackToMainView()
        {
            SwitchView("MainView");
        }
    }
}
