/*
 * Hands out the wizard's view models through MvvmLight's SimpleIoc default container: the private
 * constructor registers the four types once, and each property asks the container for its type,
 * which SimpleIoc creates on the first request and then returns as the same instance.
 */
using GalaSoft.MvvmLight.Ioc;
using welvitec.Setup.ViewModel.Initialization;

namespace welvitec.Setup.ViewModel
{
    /// <summary>
    /// The view models of the wizard, one shared instance each, created on first use.
    /// </summary>
    internal sealed class ViewModelLocator
    {
        public static ViewModelLocator Current { get; } = new ViewModelLocator();

        /// <summary>
        /// Runs only through Current, once, so every type is registered before any property below
        /// can call GetInstance.
        /// </summary>
        private ViewModelLocator()
        {
            SimpleIoc.Default.Register<ExchangeEnvironmentOptionsViewModel>();
            SimpleIoc.Default.Register<Initialization.Office365.ServiceMailboxViewModel>();
            SimpleIoc.Default.Register<OnPremiseServiceMailboxViewModel>();
            SimpleIoc.Default.Register<PointOfContactViewModel>();
        }

        public ExchangeEnvironmentOptionsViewModel ExchangeEnvironmentOptions
        {
            get { return SimpleIoc.Default.GetInstance<ExchangeEnvironmentOptionsViewModel>(); }
        }

        public Initialization.Office365.ServiceMailboxViewModel ServiceMailbox
        {
            get { return SimpleIoc.Default.GetInstance<Initialization.Office365.ServiceMailboxViewModel>(); }
        }

        public OnPremiseServiceMailboxViewModel OnPremiseServiceMailbox
        {
            get { return SimpleIoc.Default.GetInstance<OnPremiseServiceMailboxViewModel>(); }
        }

        public PointOfContactViewModel PointOfContact
        {
            get { return SimpleIoc.Default.GetInstance<PointOfContactViewModel>(); }
        }
    }
}
