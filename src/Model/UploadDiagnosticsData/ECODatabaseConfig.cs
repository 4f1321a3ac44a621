using System.IO;

namespace welvitec.Setup.Model.UploadDiagnosticsData
{
    /// <summary>
    /// The platform database: its SQL file lies beside the platform configuration file.
    /// </summary>
    public class ECODatabaseConfig
    {
        private readonly string _configPath;
        private readonly string _sqlConnectionStringDirect;
        private readonly string _sqlFileName;

        public ECODatabaseConfig(string configPath, string sqlConnectionString, string sqlConnectionStringDirect, string sqlFileName)
        {
            _configPath = configPath;
            _sqlConnectionStringDirect = sqlConnectionStringDirect;
            _sqlFileName = sqlFileName;
        }

        /// <summary>The direct connection string with the full path of the SQL file put in for {0}.</summary>
        public string DatabaseSQLConnectionStringDirect
        {
            get { return string.Format(_sqlConnectionStringDirect, Path.Combine(Path.GetDirectoryName(_configPath), _sqlFileName)); }
        }
    }
}
