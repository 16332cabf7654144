/*
 * Implements an in-view message panel that shows text and runs a caller-supplied action when its
 * OK or Close button is pressed. Callers set the message, labels, button visibility and delegates,
 * then call Show. Either button hides the panel and clears both delegates, so a registered action
 * runs once and must be set again before the next showing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;


namespace AvaloniaGUI.Views
{
    public class MessageBox : UserControl
    {
        public delegate void NoParamDelegate();


        private NoParamDelegate? okButtonDelegate_;
        private NoParamDelegate? closeButtonDelegate_;

        public MessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The XAML must be loaded before the Find calls, since the named buttons exist only after
        /// loading.
        /// </summary>
        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);

            this.Find<Button>("OkButton").Click += OkButton_Click;
            this.Find<Button>("CloseButton").Click += CloseButton_Click;
        }

        private void OkButton_Click(object? sender, RoutedEventArgs e)
        {
            // Hiding first lets the delegate call Show or SetOkButtonLabel without Hide undoing it
            // afterwards.
            Hide();
            // Cleared first, so that the delegate may set the next OK action (as signing does)
            NoParamDelegate? okDelegate = okButtonDelegate_;
            ClearAllDelegates();
            if(okDelegate is not null)
                okDelegate();
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            Hide();
            if (closeButtonDelegate_ is not null)
                closeButtonDelegate_();
            // Clearing here runs after the delegate, so any delegate it registers is discarded.
            ClearAllDelegates();
        }

        public void SetMessage(string message)
        {
            this.Find<TextBlock>("Message").Text = message;
        }

        /// <summary>
        /// Replaces any previous OK action, because only one is held.
        /// </summary>
        public void SetOkDelegate(NoParamDelegate del)
        {
            okButtonDelegate_ = del;
        }
        public void ClearOkDelegate()
        {
            okButtonDelegate_ = null;
        }

        public void SetCloseDelegate(NoParamDelegate del)
        {
            closeButtonDelegate_ = del;
        }

        public void ClearAllDelegates()
        {
            okButtonDelegate_ = null;
            closeButtonDelegate_ = null;
        }

        public void Hide()
        {
            this.IsVisible = false;

            // Each hide resets a custom OK label, so callers set it again before every Show.
            SetOkButtonLabel("Ok");
        }

        public void Show()
        {
            this.IsVisible = true;
        }

        public void HideCloseButton()
        {
            this.Find<Button>("CloseButton").IsVisible = false;
        }
        public void ShowCloseButton()
        {
            this.Find<Button>("CloseButton").IsVisible = true;
        }

        public void HideOkButton()
        {
            this.Find<Button>("OkButton").IsVisible = false;
        }

        public void ShowOkButton()
        {
            this.Find<Button>("OkButton").IsVisible = true;
        }

        public void SetOkButtonLabel(string label)
        {
            this.Find<Button>("OkButton").Content = label;
        }
    }
}
