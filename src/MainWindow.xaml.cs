using System;
using System.Windows;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using welvitec.Setup.Common;
using welvitec.Setup.ViewModel.Initialization.Office365;

namespace welvitec.Setup
{
    /// <summary>
    /// Shows the wizard's pages: it goes to the page whose Uri a page sends, and closes on a null Uri.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Messenger.Default.Register<Uri>(this, uri =>
            {
                if (uri == null)
                    Close();
                else
                    frame.Navigate(uri);
            });
            frame.Navigate(Mapper.Get(typeof(ServiceMailboxViewModel)).PrevUri);
        }

        private void Frame_Navigated(object sender, NavigationEventArgs e)
        {
            ((WizzardPageViewModelBase)((FrameworkElement)e.Content).DataContext).Initialize();
        }
    }
}
