/*
 * Provides the certificate renewal screen: the user ID comes from the configuration and is
 * refreshed whenever that configuration changes, while the other inputs are bound properties. A
 * click on the renew button validates the inputs and shows any problem in the main window's shared
 * message box. Otherwise it adds the service address and, for file output, the output folder, then
 * calls the certificate controller and turns its result into a user message. The back button
 * resets the form before leaving the view.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using AvaloniaGUI.Models;
using Solsalia.Views;
using SecureClientCore;

namespace AvaloniaGUI.Views
{
    public class RenewView : UserControl
    {
        /// <summary>
        /// Created once per view and reused for every renewal request.
        /// </summary>
        private IGenerateCertificateController certController;

        /// <summary>
        /// Decides whether the password rules are checked and whether an output folder is sent with
        /// the request.
        /// </summary>
        public bool SaveToFile { get; set; }

        /// <summary>
        /// These start as empty strings, so the validation can compare them with "" without
        /// checking for null first.
        /// </summary>
        public string UserId { get; set; } = "";
        public string Password { get; set; } = "";
        public string Password2 { get; set; } = "";

        public RenewView()
        {
            certController = new GenerateCertificateController();
            // This runs before the XAML is loaded, so the text box may not exist yet; the null
            // check in UpdateOnConfig then skips the box and sets only the property.
            UpdateOnConfig();
            InitializeComponent();

            this.PointerPressed += (a, b) => { this.Focus(); };
            // Keeps the user ID in step with later configuration changes.
            MainWindow.OnConfigChanged += UpdateOnConfig;
        }

        public event PropertyChangingEventHandler PropertyChanging;

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Copies the configured signer ID into both the property and the visible text box, so the
        /// two stay in agreement.
        /// </summary>
        private void UpdateOnConfig()
        {
            IConfig config = ConfigInstance.GetInstance();
            this.UserId = config.SignerID;
            TextBox signerIdInputField = this.Find<TextBox>("IdTextBox");
            if (signerIdInputField != null)
            {
                signerIdInputField.Text = config.SignerID;
            }
        }

        private void SetDefaults()
        {
            // The ID box is cleared here but is filled again at the end by UpdateOnConfig, so
            // after a reset it shows the configured signer ID.
            SetTextValue("IdTextBox", "");
            SetRadioButtons("SaveStoreRadio", true);
            SetTextValue("PasswordTextBox", "");
            SetTextValue("Password2TextBox", "");
            UpdateOnConfig();
        }

        private void SetTextValue(string componentName, string value)
        {
            TextBox component = this.Find<TextBox>(componentName);
            if (component != null)
            {
                component.Text = value;
            }
        }

        /// <summary>
        /// Sets IsChecked on the named radio button; a missing control is ignored.
        /// </summary>
        private void SetRadioButtons(string componentName, bool isChecked)
        {
            RadioButton component = this.Find<RadioButton>(componentName);
            if (component != null)
            {
                component.IsChecked = isChecked;
            }
        }

        public async void GetCertButtonClick()
        {
            // The request is filled in from the current inputs before validation, but it is sent
            // only if CheckUserInputs returns an empty string.
            RequestCertParameters renewCertParams = new RequestCertParameters();
            renewCertParams.UserId = this.UserId;
            renewCertParams.SaveToFile = this.SaveToFile;
            renewCertParams.UserPin = this.Password;

            MessageBox messageBox = WindowUtils.GetMainWindow().Find<MessageBox>("MessageBox");
            string inputCheckError = CheckUserInputs();
            if (inputCheckError != "")
            {
                messageBox.SetMessage(inputCheckError);
                messageBox.ShowOkButton();
                messageBox.HideCloseButton();
                // An empty OK delegate makes the OK button simply close the error message.
                messageBox.SetOkDelegate(delegate { });
                messageBox.Show();
                return;
            }

            IConfig config = ConfigInstance.GetInstance();
            renewCertParams.ServerAddress = config.CertServiceURL;
            // FilePath is set only for file output; for the system store it is left unset.
            if (this.SaveToFile)
            {
                renewCertParams.FilePath = config.OutputFolder;
            }

            // With both buttons hidden, the box cannot be dismissed while the renewal call runs.
            messageBox.SetMessage("Getting new certificate");
            messageBox.HideCloseButton();
            messageBox.HideOkButton();
            messageBox.SetOkDelegate(delegate { });
            messageBox.Show();

            // The renewal call runs off the UI thread with the form disabled, so the progress
            // message shows and no key starts a second request meanwhile; a call that throws ends
            // with its message, so the box gets its OK button back.
            IsEnabled = false;
            ResultObject certResult;
            try
            {
                certResult = await Task.Run(() => this.certController.RenewCertificate(renewCertParams));
            }
            catch (Exception e)
            {
                certResult = new ResultObject(false, e.Message);
            }
            IsEnabled = true;
            // The OK button appears again only once the result message has replaced the progress
            // text.
            messageBox.SetMessage(GetCertificateUserResultMessage(certResult, this.SaveToFile));
            messageBox.ShowOkButton();
        }

        /// <summary>
        /// Returns the first failed rule as a message, or "" if every check passes. For example,
        /// "ab-12" is not empty and, if it is within the length limit, it fails the
        /// letters-and-digits rule.
        /// </summary>
        private string CheckUserInputs()
        {
            if (this.UserId == "")
            {
                return "Please enter a valid User ID / Signer ID.";
            }
            if (this.UserId.Length > InputVerifier.ID_MAX_LENGTH)
            {
                return string.Format("Please correct the User ID / Signer ID, maximum length is {0} characters.", InputVerifier.ID_MAX_LENGTH);
            }
            if (!InputVerifier.LetterAndDigitsOnly(this.UserId))
            {
                return "Please correct the User ID / Signer ID, only digits and letters (A-Z) are allowed.";
            }
            if (this.SaveToFile)
            {
                // The password is checked only for file output. Complexity is tested before the
                // two entries are compared, so a weak password is reported even when both entries
                // match.
                if (!InputVerifier.PasswordRulesCheck(this.Password))
                {
                    return "The entered password does not fit the required complexity, please see the criteria on the certificate download page.";
                }
                if (this.Password != this.Password2)
                {
                    return "The passwords do not match, please make sure the password fields are matching.";
                }
            }
            return "";
        }

        public void BackButtonClick()
        {
            SetDefaults();
            WindowUtils.GetMainWindow()?.BackToMainView();
        }

        private static string GetCertificateUserResultMessage(ResultObject certificateResult, bool saveToFile)
        {
            string returnMessage = "";
            if (certificateResult.Success)
            {
                if (saveToFile)
                {
                    returnMessage = "New certificate successfully exported to file";
                }
                else
                {
                    returnMessage = "New certificate successfully imported to system store";
                }
            }
            else
            {
                switch (certificateResult.Code)
                {
                    case (int)ResultCode.UNAUTHORIZED:
                        // The case-sensitive search for "revoked" in the service message separates
                        // a revoked certificate from any other authorization failure.
                        if (certificateResult.Message.Contains("revoked"))
                        {
                            returnMessage = "Certificate download failed due to revoked user certificate. Please make sure your Miderel certificate is up to date.";
                        }
                        else
                        {
                            returnMessage = "Certificate download failed due to incorrect User ID or no active SMS activation code.";
                        }
                        break;

                    case (int)ResultCode.NAME_MISMATCH:
                        // For a name mismatch, the service message is shown to the user as the
                        // name to enter.
                        returnMessage = "Certificate download failed due to wrong user name. Please correct the user name to: '" + certificateResult.Message + "' and then try again.";
                        break;

                    case (int)ResultCode.ACTIVATION_CODE_MISMATCH:
                        returnMessage = "Certificate download failed due to wrong SMS activation code. Please correct the SMS activation code and then try again.";
                        break;

                    default:
                        // Any other code shows the raw service message together with its numeric
                        // code.
                        returnMessage = "Unexpected error ocurred: " + Environment.NewLine + certificateResult.Message + " (Error code: " + certificateResult.Code + ")";
                        break;
                }
            }

            return returnMessage;
        }
    }
}
