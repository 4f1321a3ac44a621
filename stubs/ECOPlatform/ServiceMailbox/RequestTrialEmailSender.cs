// Stand-in for the platform's mail to the licence desk: composes the trial license pack request or
// the error report and sends it from the config's mailbox, which keeps it in its Sent Items folder
// (see Exchange/Mailbox.cs).
using System;
using System.IO;
using welvitec.ECOPlatform.Service.Core.Exchange;

namespace welvitec.ECOPlatform.Service.Core.ServiceMailbox.Configuration
{
    public class RequestTrialEmailSender
    {
        public bool SendRequestTrialPackMail(ExchangeProviderConfig config, string email, string firstName, string lastName,
            string company, string phone, string authorizationCode, string setupVersion)
        {
            return Send(config, "Trial License Pack request", email, firstName, lastName, company, phone,
                "Authorization code: " + authorizationCode, "Setup version: " + setupVersion);
        }

        public bool SendErrorMail(ExchangeProviderConfig config, string email, string firstName, string lastName,
            string company, string phone, string url, string error)
        {
            return Send(config, "Authorization code request failed", email, firstName, lastName, company, phone,
                "Url: " + url, "Error: " + error);
        }

        /// <summary>False when the mailbox refuses the config.</summary>
        private static bool Send(ExchangeProviderConfig config, string subject, string email, string firstName,
            string lastName, string company, string phone, params string[] details)
        {
            string sentItems;
            try
            {
                sentItems = Mailbox.Folder(config, Mailbox.SentItems);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            var mail = string.Join(Environment.NewLine,
                "From: " + config.TargetEmail,
                "Subject: " + subject,
                "",
                "Contact: " + firstName + " " + lastName + " <" + email + ">",
                "Company: " + company,
                "Phone: " + phone,
                string.Join(Environment.NewLine, details));
            File.WriteAllText(Path.Combine(sentItems, DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".txt"), mail);
            return true;
        }
    }
}
