/*
 * Looks up the application's main window through the classic desktop lifetime.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Solsalia.Views;

namespace AvaloniaGUI.Models
{
    class WindowUtils
    {
        public static MainWindow GetMainWindow()
        {
            MainWindow mainWindow = null;
            // Returns null outside a classic desktop lifetime or when the main window is not a
            // MainWindow.
            if (Application.Current.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                mainWindow = desktop.MainWindow as MainWindow;
            }

            return mainWindow;
        }
    }
}
