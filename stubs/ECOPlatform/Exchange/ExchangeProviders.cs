// Stand-in for the Exchange server and the platform's Exchange providers (a plain stand-in on the
// mailbox folders of Mailbox.cs): the primary address, the connection test and the providers.
using System;

namespace welvitec.ECOPlatform.Service.Core.Exchange
{
    public static class EWSProvider
    {
        /// <summary>The login's primary SMTP address: the login itself when it is one; null when the
        /// mailbox refuses the config or the login is no address.</summary>
        public static string GetPrimarySmtpAddress(EWSProviderConfig config, string login)
        {
            return config.OpensMailbox && login != null && login.Contains("@") ? login : null;
        }
    }

    public class ExchangeWebServiceCreator
    {
        public static ExchangeWebServiceCreator Instance { get; } = new ExchangeWebServiceCreator();

        public bool ConnectionExchangeServiseTest(EWSProviderConfig config, out bool wrongCredentials)
        {
            wrongCredentials = !config.OpensMailbox;
            return !wrongCredentials && Mailbox.Open(config) != null;
        }
    }

    public static class ExchangeProviderCreator
    {
        public static ExchangeProvider CreateInstance(ExchangeProviderConfig config)
        {
            return new ExchangeProvider(config);
        }
    }

    public sealed class ExchangeProvider : IDisposable
    {
        private readonly ExchangeProviderConfig _config;

        internal ExchangeProvider(ExchangeProviderConfig config)
        {
            _config = config;
        }

        /// <summary>The path of the default folder in the mailbox.</summary>
        public string GetDefaultFolder(welvitec.Exchange.Content.DefaultFolderType folderType)
        {
            return Mailbox.Folder(_config, folderType.ToString());
        }

        public void Dispose()
        {
        }
    }
}
