/*
 * Starts and ends the operator UI. Start-up runs Triton160UiSystem.Initialize, which builds the
 * main window hidden, runs the login and shows the main window only after a successful login. It
 * returns false when it fails, but true also when the login is cancelled or fails; either way the
 * program ends. Once the main window shows, closing it ends the program. Exit terminates the
 * system.
 */
using System.Windows;
using Torrozo.Core.Util;

namespace Torrozo.Triton160.UI
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The view manager's window is the first window made, so it is the MainWindow.
            if (!Singleton<Triton160UiSystem>.Instance.Initialize()
                || MainWindow == null || MainWindow.Visibility != Visibility.Visible)
            {
                Shutdown();
                return;
            }

            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Singleton<Triton160UiSystem>.Instance.Terminate();
            base.OnExit(e);
        }
    }
}
