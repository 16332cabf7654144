/*
 * Runs the certificate request form: it fills the country list and default control values, keeps
 * the User ID in step with the shared configuration, and turns the form's values into a
 * certificate request. A click on the request button builds the parameters, validates them in a
 * fixed order, and either shows the first problem or calls the controller and shows a message that
 * depends on the result code. The static configuration-changed event and the back button both
 * re-apply the configured signer ID, so that value is never left at the cleared default.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Input;
using SecureClientCore;
using AvaloniaGUI.Models;
using System.Collections.Generic;
using Solsalia.Views;
using Avalonia.Layout;
using System;
using System.Threading.Tasks;
using Avalonia.Controls.Presenters;

namespace AvaloniaGUI.Views
{
    public class CertificateView : UserControl
    {
        /// <summary>
        /// Created once per view in the constructor and used only by GetCertButtonClick.
        /// </summary>
        private IGenerateCertificateController certController;

        /// <summary>
        /// These values are read by GetCertButtonClick and CheckUserInputs; within this class only
        /// UserId is assigned, from the configuration.
        /// </summary>
        public bool SaveToFile { get; set; }
        public string Reciever { get; set; } = "";
        public string UserId { get; set; } = "";
        public string SMSCode { get; set; } = "";
        public int CountryIndex { get; set; } = -1;
        public string Password { get; set; } = "";
        public string Password2 { get; set; } = "";
        public int KeyLengthIndex { get; set; }
        public int HashAlgoIndex { get; set; }

        /// <summary>
        /// UpdateOnConfig runs before the XAML is loaded, so at that point only the UserId property
        /// gets the signer ID; SetDefaults applies it to the text box once the controls exist.
        /// </summary>
        public CertificateView()
        {
            certController = new GenerateCertificateController();
            UpdateOnConfig();
            this.InitializeComponent();
            // Clicking anywhere on the view moves focus to the view itself, away from the input
            // controls.
            this.PointerPressed += (a, b) =>
            {
                this.Focus();
            };
            // Any later configuration change re-applies the signer ID to the property and the text
            // box.
            MainWindow.OnConfigChanged += UpdateOnConfig;
        }

        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// Country items must be loaded before SetDefaults, which clears the country selection to
        /// index -1.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            LoadCountyCodes();
            SetDefaults();
        }

        private void LoadCountyCodes()
        {
            ComboBox? comboList = this.Find<ComboBox>("CountryCombo");
            // add values
            List<ComboBoxItem> comboItems = new List<ComboBoxItem>();
            if (comboList != null)
            {
                // Every entry that starts with "SE" is followed by a disabled, non-focusable item
                // holding a Separator, so that item can't be selected.
                foreach(string code in IGenerateCertificateController.COUNTRY_CODES)
                {
                    var item = new ComboBoxItem();
                    item.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                    item.Content = code;
                    comboItems.Add(item);
                    // add separator
                    if(code.StartsWith("SE"))
                    {
                        var separatorItem = new ComboBoxItem();
                        separatorItem.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        Separator separator = new Separator();
                        separator.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
                        separatorItem.Content = separator;
                        separatorItem.Focusable = false;
                        separatorItem.IsEnabled = false;
                        comboItems.Add(separatorItem);
                    }
                } 
                // The whole list is assigned at once; if the combo box isn't found, no items are
                // loaded.
                comboList.ItemsSource = comboItems;
            }
        }

        /// <summary>
        /// Overwrites the UserId property and the ID text box with the configured signer ID,
        /// dropping whatever the user typed.
        /// </summary>
        private void UpdateOnConfig()
        {
            IConfig config = ConfigInstance.GetInstance();
            // set signerId 
            UserId = config.SignerID;
            TextBox? signerTextBox = this.Find<TextBox>("IdTextBox");
            
            if (signerTextBox != null)
            {
                signerTextBox.Text = config.SignerID;
            }
        }

        /// <summary>
        /// The ID box is first cleared and then refilled by UpdateOnConfig, so it ends up holding
        /// the configured signer ID; key and hash default to the second item of their lists.
        /// </summary>
        private void SetDefaults()
        {
            SetTextValue("NameTextBox", "");
            SetTextValue("IdTextBox", "");
            SetTextValue("SMSTextBox", "");
            SetComboBoxValue("CountryCombo", -1);
            SetRadioButtons("SaveStoreRadio", true);
            SetTextValue("PasswordTextBox", "");
            SetTextValue("Password2TextBox", "");
            SetComboBoxValue("KeyCombo", 1);
            SetComboBoxValue("HashCombo", 1);
            UpdateOnConfig();
        }

        /// <summary>
        /// Each setter looks the control up by name and does nothing if it isn't found.
        /// </summary>
        private void SetTextValue(string componentName, string value)
        {
            TextBox? text = this.Find<TextBox>(componentName);
            if (text != null)
            {
                text.Text = value;
            }
        }

        private void SetComboBoxValue(string componentName, int selectedIndex)
        {
            ComboBox? combo = this.Find<ComboBox>(componentName);
            if (combo != null)
            {
                combo.SelectedIndex = selectedIndex;
            }
        }

        private void SetRadioButtons(string componentName, bool isChecked)
        {
            RadioButton? radioButton = this.Find<RadioButton>(componentName);
            if (radioButton != null)
            {
                radioButton.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Returns the selected item's text unchanged; an empty string reaches the request
        /// parameters if nothing is selected.
        /// </summary>
        private string GetKeyLength()
        {
            // There should always be a default value for the key length
            // if for some reason there is no active value, send empty string
            string keyLength = "";
            ComboBox? keyCombo = this.Find<ComboBox>("KeyCombo");
            if (keyCombo != null && keyCombo.SelectedItem != null)
            {
                keyLength = ((ComboBoxItem)keyCombo.SelectedItem).Content.ToString() ?? "";
            }
            return keyLength;
        }

        /// <summary>
        /// Spaces are stripped from the selected text, so an item reading "SHA 256" would give
        /// "SHA256".
        /// </summary>
        private string GetHashAlgo()
        {
            // There should always be a default value for the hash algorithm
            // if for some reason there is no active value, send empty string
            string hashAlgo = "";
            ComboBox? hashCombo = this.Find<ComboBox>("HashCombo");
            if (hashCombo != null && hashCombo.SelectedItem != null)
            {
                var hashText = ((ComboBoxItem)hashCombo.SelectedItem).Content.ToString() ?? "";
                hashAlgo = hashText.Replace(" ", "");
            }
            return hashAlgo;
        }

        /// <summary>
        /// Takes the text before the first " - ", so an entry such as "FI - Finland" yields "FI";
        /// with no selection the result is empty, which CheckUserInputs rejects.
        /// </summary>
        private string GetCountryCode()
        {
            // get country code value from list items
            string countryCode = "";
            ComboBox? countryList = this.Find<ComboBox>("CountryCombo");
            if (countryList != null && countryList.SelectedItem != null)
            {
                countryCode = ((ComboBoxItem)countryList.SelectedItem).Content.ToString().Split(" - ")[0];
            }
            return countryCode;
        }
        /// <summary>
        /// Parameters are filled before validation, but the server address and file path are added
        /// only after the inputs pass.
        /// </summary>
        public async void GetCertButtonClick()
        {
            RequestCertParameters p = new RequestCertParameters();
            p.CertificateReceiver = Reciever;
            p.UserId = UserId;
            p.SMSActivationCode = SMSCode;
            p.CountryCode = GetCountryCode();
            p.SaveToFile = SaveToFile;
            p.UserPin = Password;
            p.KeyLength = GetKeyLength();
            p.HashAlgo = GetHashAlgo();

            // show messages window
            MessageBox messageBox = WindowUtils.GetMainWindow().Find<MessageBox>("MessageBox");
            // An empty string means every check passed; otherwise the message box shows that error
            // with only an OK button, and nothing is requested.
            string inputCheckError = CheckUserInputs();
            if (inputCheckError != "")
            {
                // stop if user inputs are not ok
                messageBox.SetMessage(inputCheckError);
                messageBox.ShowOkButton();
                messageBox.HideCloseButton();
                messageBox.SetOkDelegate(() => { });
                messageBox.Show();
                return;
            }

            var config = ConfigInstance.GetInstance();
            p.ServerAddress = config.CertServiceURL;
            // FilePath is set only when saving to a file; otherwise it keeps whatever
            // RequestCertParameters gives it by default.
            if (SaveToFile)
            {
                p.FilePath = config.OutputFolder;
            }
            // show message about requesting
            messageBox.SetMessage("Getting new certificate");
            // While the request runs, the box shows neither OK nor close, so the user can't
            // dismiss it until the result arrives.
            messageBox.HideCloseButton();
            messageBox.HideOkButton();
            messageBox.SetOkDelegate(() => { });
            messageBox.Show();

            // The call runs off the UI thread with the form disabled, so the progress message shows
            // and no key starts a second request meanwhile; its result, or the message of an
            // exception it throws, is then shown in the same box with the OK button back.
            IsEnabled = false;
            ResultObject result;
            try
            {
                result = await Task.Run(() => certController.RequestCertificate(p));
            }
            catch (Exception e)
            {
                result = new ResultObject(false, e.Message);
            }
            IsEnabled = true;
            messageBox.SetMessage(GetCertificateUserResultMessage(result, SaveToFile));
            messageBox.ShowOkButton();
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported, so for example an empty User
        /// ID is reported before any SMS code problem.
        /// </summary>
        private string CheckUserInputs()
        {
            if (Reciever == "")
            {
                return "Please enter the name of the certificate receiver exactly as stated in the Corporate Cash Management or Web Services agreement.";
            }
            else if (UserId == "")
            {
                return "Please enter a valid User ID / Signer ID.";
            }
            else if (UserId.Length > InputVerifier.ID_MAX_LENGTH)
            {
                return $"Please correct the User ID / Signer ID, maximum length is {InputVerifier.ID_MAX_LENGTH} characters.";
            }
            else if (!InputVerifier.LetterAndDigitsOnly(UserId))
            {
                return "Please correct the User ID / Signer ID, only digits and letters (A-Z) are allowed.";
            }
            else if (SMSCode == "")
            {
                return "Please enter the activation code received in an SMS from Miderel.";
            }
            else if (!InputVerifier.DigitsOnly(SMSCode))
            {
                return "Please correct the SMS activation code, it should consist of 10 digits received in an SMS from Miderel.";
            }
            else if (GetCountryCode() == "")
            {
                return "Please fill in the country code\n(e.g. FI, SE, ...).";
            }
            else if (SaveToFile)
            {
                if (!InputVerifier.PasswordRulesCheck(Password))
                {
                    return "The entered password does not fit the required complexity, please see the criteria on the certificate download page.";
                }
                if (Password != Password2)
                {
                    return "The passwords do not match, please make sure the password fields are matching.";
                }
            }
            // Reaching here means all checks passed.
            return "";
        }

        /// <summary>
        /// Resets the form before leaving so the next visit starts from the defaults plus the
        /// configured signer ID.
        /// </summary>
        public void BackButtonClick()
        {
            // some cleaning with signer ID - reset values
            SetDefaults();
            // The null-conditional call means nothing happens if no main window is returned.
            WindowUtils.GetMainWindow()?.BackToMainView();
        }

        /// <summary>
        /// On success the text depends only on the save target; on failure the result code picks
        /// the text, and only the default branch shows the raw code.
        /// </summary>
        private static string GetCertificateUserResultMessage(ResultObject certificateResult, bool saveToFile)
        {
            string returnMessage = "";
            if(certificateResult.Success)
            {
                if(saveToFile)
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
                switch(certificateResult.Code)
                {
                    // Code 32 covers two causes, told apart only by whether the message contains
                    // "revoked".
                    case (int)ResultCode.UNAUTHORIZED:
                        if(certificateResult.Message.Contains("revoked")) //cert revoked
                        {
                            returnMessage = "Certificate download failed due to revoked user certificate. Please make sure your Miderel certificate is up to date.";
                        }
                        else
                        {
                            returnMessage = "Certificate download failed due to incorrect User ID or no active SMS activation code.";
                        }
                        break;
                    // For code 33 the result message is taken to be the correct user name and is
                    // quoted back to the user.
                    case (int)ResultCode.NAME_MISMATCH:
                        returnMessage = "Certificate download failed due to wrong user name. Please correct the user name to: '" + certificateResult.Message + "' and then try again.";
                        break;
                    case (int)ResultCode.ACTIVATION_CODE_MISMATCH:
                        returnMessage = "Certificate download failed due to wrong SMS activation code. Please correct the SMS activation code and then try again.";
                        break;
                    // Any other code shows the server message followed by the numeric code, for
                    // example "(Error code: 40)".
                    default:
                        returnMessage = "Unexpected error ocurred: " + Environment.NewLine + certificateResult.Message + " (Error code: " + certificateResult.Code.ToString() + ")";
                        break;
                }
            }
            
            return returnMessage;
        }
    }
}
