/*
 * Shows the shared service mailbox view model and copies the password box's text into it on each
 * change, as PasswordBox.Password can't be data-bound.
 */
using System.Windows;
using System.Windows.Controls;
using welvitec.Setup.ViewModel;

namespace welvitec.Setup.View.Initialization
{
    public partial class ServiceMailboxPage : Page
    {
        public ServiceMailboxPage()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Current.ServiceMailbox;
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ViewModelLocator.Current.ServiceMailbox.Password = password.Password;
        }
    }
}
