using welvitec.Exchange;

namespace welvitec.Setup.ViewModel.Initialization
{
    /// <summary>
    /// The Exchange environment that the wizard sets up: Office 365 unless set.
    /// </summary>
    internal sealed class ExchangeEnvironmentOptionsViewModel
    {
        public ExchangeEnvironmentType EnvironmentType { get; set; } = ExchangeEnvironmentType.Office365;
    }
}
