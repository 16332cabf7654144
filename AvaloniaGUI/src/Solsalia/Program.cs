/*
 * Starts the desktop application: Main builds the Avalonia app with App as its application class
 * and runs it under the classic desktop lifetime, which App then uses to create the main window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System;

namespace Solsalia
{
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.
        [STAThread]
        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .UseReactiveUI()
                .LogToTrace();
    }
}
