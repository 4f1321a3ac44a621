using System;
using welvitec.Exchange;
using welvitec.Setup.ViewModel.Initialization;
using welvitec.Setup.ViewModel.Initialization.Office365;

namespace welvitec.Setup.Common
{
    /// <summary>
    /// The page order: service mailbox page, point of contact page, end. A null Uri closes the wizard.
    /// </summary>
    public static class Mapper
    {
        private static readonly Uri ServiceMailboxPage = new Uri("View/Initialization/ServiceMailboxPage.xaml", UriKind.Relative);
        private static readonly Uri PointOfContactPage = new Uri("View/Initialization/PointOfContactPage.xaml", UriKind.Relative);

        public class MapperItem
        {
            public MapperItem(Uri prevUri, Uri nextUri)
            {
                PrevUri = prevUri;
                NextUri = nextUri;
            }

            public Uri PrevUri { get; private set; }
            public Uri NextUri { get; private set; }
        }

        public static MapperItem Get(Type viewModel)
        {
            return Get(viewModel, ExchangeEnvironmentType.Office365);
        }

        /// <summary>
        /// No page comes before the service mailbox page, so its previous page is its own start. This
        /// program has pages for Office 365 only: elsewhere the point of contact page has no previous page.
        /// </summary>
        public static MapperItem Get(Type viewModel, ExchangeEnvironmentType environmentType)
        {
            var office365 = environmentType == ExchangeEnvironmentType.Office365;
            if (office365 && viewModel == typeof(ServiceMailboxViewModel))
                return new MapperItem(ServiceMailboxPage, PointOfContactPage);
            if (office365 && viewModel == typeof(PointOfContactViewModel))
                return new MapperItem(ServiceMailboxPage, null);
            return new MapperItem(null, null);
        }
    }
}
