// Stand-in for the EWS managed API's ExchangeVersion enum (the API is not served here); same order.
namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1,
        Exchange2016
    }
}
