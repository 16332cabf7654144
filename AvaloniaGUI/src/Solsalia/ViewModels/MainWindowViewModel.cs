/*
 * View model for the main window, exposing a fixed greeting string.
 */
using ReactiveUI;

namespace Solsalia.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        public string Greeting => "Welcome to Avalonia!";
    }
}
