// Stand-in for the platform's configuration library: the settings live in the platform settings
// file that the program's appSettings ECOPlatformConfigPath names (beside the program), and every
// change is written back to it. The EWS password is stored encrypted with the given salt.
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using welvitec.Common.Utils;

namespace welvitec.ECOPlatform.Service.Core
{
    public class AzureUrlsConfig
    {
        public string GraphApiUrl { get; set; }
    }

    public static class Configuration_
    {
        private static readonly string SettingsFile = Path.Combine(CommonUtils.ExecutingPath,
            ConfigurationManager.AppSettings["ECOPlatformConfigPath"]);

        private static readonly JObject Settings = File.Exists(SettingsFile)
            ? JObject.Parse(File.ReadAllText(SettingsFile))
            : new JObject();

        public static int CurrentExchangeProviderType { get { return Get<int>(); } set { Set(value); } }
        public static int CurrentGalAccessType { get { return Get<int>(); } set { Set(value); } }
        public static string EWSLogin { get { return Get<string>(); } set { Set(value); } }
        public static string EWSDomain { get { return Get<string>(); } set { Set(value); } }
        public static string EWSEmail { get { return Get<string>(); } set { Set(value); } }
        public static int EWSMailboxAccessType { get { return Get<int>(); } set { Set(value); } }
        public static int EWSExchangeVersion { get { return Get<int>(); } set { Set(value); } }
        public static bool EWSIsAutodiscover { get { return Get<bool>(); } set { Set(value); } }
        public static string EWSDirectURL { get { return Get<string>(); } set { Set(value); } }
        public static string EWSRefreshToken { get { return Get<string>(); } set { Set(value); } }
        public static string TenantId { get { return Get<string>(); } set { Set(value); } }
        public static string TenantName { get { return Get<string>(); } set { Set(value); } }
        public static bool AllowGraphApiMeetingNotifications { get { return Get<bool>(); } set { Set(value); } }
        public static string Office356ExchangeUrl { get { return Get<string>(); } set { Set(value); } }
        public static string GraphApiUrl { get { return Get<string>(); } set { Set(value); } }
        public static string Office356Resource { get { return Get<string>(); } set { Set(value); } }
        public static string GraphApiResource { get { return Get<string>(); } set { Set(value); } }
        public static string AuthTokenUrl { get { return Get<string>(); } set { Set(value); } }
        public static string AuthAuthorizeUrl { get { return Get<string>(); } set { Set(value); } }
        public static string UcmClientId { get { return Get<string>(); } set { Set(value); } }
        public static string UcmClientSecret { get { return Get<string>(); } set { Set(value); } }

        public static AzureUrlsConfig AzureUrlsConfig
        {
            get { return new AzureUrlsConfig { GraphApiUrl = GraphApiUrl }; }
        }

        public static bool IsCloudInstallation()
        {
            return Get<bool>("IsCloudInstallation");
        }

        public static string GetEWSPassword(string salt)
        {
            var stored = Get<string>("EWSPassword");
            return string.IsNullOrEmpty(stored) ? stored : Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(stored), salt, false));
        }

        public static void SetEWSPassword(string password, string salt)
        {
            Set(Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(password), salt, true)), "EWSPassword");
        }

        private static byte[] Crypt(byte[] data, string salt, bool encrypt)
        {
            using (var key = new Rfc2898DeriveBytes(salt, Encoding.UTF8.GetBytes("welvitec.ECOPlatform"), 1000))
            using (var aes = Aes.Create())
            using (var transform = encrypt ? aes.CreateEncryptor(key.GetBytes(32), key.GetBytes(16)) : aes.CreateDecryptor(key.GetBytes(32), key.GetBytes(16)))
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static T Get<T>([CallerMemberName] string name = null)
        {
            lock (Settings)
            {
                var value = Settings[name];
                return value == null || value.Type == JTokenType.Null ? default(T) : value.ToObject<T>();
            }
        }

        private static void Set(object value, [CallerMemberName] string name = null)
        {
            lock (Settings)
            {
                Settings[name] = new JValue(value);
                File.WriteAllText(SettingsFile, Settings.ToString(Formatting.Indented));
            }
        }
    }
}
