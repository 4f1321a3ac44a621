// Stand-in for the platform's refresh token library: what the service mailbox authenticates with,
// either a raw refresh token from the browser sign-in or a stored credential (certificate or app secret).
using System;
using System.Linq;
using Newtonsoft.Json;
using welvitec.ECOPlatform.Service.Core.Managers.GlobalConfiguration;

namespace welvitec.Common
{
    public class RefreshTokenDescriptor
    {
        public enum CrendetialType
        {
            Certificate,
            AppSecret
        }

        public class CredentialModel
        {
            public Guid Id { get; set; }
            public string AppId { get; set; }
            public string Certificate { get; set; }
            public DateTime ExpiresOn { get; set; }
            public string Orgnaization { get; set; }
            public string Password { get; set; }
            public string TenantId { get; set; }
            public string TenantName { get; set; }
            public CrendetialType Type { get; set; }
            public string AppSecret { get; set; }
        }

        public Guid? CredentialId { get; set; }
        public string TenantId { get; set; }
        public DateTime ExpairesOn { get; set; }
        public CredentialModel Credential { get; set; }
        public string RefreshToken { get; set; }

        public static RefreshTokenDescriptor GetRefreshToken(string refreshToken)
        {
            return new RefreshTokenDescriptor { RefreshToken = refreshToken };
        }
    }

    public class RefreshTokenBuilder
    {
        public static RefreshTokenBuilder Create()
        {
            return new RefreshTokenBuilder();
        }

        /// <summary>
        /// The JSON that the wizard stores for a credential gives its id and tenant, and the credential
        /// itself comes from the credential store; any other text is a raw refresh token.
        /// </summary>
        public RefreshTokenDescriptor Build(string stored)
        {
            if (stored == null || !stored.TrimStart().StartsWith("{"))
                return RefreshTokenDescriptor.GetRefreshToken(stored);

            var token = JsonConvert.DeserializeObject<RefreshTokenDescriptor>(stored);
            var credential = CredentialsManager.Instance.GetAll().FirstOrDefault(c => c.Id == token.CredentialId);
            if (credential != null)
            {
                token.Credential = new RefreshTokenDescriptor.CredentialModel
                {
                    Id = credential.Id,
                    AppId = credential.AppId,
                    Certificate = credential.Certificate,
                    ExpiresOn = credential.ExpiresOn.GetValueOrDefault(DateTime.Now),
                    Orgnaization = credential.Orgnaization,
                    Password = credential.Password,
                    TenantId = credential.TenantId,
                    TenantName = credential.TenantName,
                    Type = credential.Type,
                    AppSecret = credential.AppSecret
                };
            }
            return token;
        }
    }
}
