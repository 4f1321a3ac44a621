/*
 * Drives the point of contact page from ViewModelLocator through its commands and Initialize, with
 * the on-premise environment and the EWS credentials of a fresh service mailbox set up in the
 * constructor. Navigation is observed as the Uri message the page sends on the default Messenger,
 * so SentUri listens for it around each command. Saved data is observed by reopening the page, and
 * sent mail by the files in the mailbox's Sent Items folder.
 */
using System;
using System.IO;
using System.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using welvitec.Common.Utils;
using welvitec.ECOPlatform.Service.Core;
using welvitec.Exchange;
using welvitec.Setup.Common;
using welvitec.Setup.ViewModel;
using welvitec.Setup.ViewModel.Initialization;
using Xunit;

namespace welvitec.Setup.Tests
{
    /// <summary>
    /// The point of contact page's jobs in the on-premise environment, each with a service mailbox
    /// of its own (the Exchange stand-in keeps mailboxes under the test's program folder).
    /// </summary>
    public class PointOfContactViewModelTests
    {
        /// <summary>
        /// Bounds both the wait for a navigation message and the wait for IsBusy to clear, so a
        /// hang fails the test instead of blocking the run.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly PointOfContactViewModel _page = ViewModelLocator.Current.PointOfContact;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own mailbox address and
        /// folder, and no saved contact or mail from another test shows up.
        /// </summary>
        private readonly string _serviceMailbox = "service-" + Guid.NewGuid().ToString("N") + "@example.test";

        public PointOfContactViewModelTests()
        {
            ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType = ExchangeEnvironmentType.OnPremise;
            Configuration_.EWSLogin = Configuration_.EWSEmail = _serviceMailbox;
            Configuration_.SetEWSPassword("secret", SysUtil.BuildSalt());
        }

        private Mapper.MapperItem Pages
        {
            get { return Mapper.Get(typeof(PointOfContactViewModel), ExchangeEnvironmentType.OnPremise); }
        }

        private string SentItems
        {
            get { return Path.Combine(CommonUtils.ExecutingPath, "Mailboxes", _serviceMailbox, "Sent Items"); }
        }

        /// <summary>
        /// A null code leaves the page in the state where Next is disabled but Get code is not.
        /// </summary>
        private void Fill(string code)
        {
            _page.PrimaryEmail = "jane@example.test";
            _page.FirstName = "Jane";
            _page.LastName = "Doe";
            _page.Company = "Example";
            _page.Phone = "555-0100";
            _page.AutorizationCode = code;
        }

        /// <summary>
        /// After Next or Back, the page sets all six fields to null, not to empty strings.
        /// </summary>
        private void AssertCleared()
        {
            Assert.Null(_page.PrimaryEmail);
            Assert.Null(_page.FirstName);
            Assert.Null(_page.LastName);
            Assert.Null(_page.Company);
            Assert.Null(_page.Phone);
            Assert.Null(_page.AutorizationCode);
        }

        /// <summary>Runs the command and waits for the page Uri that it sends.</summary>
        private Uri SentUri(RelayCommand command)
        {
            Uri sent = null;
            using (var done = new ManualResetEventSlim())
            {
                // Registering before Execute means a message sent during Execute is not missed;
                // the event also covers a message that comes from another thread.
                Messenger.Default.Register<Uri>(this, uri =>
                {
                    sent = uri;
                    done.Set();
                });
                try
                {
                    command.Execute(null);
                    Assert.True(done.Wait(Timeout), "no page was sent");
                }
                finally
                {
                    // Unregistering in finally keeps a later Uri message from calling this handler
                    // after the event is disposed, since Set on a disposed ManualResetEventSlim
                    // throws.
                    Messenger.Default.Unregister<Uri>(this);
                }
            }
            return sent;
        }

        private void Open()
        {
            _page.Initialize();
            // SpinUntil polls until the background load clears IsBusy and returns false once
            // Timeout passes.
            Assert.True(SpinWait.SpinUntil(() => !_page.IsBusy, Timeout), "the page stayed busy");
        }

