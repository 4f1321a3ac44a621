/*
 * Builds an EWS provider config for the on-premise service mailbox from the platform
 * configuration's stored settings, decrypting the stored password with the SysUtil.BuildSalt salt.
 */
using Microsoft.Exchange.WebServices.Data;
using welvitec.Common.Utils;
using welvitec.ECOPlatform.Service.Core;
using welvitec.ECOPlatform.Service.Core.Exchange;
using welvitec.Exchange;

namespace welvitec.Setup.ViewModel.Initialization
{
    /// <summary>
    /// The on-premise service mailbox, as stored in the platform configuration.
    /// </summary>
    internal sealed class OnPremiseServiceMailboxViewModel
    {
        public EWSProviderConfig CurrentEwsConfig
        {
            get
            {
                // Built anew on each get, so it reflects the current settings; the stored integers
                // are cast to the enums unchecked, so an unknown number yields an undefined enum
                // value.
                return new EWSProviderConfig(
                    ExchangeStoreType.Ews,
                    Configuration_.EWSLogin, Configuration_.GetEWSPassword(SysUtil.BuildSalt()), Configuration_.EWSDomain, null,
                    Configuration_.EWSEmail, Configuration_.EWSDirectURL, string.Empty, Configuration_.EWSIsAutodiscover, true,
                    (EWSProviderConfig.MailboxAccessType)Configuration_.EWSMailboxAccessType,
                    (ExchangeVersion)Configuration_.EWSExchangeVersion,
                    Configuration_.Office356ExchangeUrl);
            }
        }
    }
}
