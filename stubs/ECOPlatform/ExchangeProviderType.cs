// Stand-in for the platform's provider types; the provider type itself is stored as an int.
namespace welvitec.ECOPlatform.Core.Configuration
{
    public static class ExchangeProviderType
    {
        public const int GraphApi = 4;
    }
}