        [Fact]
        public void NextSavesTheContactThatOpeningThePageReadsBack()
        {
            Fill("CODE-1");
            _page.RequestLicensePack = false;

            Assert.Equal(Pages.NextUri, SentUri(_page.NextCommand));
            AssertCleared();
            Assert.False(Directory.Exists(SentItems));

            // It is set to true here, so the check below that it is false shows that opening the
            // page resets it.
            _page.RequestLicensePack = true;
            Open();
            Assert.Equal("jane@example.test", _page.PrimaryEmail);
            Assert.Equal("Jane", _page.FirstName);
            Assert.Equal("Doe", _page.LastName);
            Assert.Equal("Example", _page.Company);
            Assert.Equal("555-0100", _page.Phone);
            Assert.Equal("CODE-1", _page.AutorizationCode);
            Assert.True(_page.CanRequestLicensePack);
            Assert.False(_page.RequestLicensePack);
            Assert.True(_page.NextCommand.CanExecute(null));
        }

        [Fact]
        public void NextWithRequestLicensePackSendsTheTrialPackRequest()
        {
            Fill("CODE-2");
            _page.RequestLicensePack = true;

            Assert.Equal(Pages.NextUri, SentUri(_page.NextCommand));
            AssertCleared();
            // Single holds because each mail gets its own file name, made of a timestamp and a
            // GUID.
            var mail = File.ReadAllText(Assert.Single(Directory.GetFiles(SentItems)));
            Assert.Contains("CODE-2", mail);
            Assert.Contains("jane@example.test", mail);
        }

        [Fact]
        public void OpeningWithNoSavedContactKeepsTheFields()
        {
            Fill("CODE-3");

            // The fresh mailbox holds no PrimaryContact.json, so nothing is read back and the
            // filled fields stay.
            Open();
            Assert.Equal("jane@example.test", _page.PrimaryEmail);
            Assert.Equal("CODE-3", _page.AutorizationCode);
            Assert.Equal(string.Empty, _page.BusyMessage);
        }

        [Fact]
        public void BackClearsTheFieldsAndGoesToThePreviousPage()
        {
            Fill("CODE-4");

            Assert.Equal(Pages.PrevUri, SentUri(_page.PrevCommand));
            AssertCleared();
        }

        [Fact]
        public void GetCodeNeedsEmailAndNamesAndNextAlsoNeedsTheCode()
        {
            Fill(null);
            // Company and Phone stay null throughout, which shows that neither command needs them.
            _page.Company = _page.Phone = null;
            Assert.True(_page.GetAutorizationCodeCommand.CanExecute(null));
            Assert.False(_page.NextCommand.CanExecute(null));

            _page.AutorizationCode = "CODE-5";
            Assert.True(_page.NextCommand.CanExecute(null));

            // Each required field is emptied in turn and then restored to "x", so only one is
            // missing at a time; an empty string counts as missing.
            foreach (Action<string> setRequired in new Action<string>[] { v => _page.PrimaryEmail = v, v => _page.FirstName = v, v => _page.LastName = v })
            {
                setRequired(string.Empty);
                Assert.False(_page.GetAutorizationCodeCommand.CanExecute(null));
                Assert.False(_page.NextCommand.CanExecute(null));
                setRequired("x");
            }
        }

        [Fact]
        public void SetCustomContactTakesTheTypedAddressWithTheOtherFields()
        {
            Fill("CODE-6");

            // Only the address is replaced; the names, company, phone and code are kept, and the
            // code carries into SelectedPrimaryContact.
            _page.SetCustomContact("john@example.test");
            Assert.Equal("john@example.test", _page.SelectedPrimaryContact.EmailAddress);
            Assert.Equal("john@example.test", _page.PrimaryEmail);
            Assert.Equal("Jane", _page.FirstName);
            Assert.Equal("Doe", _page.LastName);
            Assert.Equal("Example", _page.Company);
            Assert.Equal("555-0100", _page.Phone);
            Assert.Equal("CODE-6", _page.SelectedPrimaryContact.AuthorizationCode);
        }
    }
}
