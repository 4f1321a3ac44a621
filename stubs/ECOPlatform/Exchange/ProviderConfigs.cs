// Stand-in for the platform's Exchange provider configurations: each keeps what the Exchange
// stand-ins read (login, mailbox address, version, password, authentication).
using System;
using Microsoft.Exchange.WebServices.Data;
using welvitec.Exchange;

namespace welvitec.ECOPlatform.Service.Core.Exchange
{
    public abstract class ExchangeProviderConfig
    {
        protected ExchangeProviderConfig(string login, string targetEmail, DefaultAuthService auth)
        {
            Login = login;
            TargetEmail = targetEmail;
            Auth = auth;
        }

        public string Login { get; private set; }
        public string TargetEmail { get; private set; }
        public DefaultAuthService Auth { get; private set; }

        /// <summary>Whether the mailbox takes these credentials.</summary>
        internal virtual bool OpensMailbox
        {
            get { return Auth != null; }
        }
    }

    public class EWSProviderConfig : ExchangeProviderConfig
    {
        public enum MailboxAccessType
        {
            UseDefaultAccess,
            Impersonate
        }

        public EWSProviderConfig(ExchangeStoreType storeType, string login, string password, string domain,
            DefaultAuthService auth, string targetEmail, string directUrl, string autodiscoverUrl, bool isAutodiscover,
            bool trustCertificates, MailboxAccessType accessType, ExchangeVersion version, string office365Url)
            : base(login, targetEmail, auth)
        {
            Password = password;
            Version = version;
        }

        public string Password { get; private set; }
        public ExchangeVersion Version { get; private set; }

        internal override bool OpensMailbox
        {
            get { return base.OpensMailbox || !string.IsNullOrEmpty(Password); }
        }
    }

    public class ExchangeGraphApiProviderConfig : ExchangeProviderConfig
    {
        public ExchangeGraphApiProviderConfig(ExchangeStoreType storeType, string login, string targetEmail,
            string accessToken, DateTime accessTokenExpiresOn, string graphApiUrl, string office365Url,
            DefaultAuthService auth, EWSProviderConfig.MailboxAccessType accessType)
            : base(login, targetEmail, auth)
        {
        }
    }
}
