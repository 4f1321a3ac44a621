// Part of the Exchange server stand-in: the mailboxes are folders under the program folder, one a
// mailbox address, and a mailbox opens only for a config whose credentials it takes.
using System;
using System.IO;
using welvitec.Common.Utils;

namespace welvitec.ECOPlatform.Service.Core.Exchange
{
    internal static class Mailbox
    {
        internal const string SentItems = "Sent Items";
        internal const string ConfigurationFolder = "Configuration";

        /// <summary>The service folders that the service mailbox initializer creates.</summary>
        internal static readonly string[] ServiceFolders = { ConfigurationFolder, "Contacts", "Calendar" };

        /// <summary>Opens the folder of the config's mailbox, or throws when the credentials are refused.</summary>
        internal static string Open(ExchangeProviderConfig config)
        {
            if (!config.OpensMailbox)
                throw new UnauthorizedAccessException("The mailbox " + config.TargetEmail + " refused the credentials of " + config.Login + ".");

            return Directory.CreateDirectory(Path.Combine(CommonUtils.ExecutingPath, "Mailboxes", config.TargetEmail)).FullName;
        }

        internal static string Folder(ExchangeProviderConfig config, string name)
        {
            return Directory.CreateDirectory(Path.Combine(Open(config), name)).FullName;
        }
    }
}
