using System.Windows;

namespace welvitec.Setup.Common
{
    /// <summary>
    /// Message boxes over the main window, shown on the UI thread whichever thread asks.
    /// </summary>
    public static class DialogService
    {
        public static void ShowNotification(string message, string caption = null)
        {
            Show(message, caption ?? string.Empty, MessageBoxImage.Information);
        }

        public static void ShowError(string message)
        {
            Show(message, "Error", MessageBoxImage.Error);
        }

        private static void Show(string message, string caption, MessageBoxImage image)
        {
            Application.Current.Dispatcher.Invoke(() =>
                MessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK, image));
        }
    }
}
