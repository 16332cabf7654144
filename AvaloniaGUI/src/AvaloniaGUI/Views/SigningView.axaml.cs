/*
 * A form for signing a file. The user picks the file through an open-file dialog, and the sender
 * and signer IDs are prefilled from the config singleton. Process validates the inputs and shows
 * the main window's shared MessageBox. The box's OK delegate then starts ClickSignButton, which
 * runs the signing on a worker thread and reports the result in the same box. The SignerId,
 * CustomerId and FilePath properties carry the state between these steps, and a config-change
 * event refreshes the two ID text boxes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia;
using Avalonia.Markup.Xaml;
using SecureClientCore;
using AvaloniaGUI.Models;
using Solsalia.Views;

namespace AvaloniaGUI.Views
{
    public class SigningView : UserControl
    {
        /// <summary>
        /// Created in the constructor and used only by ClickSignButton, where Sign is invoked
        /// inside Task.Run.
        /// </summary>
        ISignController signController;

        /// <summary>
        /// SignerId, CustomerId and FilePath are what CheckUserInputs validates and what is passed
        /// to Sign.
        /// </summary>
        public string SignerId { get; set; } = "";
        public string CustomerId { get; set; } = "";
        public string FilePath { get; set; } = "";
        public string FileName { get; set; } = "";

        public SigningView()
        {  
            signController = new SignController();
            InitializeComponent();

            // By setting the focussed control to "this", no controls are focussed (and therefor draw a border) when the view is opened
            this.PointerPressed += (a, b) => { Focus(); }; 
            // The handler is attached to a static event, so it runs for every config change while
            // this view exists.
            MainWindow.OnConfigChanged += UpdateOnConfig;
            // Runs after InitializeComponent because the setters look controls up by name, which
            // needs the XAML to be loaded.
            SetDefaults();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private void SetSignerIdTextBox(string value)
        {
            // Each setter looks its control up on every call and does nothing if no control has
            // that name.
            TextBox signerIdTextBox = this.Find<TextBox>("SignerIdTextBox");
            if (signerIdTextBox != null) {
                signerIdTextBox.Text = value;
            }
        }

        private void SetIdTextBox(string value)
        {
            TextBox idTextBox = this.Find<TextBox>("IdTextBox");
            if (idTextBox != null) {
                idTextBox.Text = value;
            }
        }       

        private void SetHashCombo(int index)
        {
            ComboBox hashCombo = this.Find<ComboBox>("HashCombo");
            if (hashCombo != null) {       
                hashCombo.SelectedIndex = index;
            }
        }       

        private void SetPathTextBox(string value)
        {
            TextBox pathTextBox = this.Find<TextBox>("PathTextBox");
            if (pathTextBox != null) {
                pathTextBox.Text = value;
            }
        }

        /// <summary>
        /// Returns the selected item's text with all spaces removed, so an item labelled "SHA 256"
        /// would yield "SHA256". It returns "" when there is no combo box, no selection, or the
        /// text converts to null. This assumes the items are ComboBoxItem instances.
        /// </summary>
        private string GetHash()
        {
            string res = "";
            ComboBox hashCombo = this.Find<ComboBox>("HashCombo");
            if (hashCombo != null)
            {
                if (hashCombo.SelectedItem != null)
                {
                    res = ((ComboBoxItem)hashCombo.SelectedItem).Content.ToString();

                    if (res != null)
                        res = res.Replace(" ", "");
                    else
                        res = "";
                }
            }

            return res;
        }

        /// <summary>
        /// Clears the chosen file, copies both IDs from the config into the text boxes and
        /// properties, and selects the second hash entry.
        /// </summary>
        private void SetDefaults()
        {
            IConfig config = ConfigInstance.GetInstance();
            
            SetPathTextBox("");
            FilePath = "";

            SetSignerIdTextBox(config.SignerID);
            SignerId = config.SignerID;

            SetIdTextBox(config.SenderID);
            CustomerId = config.SenderID;

            SetHashCombo(1);
        }

        /// <summary>
        /// Only the text boxes are refreshed here, and the chosen file and hash are left unchanged.
        /// </summary>
        private void UpdateOnConfig()
        {
            IConfig config = ConfigInstance.GetInstance();
            TextBox signerIdTextBox = this.Find<TextBox>("SignerIdTextBox");
            if (signerIdTextBox != null) {
                signerIdTextBox.Text = config.SignerID;
            }

            TextBox idTextBox = this.Find<TextBox>("IdTextBox");
            if (idTextBox != null) {
                idTextBox.Text = config.SenderID;
            }
        }

        public async void BrowseButtonClick()
        {
            IConfig config = ConfigInstance.GetInstance();
            OpenFileDialog openFileDialog = new OpenFileDialog();            
            try
            {
                // GetFullPath resolves a relative OutputFolder against the current directory. A
                // folder that does not exist, or a path that makes GetFullPath throw, falls back
                // to the MyComputer special folder.
                string startingDirectory = Path.GetFullPath(config.OutputFolder);
                openFileDialog.Directory = Directory.Exists(startingDirectory) ? startingDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            }
            catch (Exception ex)
            {
                Log.WriteError("Failed to retrieve full output folder path (" + ex.Message + "). Using 'MyComputer'.");
                openFileDialog.Directory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            }
            openFileDialog.Title = "Open";
            openFileDialog.AllowMultiple = false;
                
            FileDialogFilter allFileFilters = new FileDialogFilter();
            allFileFilters.Name = "All files (*)";
            allFileFilters.Extensions = new List<string> { "*" };
            openFileDialog.Filters.Add(allFileFilters);

            var result = await openFileDialog.ShowAsync(WindowUtils.GetMainWindow());
            // The result is null or empty when the dialog is cancelled, and then the previous
            // selection is kept. FilePath keeps the full path, while the text box shows only the
            // file name.
            if(result != null && result.Length > 0) {
                FilePath = result[0];
                SetPathTextBox(Path.GetFileName(FilePath));
            }
        }

        public void ProcessButtonClick()
        {
            MessageBox messageBox  = WindowUtils.GetMainWindow().Find<MessageBox>("MessageBox");
            string error = CheckUserInputs();
            // An empty string from CheckUserInputs means every check passed.
            if (error != "")
            {
                messageBox.SetMessage(error);
                messageBox.ShowOkButton();
                messageBox.HideCloseButton();
                // Replaces any delegate left over from an earlier prompt, so pressing OK on an
                // error message cannot start signing.
                messageBox.SetOkDelegate( () => {} );
                messageBox.Show();
            }
            else
            {
                messageBox.SetMessage("The file is ready to be signed");
                messageBox.ShowOkButton();
                messageBox.ShowCloseButton();
                messageBox.SetOkButtonLabel("Sign");
                // Pressing "Sign" calls ClickSignButton, which reuses this same message box.
                messageBox.SetOkDelegate(ClickSignButton);
                messageBox.Show();
            }
        }

        public async void ClickSignButton()
        {
            MessageBox messageBox  = WindowUtils.GetMainWindow().Find<MessageBox>("MessageBox");
            messageBox.SetMessage("Signing file...");
            // Both buttons stay hidden while signing, so the user cannot start a second run or
            // dismiss the progress message.
            messageBox.HideCloseButton();
            messageBox.HideOkButton();
            messageBox.SetOkDelegate( () => {} );
            messageBox.Show();

            IConfig config = ConfigInstance.GetInstance();
            // Signing runs off the UI thread, so the progress message shows meanwhile
            string hashAlgo = GetHash();
            ResultObject result = await Task.Run(() => signController.Sign(CustomerId, SignerId, FilePath, config.OutputFolder, hashAlgo));

            // Only a success installs a delegate that clears the chosen file. After a failure the
            // no-op delegate set above remains, so the file stays selected for another try.
            if (result.Success)
            {
                messageBox.SetOkDelegate( () => 
                {  
                    SetPathTextBox("");
                    FilePath = "";
                });
            }

            messageBox.SetMessage(result.Message);
            messageBox.ShowOkButton();
        }

        public void BackButtonClick()
        {
            SetDefaults();
            // SetDefaults has already reset the form, so the view is clean next time it is opened.
            // The null-conditional skips navigation when there is no main window.
            WindowUtils.GetMainWindow()?.BackToMainView();
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure is returned. For example, an empty
        /// Sender ID together with no file yields only the Sender ID message. The hash selection is
        /// checked last.
        /// </summary>
        private string CheckUserInputs()
        {
            if (CustomerId == "")
            {
                return "Please enter your Sender ID.";
            }

            if (CustomerId.Length > InputVerifier.ID_MAX_LENGTH)
            {
                return $"Please correct the Sender ID, maximum length is {InputVerifier.ID_MAX_LENGTH} characters.";
            }

            if (!InputVerifier.LetterAndDigitsOnly(CustomerId))
            {
                return "Please correct the Sender ID, only digits and letters (A-Z) are allowed.";
            }
            
            if (FilePath == "")   
            {
                return "Please select the file to sign using the Browse button.";
            }

            if (SignerId == "")
            {
                return "Please enter your Signer ID.";
            }

            if (SignerId.Length > InputVerifier.ID_MAX_LENGTH)
            {
                return $"Please correct the Signer ID, maximum length is {InputVerifier.ID_MAX_LENGTH} characters.";
            }

            if (!InputVerifier.LetterAndDigitsOnly(SignerId))
            {
                return "Please correct the Signer ID, only digits and letters (A-Z) are allowed.";
            }

            if (GetHash() == "")
            {
                return "Please select a hash algorithm for signing the input.";
            }

            return "";
        }
    }
}
