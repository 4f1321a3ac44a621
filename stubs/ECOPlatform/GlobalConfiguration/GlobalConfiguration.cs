// Stand-in for the platform's global configuration, kept in the service mailbox (see
// Exchange/Mailbox.cs): the primary contact, and the migration of the service folders from EWS to
// the Graph API folder structure.
using System;
using System.IO;
using Newtonsoft.Json;
using welvitec.ECOPlatform.Core.Communication.Contracts.GlobalConfiguration;
using welvitec.ECOPlatform.Core.Configuration;
using welvitec.ECOPlatform.Service.Core.Exchange;

namespace welvitec.ECOPlatform.Service.Core.GlobalConfiguration
{
    public sealed class GlobalConfigurationController : IDisposable
    {
        private const string PrimaryContactFile = "PrimaryContact.json";
        private readonly ExchangeProviderConfig _config;

        public GlobalConfigurationController(ExchangeProviderConfig config)
        {
            _config = config;
        }

        /// <summary>Null when the mailbox holds no contact.</summary>
        public PrimaryContact GetPrimaryContactInfo()
        {
            var file = Path.Combine(Mailbox.Folder(_config, Mailbox.ConfigurationFolder), PrimaryContactFile);
            return File.Exists(file) ? JsonConvert.DeserializeObject<PrimaryContact>(File.ReadAllText(file)) : null;
        }

        public void SavePrimaryContactInfo(PrimaryContact contact)
        {
            File.WriteAllText(Path.Combine(Mailbox.Folder(_config, Mailbox.ConfigurationFolder), PrimaryContactFile),
                JsonConvert.SerializeObject(contact));
        }

        public void Dispose()
        {
        }
    }

    public class GlobalConfigurationService
    {
        private const string GraphFolders = "Graph";

        /// <summary>
        /// Copies the service folders into the Graph folder structure and switches the provider to the
        /// Graph API. Not needed once the provider is the Graph API; an existing Graph structure is
        /// reported unless replace is set; a service folder the mailbox lacks is skipped.
        /// </summary>
        public FolderMigrationResult RunFolderMigration(ExchangeProviderConfig config, bool replace)
        {
            var result = new FolderMigrationResult();
            try
            {
                var mailbox = Mailbox.Open(config);
                var graph = Path.Combine(mailbox, GraphFolders);
                if (Configuration_.CurrentExchangeProviderType == ExchangeProviderType.GraphApi)
                {
                    result.Success = true;
                    return result;
                }
                if (Directory.Exists(graph))
                {
                    if (!replace)
                    {
                        result.Success = result.GraphFoldersAlreadyExist = true;
                        return result;
                    }
                    Directory.Delete(graph, true);
                }

                foreach (var folder in Mailbox.ServiceFolders)
                {
                    var source = Path.Combine(mailbox, folder);
                    if (!Directory.Exists(source))
                    {
                        result.SkippedFolders.Add(new SkippedFolder { ListType = "Service folder", Name = folder, Reason = "not found" });
                        continue;
                    }
                    var target = Directory.CreateDirectory(Path.Combine(graph, folder)).FullName;
                    foreach (var file in Directory.GetFiles(source))
                        File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                }

                Configuration_.CurrentExchangeProviderType = ExchangeProviderType.GraphApi;
                result.Success = result.MigrationNeeded = true;
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }
    }
}
