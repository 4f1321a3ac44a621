using Microsoft.Exchange.WebServices.Data;

namespace welvitec.Setup.Model.Initialization
{
    /// <summary>
    /// Combo box entry that pairs a display text with an Exchange version tag.
    /// </summary>
    public class ExchangeVersionComboItemModel : ComboItemModel<ExchangeVersion>
    {
        public ExchangeVersionComboItemModel(string text, ExchangeVersion tag) : base(text, tag)
        {
        }
    }
}
