// Stand-in for the platform's credential store. The real one reads a SQL Server database, which
// can't be had here: this one reads a JSON array of credentials from the file that the connection
// string's Data Source names.
using System;
using System.Data.Common;
using System.IO;
using Newtonsoft.Json;
using static welvitec.Common.RefreshTokenDescriptor;

namespace welvitec.ECOPlatform.Service.Core.Managers.GlobalConfiguration
{
    public class Credential
    {
        public Guid Id { get; set; }
        public string AppId { get; set; }
        public string Certificate { get; set; }
        public DateTime? ExpiresOn { get; set; }
        public string Orgnaization { get; set; }
        public string Password { get; set; }
        public string TenantId { get; set; }
        public string TenantName { get; set; }
        public CrendetialType Type { get; set; }
        public string AppSecret { get; set; }
    }

    public class CredentialsManager
    {
        public static CredentialsManager Instance { get; } = new CredentialsManager();

        public string DatabaseSQLConnectionStringDirect { get; set; }

        public Credential[] GetAll()
        {
            if (string.IsNullOrEmpty(DatabaseSQLConnectionStringDirect))
                return new Credential[0];

            var file = (string)new DbConnectionStringBuilder { ConnectionString = DatabaseSQLConnectionStringDirect }["Data Source"];
            return File.Exists(file) ? JsonConvert.DeserializeObject<Credential[]>(File.ReadAllText(file)) : new Credential[0];
        }
    }
}
