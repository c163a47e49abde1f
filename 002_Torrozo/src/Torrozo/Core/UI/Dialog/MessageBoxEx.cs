using System;
using System.Windows;
using System.Windows.Threading;

namespace Torrozo.Core.UI.Dialog
{
    /// <summary>
    /// Message boxes by level, with the description as text and the explanation below it. Error,
    /// warning and info boxes are posted to the UI thread and shown once it is free, so the caller
    /// goes on at once; ShowInfoNoDelay shows its box at once and returns when it is closed.
    /// </summary>
    public static class MessageBoxEx
    {
        public static void ShowError(string description, string explanation)
        {
            Post(description, explanation, MessageBoxImage.Error);
        }

        public static void ShowWarning(string description, string explanation)
        {
            Post(description, explanation, MessageBoxImage.Warning);
        }

        public static void ShowInfo(string description, string explanation)
        {
            Post(description, explanation, MessageBoxImage.Information);
        }

        public static void ShowInfoNoDelay(string description, string explanation)
        {
            Show(description, explanation, MessageBoxImage.Information);
        }

        private static void Post(string description, string explanation, MessageBoxImage image)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new Action(() => Show(description, explanation, image)));
        }

        private static void Show(string description, string explanation, MessageBoxImage image)
        {
            string text = string.IsNullOrEmpty(explanation) ? description : description + Environment.NewLine + Environment.NewLine + explanation;
            Window main = Application.Current.MainWindow;
            MessageBox.Show(text, main != null ? main.Title : "", MessageBoxButton.OK, image);
        }
    }
}
