/*
 * Lets the user view and edit four settings held by the shared IConfig instance by copying them
 * into named text boxes on load and back into the config on save. Save, reset and back actions all
 * go through ConfigInstance.GetInstance(), report through the main window's MessageBox, and return
 * to the main view. While the reset button has focus the hamburger button is disabled, and losing
 * focus hides the reset button and enables the hamburger button again. After a successful save or
 * reset, MainWindow.NotifyConfigChanged is called.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaGUI.Models;
using Solsalia.Views;
using SecureClientCore;

namespace AvaloniaGUI.Views
{
    public class ConfigurationView : UserControl
    {
        public ConfigurationView()
        {
            InitializeComponent();

            // Runs after InitializeComponent so that the named text boxes have been loaded and can
            // be found.
            LoadConfig();

            // This is so that when any view is clicked (eg not a button or something)
            // Focus will be shifted away from our reset button.
            PointerPressed += (a, b) =>
            {
                // If the reset button had focus, this fires its LostFocus handler, which hides it
                // and re-enables the hamburger button.
                this.Focus();
            };
        }

        /// <summary>
        /// Copies each config value into its text box and skips any box that isn't found. Also used
        /// to discard unsaved edits and to refresh the boxes after a reset.
        /// </summary>
        private void LoadConfig()
        {
            IConfig config = ConfigInstance.GetInstance();

            var certAddressText = this.Find<TextBox>("CertAddressBox");
            if (certAddressText != null)
            {
                certAddressText.Text = config.CertServiceURL;
            }

            var signerId = this.Find<TextBox>("SignerIdBox");
            if (signerId != null)
            {
                signerId.Text = config.SignerID;
            }

            var senderId = this.Find<TextBox>("SenderIdBox");
            if (senderId != null)
            {
                senderId.Text = config.SenderID;
            }

            var outputFolder = this.Find<TextBox>("OutputFolderBox");
            if (outputFolder != null)
            {
                outputFolder.Text = config.OutputFolder;
            }
        }

        /// <summary>
        /// Gaining focus on the reset button disables the hamburger button, and losing focus undoes
        /// that and hides the reset button.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            Button resetButton = this.Find<Button>("ResetButton");
            if(resetButton != null)
            {
                resetButton.LostFocus += (a,b) =>
                {
                    SetResetButtonVisibility(false);
                    EnableHamburgerButton(true);
                };

                resetButton.GotFocus += (a, b) =>
                {
                    EnableHamburgerButton(false);
                };
            }
        }

        private void NotifyConfigChanges()
        {
            MainWindow.NotifyConfigChanged();
        }

        /// <summary>
        /// A box that isn't found leaves its config value unchanged, and all values are persisted
        /// by a single Save call. On failure the view stays open with the edits kept, so the user
        /// can retry.
        /// </summary>
        private void SaveConfig()
        {
            IConfig config = ConfigInstance.GetInstance();

            var certAddressText = this.Find<TextBox>("CertAddressBox");
            if (certAddressText != null)
            {
                config.CertServiceURL = certAddressText.Text;
            }

            var signerId = this.Find<TextBox>("SignerIdBox");
            if (signerId != null)
            {
                config.SignerID = signerId.Text;
            }

            var senderId = this.Find<TextBox>("SenderIdBox");
            if (senderId != null)
            {
                config.SenderID = senderId.Text;
            }

            var outputFolder = this.Find<TextBox>("OutputFolderBox");
            if (outputFolder != null)
            {
                config.OutputFolder = outputFolder.Text;
            }

            var save = config.Save();

            if(save.Success)
            {
                NotifyConfigChanges();
                SaveResultNotification("The configuration was saved successfully. Returning you to the main page.", true);
                return;
            }

            SaveResultNotification("Saving the configuration failed!. Please try again.", false);
        }

        /// <summary>
        /// Shows an OK-only message. Pressing OK hides the reset button and goes back to the main
        /// view only when backToMain is true. Nothing is shown if there is no main window.
        /// </summary>
        public void SaveResultNotification(string Message, bool backToMain)
        {
            MainWindow mainWindow = WindowUtils.GetMainWindow();
            
            if(mainWindow != null)
            {
                MessageBox mb = mainWindow.Find<MessageBox>("MessageBox");
                mb.SetMessage(Message);
                mb.ShowOkButton();
                mb.HideCloseButton();

                mb.SetOkDelegate(
                    () =>
                    {
                        SetResetButtonVisibility(false);
                        if(backToMain)
                        {
                            mainWindow.BackToMainView();
                        }
                    }
                );

                mb.Show();
            }
        }

        /// <summary>
        /// Flips visibility, and a newly shown reset button takes focus, so its GotFocus handler
        /// disables the hamburger button.
        /// </summary>
        public void ToggleResetButton()
        {
            Button resetButton = this.Find<Button>("ResetButton");

            if(resetButton != null)
            {
                resetButton.IsVisible = !resetButton.IsVisible;

                if(resetButton.IsVisible)
                {
                    resetButton.Focus();
                }
            }
        }

        private void EnableHamburgerButton(bool enabled)
        {
            var hamburgerButton = this.Find<Button>("HamburgerButton");

            if (hamburgerButton != null)
            {
                hamburgerButton.IsEnabled = enabled;
            }
        }

        /// <summary>
        /// Asks for confirmation with both OK and Close. Close only restores the button states and
        /// leaves the config untouched.
        /// </summary>
        public void ResetConfigClick()
        {
            MainWindow mainWindow = WindowUtils.GetMainWindow();
            if (mainWindow != null)
            {
                MessageBox mb = mainWindow.Find<MessageBox>("MessageBox");
                mb.SetMessage("You are about to reset all values to default and return to the main page.");

                mb.ShowOkButton();
                mb.ShowCloseButton();

                mb.SetOkDelegate(
                    () =>
                    {
                        IConfig config = ConfigInstance.GetInstance();
                        // Defaults are saved immediately, and the boxes are reloaded only when the
                        // save succeeded.
                        config.SetDefault();

                        var result = config.Save();
                        if(result.Success)
                        {
                            NotifyConfigChanges();
                            LoadConfig();
                        }
                        else
                        {
                            SaveResultNotification("Saving the configuration failed!. Please try again.", false);
                        }

                        SetResetButtonVisibility(false);
                        EnableHamburgerButton(true);
                        // Runs whether or not the save succeeded.
                        mainWindow.BackToMainView();
                    }
                );

                mb.SetCloseDelegate(
                    () =>
                    {
                        SetResetButtonVisibility(false);
                        EnableHamburgerButton(true);
                    }
                );

                mb.Show();
            }
        }

        public void SaveButtonClick()
        {
            SaveConfig();
        }

        public void BackButtonClick()
        {
            //clear any pending changes 
            LoadConfig();
            //exit View
            SetResetButtonVisibility(false);
            // Does nothing when no main window is found.
            WindowUtils.GetMainWindow()?.BackToMainView();
        }

        /// <summary>
        /// Sets an explicit state, unlike ToggleResetButton, so callers can hide the button
        /// whatever its current visibility.
        /// </summary>
        private void SetResetButtonVisibility(bool visible)
        {
            Button resetButton = this.Find<Button>("ResetButton");
            if (resetButton != null)
            {
                resetButton.IsVisible = visible;
            }
        }
    }
}
