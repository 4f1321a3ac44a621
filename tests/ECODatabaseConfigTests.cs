/*
 * Checks that ECODatabaseConfig builds its direct SQL connection string by putting the credential
 * file, placed in the folder of the platform settings file, into the {0} slot of the template.
 */
using System.IO;
using welvitec.Setup.Model.UploadDiagnosticsData;
using Xunit;

namespace welvitec.Setup.Tests
{
    public class ECODatabaseConfigTests
    {
        [Fact]
        public void CredentialDatabaseLiesBesideThePlatformSettings()
        {
            var folder = Path.Combine(Path.GetTempPath(), "platform");
            var database = new ECODatabaseConfig(Path.Combine(folder, "ECOPlatform.config.json"),
                "Data Source=server", "Data Source={0};Integrated Security=true", "Credentials.json");

            // With the folder <temp>/platform, the expected value is "Data
            // Source=<temp>/platform/Credentials.json;Integrated Security=true"; the first
            // connection string is not checked.
            Assert.Equal("Data Source=" + Path.Combine(folder, "Credentials.json") + ";Integrated Security=true",
                database.DatabaseSQLConnectionStringDirect);
        }
    }
}
