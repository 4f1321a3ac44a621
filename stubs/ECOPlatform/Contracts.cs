// Stand-in for the platform's global configuration contracts.
using System.Collections.Generic;

namespace welvitec.ECOPlatform.Core.Communication.Contracts.GlobalConfiguration
{
    public class PrimaryContact
    {
        public PrimaryContact(string emailAddress, string firstName, string lastName, string companyName, string phone, string authorizationCode)
        {
            EmailAddress = emailAddress;
            FirstName = firstName;
            LastName = lastName;
            CompanyName = companyName;
            Phone = phone;
            AuthorizationCode = authorizationCode;
        }

        public string EmailAddress { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public string CompanyName { get; private set; }
        public string Phone { get; private set; }
        public string AuthorizationCode { get; private set; }
    }

    public class FolderMigrationResult
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public bool MigrationNeeded { get; set; }
        public bool GraphFoldersAlreadyExist { get; set; }
        public List<SkippedFolder> SkippedFolders { get; } = new List<SkippedFolder>();
    }

    public class SkippedFolder
    {
        public string ListType { get; set; }
        public string Name { get; set; }
        public string Reason { get; set; }
        public string RemoteMailbox { get; set; }
    }
}
