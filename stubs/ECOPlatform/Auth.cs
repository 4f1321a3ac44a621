// Stand-in for the platform's authentication library: what a service mailbox authenticates with,
// the token cache, the token resources and the Graph search settings.
using System.Collections.Concurrent;
using welvitec.Common;

namespace welvitec.ECOPlatform.Service.Core
{
    public enum TokenResources
    {
        Office365,
        Graph
    }

    public class DefaultAuthService
    {
        public DefaultAuthService(string credentialId, RefreshTokenDescriptor token, AzureUrlsConfig urls)
        {
            CredentialId = credentialId;
            Token = token;
            Urls = urls;
        }

        public string CredentialId { get; private set; }
        public RefreshTokenDescriptor Token { get; private set; }
        public AzureUrlsConfig Urls { get; private set; }
    }

    public class TokenStorage
    {
        private readonly ConcurrentDictionary<string, string> _accessTokens = new ConcurrentDictionary<string, string>();

        public static TokenStorage Instance { get; } = new TokenStorage();

        public void Clear()
        {
            _accessTokens.Clear();
        }
    }

    public class GraphApiConfig
    {
        public GraphApiConfig(string login, string password, string tenantName, string tenantId, string clientId,
            RefreshTokenDescriptor token, string graphApiUrl)
        {
            Login = login;
            Password = password;
            TenantName = tenantName;
            TenantId = tenantId;
            ClientId = clientId;
            Token = token;
            GraphApiUrl = graphApiUrl;
        }

        public string Login { get; private set; }
        public string Password { get; private set; }
        public string TenantName { get; private set; }
        public string TenantId { get; private set; }
        public string ClientId { get; private set; }
        public RefreshTokenDescriptor Token { get; private set; }
        public string GraphApiUrl { get; private set; }
    }
}
