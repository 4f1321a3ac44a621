using welvitec.ECOPlatform.Service.Core.Exchange;

namespace welvitec.Setup.Model.Initialization
{
    /// <summary>
    /// Combo box entry that pairs a display text with a mailbox access type tag.
    /// </summary>
    public class ExchangeTypeComboItemModel : ComboItemModel<EWSProviderConfig.MailboxAccessType>
    {
        public ExchangeTypeComboItemModel(string text, EWSProviderConfig.MailboxAccessType tag) : base(text, tag)
        {
        }
    }
}
