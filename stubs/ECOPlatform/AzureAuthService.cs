// Stand-in for the Microsoft sign-in service (a plain stand-in: no sign-in server is rebuilt).
// It exchanges an authorization code for a token issued for that code; an empty code is refused.
using System;
using System.Security.Cryptography;
using System.Text;

namespace welvitec.ECOPlatform.Service.Core
{
    public class AzureAuthToken
    {
        public string refresh_token { get; set; }
        public string TenantId { get; set; }
        public string TenantName { get; set; }
    }

    public class AzureAuthService
    {
        private readonly AzureUrlsConfig _urls;

        public AzureAuthService(AzureUrlsConfig urls)
        {
            _urls = urls;
        }

        public AzureAuthToken Authenticate(string code, TokenResources resources, string redirectUrl, bool graphOnly)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentException("No authorization code was given.", nameof(code));

            using (var md5 = MD5.Create())
            {
                var tenant = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(code)));
                return new AzureAuthToken
                {
                    refresh_token = Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("|", code, resources, redirectUrl, graphOnly, _urls.GraphApiUrl))),
                    TenantId = tenant.ToString(),
                    TenantName = "tenant-" + tenant.ToString("N").Substring(0, 8)
                };
            }
        }
    }
}
