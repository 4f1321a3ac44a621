// Stand-in for the platform's service mailbox installer: creates the service folders in the
// mailbox (see Exchange/Mailbox.cs) and reports each step.
using System;
using welvitec.ECOPlatform.Service.Core.Exchange;

namespace welvitec.ECOPlatform.Service.Core
{
    public class ServiceMailboxInitializerStateEventArgs : EventArgs
    {
        public string Message { get; set; }
        public Exception Error { get; set; }
    }

    public class ServiceMailboxInitializer
    {
        private readonly ExchangeProviderConfig _config;

        public ServiceMailboxInitializer(ExchangeProviderConfig config)
        {
            _config = config;
        }

        public event EventHandler<ServiceMailboxInitializerStateEventArgs> ServiceMailboxInitializerState;

        /// <summary>False, after an error state, when the mailbox refuses the config.</summary>
        public bool RunInstallation()
        {
            try
            {
                foreach (var folder in Mailbox.ServiceFolders)
                {
                    Report(new ServiceMailboxInitializerStateEventArgs { Message = "Creating the folder " + folder + "..." });
                    Mailbox.Folder(_config, folder);
                }
                return true;
            }
            catch (Exception ex)
            {
                Report(new ServiceMailboxInitializerStateEventArgs { Error = ex });
                return false;
            }
        }

        private void Report(ServiceMailboxInitializerStateEventArgs state)
        {
            ServiceMailboxInitializerState?.Invoke(this, state);
        }
    }
}
