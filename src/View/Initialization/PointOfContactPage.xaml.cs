/*
 * Code-behind of the point of contact page: it shows the shared point of contact view model and,
 * when the primary email box loses focus, hands that view model the box's text.
 */
using System.Windows;
using System.Windows.Controls;
using welvitec.Setup.ViewModel;

namespace welvitec.Setup.View.Initialization
{
    public partial class PointOfContactPage : Page
    {
        public PointOfContactPage()
        {
            InitializeComponent();
            DataContext = ViewModelLocator.Current.PointOfContact;
        }

        private void PrimaryEmail_LostFocus(object sender, RoutedEventArgs e)
        {
            var pointOfContact = ViewModelLocator.Current.PointOfContact;
            // The contact is set before the focus command executes.
            pointOfContact.SetCustomContact(((TextBox)sender).Text);
            pointOfContact.PrimaryEmailFocusChangedCommand.Execute(null);
        }
    }
}
