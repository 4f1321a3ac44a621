using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace welvitec.Setup.Common
{
    /// <summary>
    /// Base of the wizard pages: the header, the busy state and the navigation commands.
    /// </summary>
    public abstract class WizzardPageViewModelBase : ViewModelBase
    {
        private string _header;
        private bool _isBusy;
        private string _busyMessage;

        protected bool _canExecuteNextCommand;

        public string Header
        {
            get { return _header; }
            set { Set(ref _header, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { Set(ref _isBusy, value); }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { Set(ref _busyMessage, value); }
        }

        public RelayCommand NextCommand { get; protected set; }
        public RelayCommand PrevCommand { get; protected set; }
        public RelayCommand ChangeMailBoxCommand { get; protected set; }

        /// <summary>Called by the main window each time the page is navigated to.</summary>
        public abstract void Initialize();

        protected abstract void CreateCommands();

        protected abstract void CanExecuteWizzardCommands();

        protected void RaiseCanExecuteCommands()
        {
            NextCommand.RaiseCanExecuteChanged();
            PrevCommand.RaiseCanExecuteChanged();
        }
    }
}
