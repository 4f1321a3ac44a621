// Stand-in for the platform's Exchange library: the enums that the wizard names.
namespace welvitec.Exchange
{
    public enum ExchangeStoreType
    {
        Ews
    }

    public enum ExchangeEnvironmentType
    {
        Office365,
        OnPremise
    }
}

namespace welvitec.Exchange.Content
{
    public enum DefaultFolderType
    {
        Inbox
    }
}
