/*
 * Combo-box entry pairing display text with a RefreshTokenDescriptor tag; everything beyond the
 * constructor comes from ComboItemModel.
 */
using welvitec.Common;
using welvitec.Setup.Model.Initialization;

namespace welvitec.Setup.ViewModel.Initialization.Office365
{
    public class AvailableCredentialsComboItemModel : ComboItemModel<RefreshTokenDescriptor>
    {
        public AvailableCredentialsComboItemModel(string text, RefreshTokenDescriptor tag) : base(text, tag)
        {
        }
    }
}
