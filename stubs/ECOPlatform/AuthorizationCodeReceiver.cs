// Stand-in for the licence server that issues authorization codes. It can't be had here, and
// nothing may pass it: it always refuses, and reports no url.
using System;

namespace welvitec.ECOPlatform.Service.Core
{
    public class AuthorizationCodeReceiver
    {
        public AuthorizationCodeReceiver(string serviceMailbox, string email, string firstName, string lastName,
            string company, string phone, string setupVersion)
        {
        }

        public string ReceiveAuthorizationCode(out string url)
        {
            throw new InvalidOperationException("The licence server refused the request: no authorization code was issued.");
        }
    }
}
