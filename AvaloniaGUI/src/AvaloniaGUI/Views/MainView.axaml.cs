/*
 * Avalonia user control whose constructor logs startup, loads its XAML markup, then calls
 * Utils.SaveEULA with LOCAL_PATH joined to MIDEREL_FOLDER.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using SecureClientCore;
using AvaloniaGUI.Models;

namespace AvaloniaGUI.Views
{
    public class MainView : UserControl
    {
        public MainView()
        {
            Log.WriteInfo("App start");
            InitializeComponent();
            // The two parts are joined by plain string concatenation, so LOCAL_PATH must already
            // end with a path separator.
            Utils.SaveEULA(ConfigInstance.LOCAL_PATH + ConfigInstance.MIDEREL_FOLDER);
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
