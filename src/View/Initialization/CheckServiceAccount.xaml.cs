using System.Windows;

namespace welvitec.Setup.View.Initialization
{
    /// <summary>
    /// Shown when the service mailbox check fails; Change mailbox also closes it.
    /// </summary>
    public partial class CheckServiceAccount : Window
    {
        public CheckServiceAccount()
        {
            InitializeComponent();
        }

        private void ChangeMailBox_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
