/*
 * Runs one setup-wizard page that picks the service account for Office 365 Exchange: Initialize
 * loads the page fields from Configuration_, and NextCommand writes them back through Save, then
 * initializes the service mailbox. Authorization comes from one of three places: login and
 * password, a refresh token from the embedded-browser sign-in (AuthorizeCommand,
 * WebBrowser_Loaded, BuildAuthUrl, WebBrowser_NavigationCompleted, EndAzureAuth), or a stored
 * credential picked from Credentials. CurrentEwsConfig and CurrentGraphApiConfig rebuild provider
 * configs from the current field state on every read, for validation, mailbox initialization and
 * folder migration. Most setters call CanExecuteWizzardCommands, which recomputes the enable flags
 * every command reads. Slow work runs off the UI thread and is bracketed by IsBusy and
 * BusyMessage.
 */
using welvitec.ECOPlatform.Service.Core.Exchange;
using welvitec.Exchange;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using welvitec.Setup.View.Initialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using welvitec.Setup.Common;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Microsoft.Exchange.WebServices.Data;
using System.Configuration;
using welvitec.Common;
using welvitec.Common.Diagnostics;
using welvitec.Common.Utils;
using welvitec.ECOPlatform.Service.Core;
using welvitec.ECOPlatform.Core.Configuration;
using welvitec.ECOPlatform.Service.Core.GlobalConfiguration;
using welvitec.Setup.Model.UploadDiagnosticsData;
using welvitec.Setup.Model.Initialization;
using welvitec.ECOPlatform.Core.Communication.Contracts.GlobalConfiguration;
using welvitec.ECOPlatform.Service.Core.Managers.GlobalConfiguration;
using Newtonsoft.Json;
using static welvitec.Common.RefreshTokenDescriptor;

namespace welvitec.Setup.ViewModel.Initialization.Office365
{
    // ReSharper disable once InconsistentNaming
    internal sealed class ServiceMailboxViewModel : WizzardPageViewModelBase
    {
        /// <summary>
        /// Read from the configuration on each use, so a URL saved through SaveSettings is the one
        /// used afterwards.
        /// </summary>
        private string Office365Url { get { return Configuration_.Office356ExchangeUrl; } }
        /// <summary>
        /// Captions for the Validate button. ValidateCommand decides between starting and
        /// cancelling by _isValidating, not by these texts.
        /// </summary>
        private const string ValidateText = "Validate";
        private const string CancelText = "Cancel";

        /// <summary>
        /// Login and password typed on the page. When Password is empty, CurrentEwsConfig falls
        /// back to the stored password, so validation can still run with a saved one.
        /// </summary>
        private string _login;
        private string _password;
        private string _domain;
        private string _directUrl;
        /// <summary>
        /// Raw refresh token returned by EndAzureAuth. When non-blank, it becomes the auth source
        /// for both provider configs. Save stores it in EWSRefreshToken when no stored credential
        /// is selected.
        /// </summary>
        private string _refreshToken;
        /// <summary>
        /// Tenant values from EndAzureAuth. Save copies them into configuration only when
        /// RequestAccessAD is on and they are non-blank.
        /// </summary>
        private string _tenantId;
        private string _tenantName;
        /// <summary>
        /// Editable copies of the configuration URLs and client settings. They reach Configuration_
        /// only through SaveSettingsCommand. Save and the provider configs read the configuration
        /// values, not these fields.
        /// </summary>
        private string _ewsOffice365Url;
        private string _graphApiUrl;
        private string _office356Resource;
        private string _graphApiResource;
        private string _tokenUrl;
        private string _authorizeUrl;
        private string _ucmClientId;
        private string _ucmClientSecret;
        private bool _isAutoDiscover;
        private bool _canExecuteValidateCommand;
        private bool _detailsExpanded;
        private bool _canExecuteAuthCommand;
        /// <summary>
        /// When true, BuildAuthUrl asks for extra directory scopes and Save stores the tenant id
        /// and name.
        /// </summary>
        private bool _requestAccessAD;
        /// <summary>
        /// Set once in the constructor from the provider type. Unlike the IsGraphOnly property, it
        /// does not follow a provider type that Save changes later.
        /// </summary>
        private bool _isGraphOnly;
        /// <summary>
        /// Together with _isGraphOnly this does three things: validation tests only Graph, the EWS
        /// scope is left out of the sign-in URL, and EndAzureAuth asks for Graph token resources.
        /// </summary>
        private bool _excludeEwsFallback;
        private ExchangeTypeComboItemModel _selectedExchangeType;
        private ExchangeVersionComboItemModel _selectedExchangeVersion;
        /// <summary>
        /// A null Tag means the "User Access Authorization" entry, that is login with a token. A
        /// non-null Tag carries a stored credential descriptor. That descriptor then takes
        /// precedence over the token and forces Impersonate access in both provider configs.
        /// </summary>
        private AvailableCredentialsComboItemModel _selectedCredential;
        private readonly List<ExchangeTypeComboItemModel> _providerTypes;
        private readonly List<ExchangeVersionComboItemModel> _ewsVersions;
        private List<AvailableCredentialsComboItemModel> _credentials;
        /// <summary>
        /// Set from the worker thread while validation runs. A second press of ValidateCommand can
        /// then see the run and abort that thread. Both are cleared in the worker's finally block.
        /// </summary>
        private bool _isValidating;
        private string _buttonValueText;
        private Thread _ewsValidateThread;
        /// <summary>
        /// The sign-in dialog. It is kept so WebBrowser_NavigationCompleted can close it once a
        /// code arrives. It is then set to null so a later navigation event does not close it
        /// again.
        /// </summary>
        private WebBrowserWindow _webBrowser;
        /// <summary>
        /// Holds 1, 2 or 3, as set by GalLdap, GalEws and GalGraphApi. It is loaded in Initialize
        /// and written to CurrentGalAccessType in Save.
        /// </summary>
        private int _galAccessType;
        /// <summary>
        /// Fixed default values for the view. This class only sets them; it never copies them into
        /// the editable fields or the configuration.
        /// </summary>
        public string DefaultEWSOffice365Url { get; private set; }
        public string DefaultGraphApiUrl { get; private set; }
        public string DefaultOffice365ResourceUrl { get; private set; }
        public string DefaultGraphApiResourceUrl { get; private set; }
        public string DefaultTokenUrl { get; private set; }
        public string DefaultAuthorizeUrl { get; private set; }
        public RelayCommand Outlook365UrlCommand { get; private set; }
        public RelayCommand ValidateCommand { get; private set; }
        public RelayCommand AuthorizeCommand { get; private set; }
        public RelayCommand SaveSettingsCommand { get; private set; }
        public RelayCommand RunFolderMigrationCommand { get; private set; }

        /// <summary>
        /// Fills the two fixed combo lists, captures the provider type, then creates the commands.
        /// ButtonValueText can be set before CreateCommands because its setter does not call
        /// CanExecuteWizzardCommands. Setters that do call it dereference ValidateCommand, which is
        /// still null at that point.
        /// </summary>
        public ServiceMailboxViewModel()
        {
            ButtonValueText = ValidateText;
            Header = "Select Microsoft Exchange service account";
            DefaultEWSOffice365Url = "https://outlook.office365.com/ews/exchange.asmx";
            DefaultGraphApiUrl = "https://graph.microsoft.com/";
            DefaultOffice365ResourceUrl = "https://outlook.office365.com/.default";
            DefaultGraphApiResourceUrl = "https://graph.microsoft.com/.default";
            DefaultTokenUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/token";
            DefaultAuthorizeUrl = "https://login.microsoftonline.com/common/oauth2/v2.0/authorize";

            // Only two access types are offered. The chosen Tag is what CurrentEwsConfig passes
            // on, unless a stored credential is selected.
            _providerTypes = new List<ExchangeTypeComboItemModel>();
            _providerTypes.Add(new ExchangeTypeComboItemModel("Use Default Access", EWSProviderConfig.MailboxAccessType.UseDefaultAccess));
            _providerTypes.Add(new ExchangeTypeComboItemModel("Impersonate Access", EWSProviderConfig.MailboxAccessType.Impersonate));

            // Listed oldest first. Validation filters and sorts these by Tag value, so this order
            // only affects how the combo displays them.
            _ewsVersions = new List<ExchangeVersionComboItemModel>();
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2007 SP", ExchangeVersion.Exchange2007_SP1));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2010", ExchangeVersion.Exchange2010));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2010 SP1", ExchangeVersion.Exchange2010_SP1));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2010 SP2", ExchangeVersion.Exchange2010_SP2));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2013", ExchangeVersion.Exchange2013));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange2013 SP1", ExchangeVersion.Exchange2013_SP1));
            _ewsVersions.Add(new ExchangeVersionComboItemModel("Exchange 2016", ExchangeVersion.Exchange2016));

            // Evaluated once here. The other provider-type checks in this class read
            // Configuration_ again each time.
            _isGraphOnly = Configuration_.CurrentExchangeProviderType == ExchangeProviderType.GraphApi;
            CreateCommands();
        }

        /// <summary>
        /// Each assignment goes through a property setter, so CanExecuteWizzardCommands runs many
        /// times during loading. An exception shows an error and skips the remaining assignments,
        /// but the completion trace is still written.
        /// </summary>
        public override void Initialize()
        {
            Tracer.TraceMessage("Initialization started: Office 365 exchange config.", EntryType.Information);
            try
            {
                Login = Configuration_.EWSLogin;
                Password = Configuration_.GetEWSPassword(SysUtil.BuildSalt());
                Domain = Configuration_.EWSDomain;

                // Always starts at UseDefaultAccess, whatever EWSMailboxAccessType holds; Save
                // itself always stores Impersonate.
                SelectedExchangeType = _providerTypes.FirstOrDefault(s => s.Tag == EWSProviderConfig.MailboxAccessType.UseDefaultAccess);
                // The stored integer is cast to the enum. If no combo entry matches,
                // SelectedExchangeVersion becomes null and CurrentEwsConfig falls back to
                // Exchange2016.
                var version = (ExchangeVersion)Configuration_.EWSExchangeVersion;
                SelectedExchangeVersion = _ewsVersions.FirstOrDefault(s => s.Tag == version);
                IsAutodiscover = Configuration_.EWSIsAutodiscover;
                var directUrl = Configuration_.EWSDirectURL;
                // An empty stored direct URL is replaced by the configured Office 365 EWS URL, so
                // the field is not left blank.
                DirectUrl = string.IsNullOrEmpty(directUrl) ? Office365Url : directUrl;
                // A GAL access type of 3, the value GalGraphApi sets, turns RequestAccessAD on.
                // Any other value turns it off.
                RequestAccessAD = Configuration_.CurrentGalAccessType == 3;

                EwsOffice365Url = Configuration_.Office356ExchangeUrl;
                GraphApiUrl = Configuration_.GraphApiUrl;
                Office356Resource = Configuration_.Office356Resource;
                GraphApiResource = Configuration_.GraphApiResource;
                TokenUrl = Configuration_.AuthTokenUrl;
                AuthorizeUrl = Configuration_.AuthAuthorizeUrl;
                UcmClientId = Configuration_.UcmClientId;
                UcmClientSecret = Configuration_.UcmClientSecret;
                _galAccessType = Configuration_.CurrentGalAccessType;

                // The field is assigned directly, so Credentials is raised by hand here.
                // BuildCredentials also changes SelectedCredential as a side effect.
                _credentials = BuildCredentials();
                RaisePropertyChanged(() => Credentials);
            }
            catch (Exception exc)
            {
                DialogService.ShowError(exc.Message);
                Tracer.TraceException(exc);
            }

            Tracer.TraceMessage("Initialization completed: Office 365 exchange config.", EntryType.Information);
        }

        /// <summary>
        /// Builds the database configuration from app settings so CredentialsManager can reach its
        /// store. It then returns the user-token entry followed by one entry per stored credential.
        /// </summary>
        private List<AvailableCredentialsComboItemModel> BuildCredentials()
        {
            List<AvailableCredentialsComboItemModel> result = new List<AvailableCredentialsComboItemModel>();
            ECODatabaseConfig dbConfig = new ECODatabaseConfig(Path.Combine(CommonUtils.ExecutingPath,
                    ConfigurationManager.AppSettings["ECOPlatformConfigPath"]),
                    ConfigurationManager.AppSettings["SQLConnectionString"],
                    ConfigurationManager.AppSettings["SQLConnectionStringDirect"],
                    ConfigurationManager.AppSettings["SQLFileName"]);
            CredentialsManager.Instance.DatabaseSQLConnectionStringDirect = dbConfig.DatabaseSQLConnectionStringDirect;
            Credential[] credentials = CredentialsManager.Instance.GetAll();
            
            // Every Add also assigns SelectedCredential, so the last item added ends up selected.
            // For example, with stored credentials A and B, B is selected. With none, the null-Tag
            // user entry stays selected.
            result.Add(SelectedCredential = new AvailableCredentialsComboItemModel("User Access Authorization", null));
            foreach(Credential credentialItem in credentials)
            {
                // A missing ExpiresOn is replaced by the current time, in both the credential
                // model and the descriptor.
                var token = new RefreshTokenDescriptor
                {
                    Credential = new CredentialModel()
                    {
                        Id = credentialItem.Id,
                        AppId = credentialItem.AppId,
                        Certificate = credentialItem.Certificate,
                        ExpiresOn = credentialItem.ExpiresOn.GetValueOrDefault(DateTime.Now),
                        Orgnaization = credentialItem.Orgnaization,
                        Password = credentialItem.Password,
                        TenantId = credentialItem.TenantId,
                        TenantName = credentialItem.TenantName,
                        Type = credentialItem.Type,
                        AppSecret = credentialItem.AppSecret
                    },
                    CredentialId = credentialItem.Id,
                    ExpairesOn = credentialItem.ExpiresOn.GetValueOrDefault(DateTime.Now),
                    TenantId = credentialItem.TenantId
                };

                result.Add(SelectedCredential = new AvailableCredentialsComboItemModel(credentialItem.TenantName, token));
            }

            return result;
        }

        /// <summary>
        /// Returns false to keep the user on the page, either because they declined the reset
        /// prompt or because writing the configuration threw.
        /// </summary>
        private bool Save()
        {
            // This only applies when the user-token entry is chosen. If the stored token decodes
            // to a CredentialId, the current setup uses a stored credential, so the user must
            // confirm before it is replaced.
            if (_selectedCredential?.Tag == null)
            {
                var oldCredentialId = RefreshTokenBuilder.Create().Build(Configuration_.EWSRefreshToken).CredentialId;
                if (oldCredentialId.HasValue)
                {
                    if (MessageBox.Show("The ECO Platform has been configured by using certificate-based authorization or application consents. Do you want to reset this setting to authorization through a token that should be refreshed every 90 days?",
                                "ECO Platform", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        return false;
                }
            }

            Tracer.TraceMessage("Saving started: Office 365 exchange config.", EntryType.Information);
            try
            {
                // Provider types 3 and GraphApi are kept as they are. Any other value is replaced
                // with GraphApi on a cloud installation and with 3 otherwise.
                if (Configuration_.CurrentExchangeProviderType != 3 && Configuration_.CurrentExchangeProviderType != ExchangeProviderType.GraphApi)
                    Configuration_.CurrentExchangeProviderType = Configuration_.IsCloudInstallation() ? ExchangeProviderType.GraphApi : 3; 
                // Stores the GAL choice made through GalLdap, GalEws or GalGraphApi.
                Configuration_.CurrentGalAccessType = _galAccessType;

                // Only Login is taken from the page. Password, domain, access type, version,
                // autodiscover and direct URL are written as fixed values, whatever the page
                // fields show.
                Configuration_.EWSLogin = Login;
                Configuration_.SetEWSPassword(string.Empty, SysUtil.BuildSalt());
                Configuration_.EWSDomain = string.Empty;
                Configuration_.EWSMailboxAccessType = (int)EWSProviderConfig.MailboxAccessType.Impersonate;
                Configuration_.EWSExchangeVersion = (int)ExchangeVersion.Exchange2016;
                Configuration_.EWSIsAutodiscover = false;
                Configuration_.EWSDirectURL = Office365Url;
                // With a stored credential, only its id and tenant id are serialized as JSON.
                // Otherwise the raw RefreshToken string is stored as is, including null or empty.
                Configuration_.EWSRefreshToken =
                _selectedCredential?.Tag != null
                    ? JsonConvert.SerializeObject(new RefreshTokenDescriptor()
                    {
                        CredentialId = _selectedCredential.Tag.CredentialId,
                        TenantId = _selectedCredential.Tag.TenantId
                    })
                    : RefreshToken;
                // Blank tenant values, for example when no sign-in ran, leave the stored tenant
                // settings untouched rather than clearing them.
                if (RequestAccessAD)
                {
                    if (!string.IsNullOrWhiteSpace(TenantId))
                    {
                        Configuration_.TenantId = TenantId;
                    }
                    if (!string.IsNullOrWhiteSpace(TenantName))
                    {
                        Configuration_.TenantName = TenantName;
                    }
                }

                Configuration_.AllowGraphApiMeetingNotifications = false;
            }
            catch (Exception exc)
            {
                DialogService.ShowError(exc.Message);
                Tracer.TraceException(exc);
                return false;
            }

            Tracer.TraceMessage("Saving completed: Office 365 exchange config.", EntryType.Information);
            return true;
        }

        /// <summary>
        /// Validate is enabled by any of three things: both login and password non-empty, a
        /// non-blank refresh token, or a stored credential. Next mirrors Validate. Authorize needs
        /// a login and the user-token entry. Example: login "svc", no password, no token, user
        /// entry gives Validate and Next off and Authorize on.
        /// </summary>
        protected override void CanExecuteWizzardCommands()
        {
            _canExecuteValidateCommand = (!string.IsNullOrEmpty(Login) && !string.IsNullOrEmpty(Password))
                || !string.IsNullOrWhiteSpace(RefreshToken) || _selectedCredential?.Tag != null;

            _canExecuteNextCommand = _canExecuteValidateCommand;
            _canExecuteAuthCommand = !string.IsNullOrWhiteSpace(Login) && _selectedCredential?.Tag == null;
            ValidateCommand.RaiseCanExecuteChanged();
            AuthorizeCommand.RaiseCanExecuteChanged();
            SaveSettingsCommand.RaiseCanExecuteChanged();

            // Raise migration command can-execute
            RunFolderMigrationCommand?.RaiseCanExecuteChanged();

            // Lets the base class refresh the wizard commands it owns, such as Next and Prev.
            RaiseCanExecuteCommands();
        }

        /// <summary>
        /// Builds every command. Most share the flags computed in CanExecuteWizzardCommands as
        /// their can-execute predicates.
        /// </summary>
        protected override void CreateCommands()
        {
            // Save runs first on the UI thread and can stop the step. After that, Validate is
            // disabled while the mailbox is checked on a worker thread.
            NextCommand = new RelayCommand(() =>
            {
                if (!Save())
                {
                    return;
                }
                _canExecuteValidateCommand = false;
                ValidateCommand.RaiseCanExecuteChanged();
                IsBusy = true;
                BusyMessage = "Check the service mailbox...";
                this.ThreadWorker<bool>(() =>
                {
                    // Set EWSEmail for ServiceMailboxInitializer.
                    if (Configuration_.CurrentExchangeProviderType == ExchangeProviderType.GraphApi)
                    {
                        Configuration_.EWSEmail = Login;
                    }
                    else
                    {
                        // On EWS, the primary SMTP address is looked up for the login. If the
                        // lookup gives a blank result, the login itself is used as the address.
                        Configuration_.EWSEmail = EWSProvider.GetPrimarySmtpAddress(CurrentEwsConfig, CurrentEwsConfig.Login);
                        if (string.IsNullOrWhiteSpace(Configuration_.EWSEmail))
                        {
                            Configuration_.EWSEmail = CurrentEwsConfig.Login;
                        }
                    }

                    // The initializer receives the Graph config under GraphApi and the EWS config
                    // otherwise. The type was already settled by Save().
                    var providerConfig = Configuration_.CurrentExchangeProviderType == ExchangeProviderType.GraphApi ? (ExchangeProviderConfig)CurrentGraphApiConfig : CurrentEwsConfig;
                    // The initializer gets whichever config matches the provider type that Save
                    // has just settled.
                    var init = new ServiceMailboxInitializer(providerConfig);

                    BusyMessage = "Initialization of service mailbox configuration...";
                    try
                    {
                        // Attached before RunInstallation so every reported state updates the busy
                        // text. States carrying an error are also shown as dialogs.
                        init.ServiceMailboxInitializerState += (sender, state) =>
                        {
                            BusyMessage = (state.Error == null) ? state.Message : state.Error.Message;
                            if (state.Error != null)
                                DialogService.ShowError(state.Error.Message);
                        };

                        // Clear cached tokens so the service uses the newly built refresh token.
                        TokenStorage.Instance.Clear();

                        // The initializer's own result decides between navigating on and showing
                        // the check dialog.
                        return init.RunInstallation();
                    }
                    catch (Exception exc)
                    {
                        DialogService.ShowError("Error: " + exc.Message);
                        Tracer.TraceException(exc);
                    }

                    // Reached only after an exception, which has already been shown and traced.
                    return false;
                },
                (successfully) =>
                {
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    // On success, the next page's URI from the page mapping is sent, which moves
                    // the wizard forward. On failure, a CheckServiceAccount dialog bound to this
                    // same view model opens modally on the UI dispatcher.
                    if (successfully)
                    {
                        Messenger.Default.Send(Mapper.Get(GetType()).NextUri);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            var window = new CheckServiceAccount();
                            window.DataContext = this;
                            window.Owner = Application.Current.MainWindow;
                            window.ShowDialog();
                        });
                    }
                });
            }, () => _canExecuteNextCommand);
            // Prev and ChangeMailBox both send the previous page's URI.
            PrevCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(Mapper.Get(GetType()).PrevUri);
            });
            ChangeMailBoxCommand = new RelayCommand(() =>
            {
                Messenger.Default.Send(Mapper.Get(GetType()).PrevUri);
            });
            // The same command toggles. The first press starts validation on a worker thread. A
            // press while _isValidating is set cancels the run by aborting the recorded thread and
            // resetting the busy state.
            ValidateCommand = new RelayCommand(() =>
            {
                IsBusy = true;
                BusyMessage = "Validation...";

                if (_isValidating)
                {
                    ButtonValueText = ValidateText;
                    _isValidating = false;
                    if (_ewsValidateThread != null)
                        _ewsValidateThread.Abort();

                    _ewsValidateThread = null;
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    CanExecuteWizzardCommands();
                    return;
                }

                ButtonValueText = CancelText;
                this.ThreadWorker<bool>(() =>
                {
                    try
                    {
                        // Set inside the worker so the cancel branch can find this thread. The
                        // finally block clears both, so the next press starts a new run.
                        _isValidating = true;
                        _ewsValidateThread = Thread.CurrentThread;

                        bool isSuccess = false;

                        // Graph-only path: success only means that opening the Inbox through a
                        // Graph provider did not throw.
                        if (_isGraphOnly && _excludeEwsFallback)
                        {
                            Tracer.TraceMessage("Validating Graph API connection (EWS excluded)", EntryType.Information);
                            using (var provider = ExchangeProviderCreator.CreateInstance(CurrentGraphApiConfig))
                            {
                                provider.GetDefaultFolder(Exchange.Content.DefaultFolderType.Inbox);
                            }
                            isSuccess = true;
                        }
                        else
                        {
                            // EWS path: tries each listed version at or below the selected one,
                            // newest first. OrderByDescending buffers the filtered list before the
                            // loop body runs, so the filter sees the original selection. Example:
                            // Exchange2013 selected tries 2013, 2010 SP2, 2010 SP1, 2010, then
                            // 2007 SP.
                            foreach (var item in EwsVersions.Where(w => w.Tag <= CurrentEwsConfig.Version).OrderByDescending(o => o.Tag))
                            {
                                // Writes the backing field directly, without the setter or its
                                // notifications, so CurrentEwsConfig in the next calls uses this
                                // version. The UI learns the final version from the completion
                                // callback.
                                _selectedExchangeVersion = item;
                                Tracer.TraceMessage("Trying to connect to Ews with version: {0}", CurrentEwsConfig.Version);
                                bool wrongCredentials;
                                // The loop stops at the first attempt that does not report
                                // wrongCredentials, whether it succeeded or not. If every version
                                // reports it, the result of the oldest attempt is returned.
                                isSuccess = ExchangeWebServiceCreator.Instance.ConnectionExchangeServiseTest(CurrentEwsConfig, out wrongCredentials);
                                if (!wrongCredentials)
                                    break;

                                Tracer.TraceMessage("Can not be connected to Ews with version: {0}", CurrentEwsConfig.Version);
                            }
                        }

                        return isSuccess;
                    }
                    catch (ThreadAbortException)
                    {
                        // Catches the thread abort from a cancel press. The worker then falls
                        // through and returns false.
                        Tracer.TraceMessage("Validation Canceled", EntryType.Information);
                    }
                    catch (Exception exc)
                    {
                        DialogService.ShowError("Error: " + exc.Message);
                        Tracer.TraceException(exc);
                    }
                    finally
                    {
                        _isValidating = false;
                        _ewsValidateThread = null;
                    }

                    // Runs on the worker thread, only on the failure paths. The completion
                    // callback runs it again in every case.
                    CanExecuteWizzardCommands();
                    return false;
                },
                (result) =>
                {
                    // Only success shows a notification. Errors were already shown inside the
                    // worker, and a cancel shows nothing.
                    if (result)
                    {
                        DialogService.ShowNotification("Validation succeeded");
                    }
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    ButtonValueText = ValidateText;
                    CanExecuteWizzardCommands();

                    // Tells the view which version the retry loop ended on, since the loop
                    // bypassed the setter.
                    RaisePropertyChanged(() => SelectedExchangeVersion);
                });
            }, () => _canExecuteValidateCommand);

            // Turns autodiscover off and points the direct URL at the configured Office 365 EWS
            // URL.
            Outlook365UrlCommand = new RelayCommand(() =>
            {
                IsAutodiscover = false;
                DirectUrl = Office365Url;
            });

            // The handlers are attached before ShowDialog because ShowDialog blocks until the
            // window closes. Loaded starts the sign-in navigation, and NavigationCompleted watches
            // for the returned code and closes the window.
            AuthorizeCommand = new RelayCommand(() =>
            {
                _webBrowser = new WebBrowserWindow();
                _webBrowser.Loaded += WebBrowser_Loaded;
                _webBrowser.webBrowser.NavigationCompleted += WebBrowser_NavigationCompleted;
                _webBrowser.Title = "Authorizing";
                _webBrowser.ShowDialog();
            }, () => _canExecuteAuthCommand);

            // Writes the eight editable values to configuration on a worker thread and clears
            // cached tokens so the new URLs and client id take effect. Office365Url reads the
            // configuration, so later Save and Outlook365UrlCommand calls use the new EWS URL.
            // This command has no can-execute predicate.
            SaveSettingsCommand = new RelayCommand(() =>
            {
                IsBusy = true;
                this.ThreadWorker<bool>(() =>
                {
                    Configuration_.Office356ExchangeUrl = EwsOffice365Url;
                    Configuration_.GraphApiUrl = GraphApiUrl;
                    Configuration_.Office356Resource = Office356Resource;
                    Configuration_.GraphApiResource = GraphApiResource;
                    Configuration_.AuthTokenUrl = TokenUrl;
                    Configuration_.AuthAuthorizeUrl = AuthorizeUrl;
                    Configuration_.UcmClientId = UcmClientId;
                    Configuration_.UcmClientSecret = UcmClientSecret;
                    TokenStorage.Instance.Clear();
                    return true;
                },
                (result) =>
                {
                    IsBusy = false;
                });
            });

            // An async lambda; exceptions are handled inside RunFolderMigrationAsync. It is
            // enabled whenever Next is enabled.
            RunFolderMigrationCommand = new RelayCommand(async () =>
            {
                await RunFolderMigrationAsync();
            }, () => _canExecuteNextCommand);
        }

        public bool DetailsExpanded
        {
            get { return _detailsExpanded; }
            set
            {
                _detailsExpanded = value;
                RaisePropertyChanged(() => DetailsExpanded);
            }
        }

        /// <summary>
        /// Like most setters here, this one returns early when the value is unchanged, then
        /// notifies and recomputes the command flags.
        /// </summary>
        public bool IsAutodiscover
        {
            get { return _isAutoDiscover; }
            set
            {
                if (_isAutoDiscover == value)
                {
                    return;
                }

                _isAutoDiscover = value;
                RaisePropertyChanged(() => IsAutodiscover);
                CanExecuteWizzardCommands();
            }
        }

        public bool RequestAccessAD
        {
            get { return _requestAccessAD; }
            set
            {
                if (_requestAccessAD == value) return;
                _requestAccessAD = value;
                RaisePropertyChanged(() => RequestAccessAD);
            }
        }

        /// <summary>
        /// Reads the configuration on every call, so it follows a provider type changed by Save.
        /// The _isGraphOnly field, by contrast, is fixed at construction.
        /// </summary>
        public bool IsGraphOnly
        {
            get { return Configuration_.CurrentExchangeProviderType == ExchangeProviderType.GraphApi; }
        }

        /// <summary>
        /// Offered only for the Graph provider with the user-token entry and a GAL type other than
        /// EWS. The GAL setters and SelectedCredential raise a change for it because it has no
        /// backing field.
        /// </summary>
        public bool CanExcludeEwsFallback
        {
            get { return IsGraphOnly && _selectedCredential?.Tag == null && !GalEws; }
        }

        public bool ExcludeEwsFallback
        {
            get { return _excludeEwsFallback; }
            set
            {
                if (_excludeEwsFallback == value) return;
                _excludeEwsFallback = value;
                RaisePropertyChanged(() => ExcludeEwsFallback);
            }
        }

        /// <summary>
        /// GalLdap, GalEws and GalGraphApi act as one radio group over _galAccessType. Setting one
        /// to false changes nothing but still raises all four notifications. Setting one to true
        /// also sets RequestAccessAD, which is on only for GalGraphApi.
        /// </summary>
        public bool GalLdap
        {
            get { return _galAccessType == 1; }
            set
            {
                if (value)
                {
                    _galAccessType = 1;
                    RequestAccessAD = false;
                }
                RaisePropertyChanged(() => GalLdap);
                RaisePropertyChanged(() => GalEws);
                RaisePropertyChanged(() => GalGraphApi);
                RaisePropertyChanged(() => CanExcludeEwsFallback);
            }
        }

        public bool GalEws
        {
            get { return _galAccessType == 2; }
            set
            {
                if (value)
                {
                    _galAccessType = 2;
                    RequestAccessAD = false;
                    // Turned off here because CanExcludeEwsFallback is false while GalEws is
                    // selected.
                    ExcludeEwsFallback = false;
                }
                RaisePropertyChanged(() => GalLdap);
                RaisePropertyChanged(() => GalEws);
                RaisePropertyChanged(() => GalGraphApi);
                RaisePropertyChanged(() => CanExcludeEwsFallback);
            }
        }

        public bool GalGraphApi
        {
            get { return _galAccessType == 3; }
            set
            {
                if (value)
                {
                    _galAccessType = 3;
                    RequestAccessAD = true;
                }
                RaisePropertyChanged(() => GalLdap);
                RaisePropertyChanged(() => GalEws);
                RaisePropertyChanged(() => GalGraphApi);
                RaisePropertyChanged(() => CanExcludeEwsFallback);
            }
        }

        public string Login
        {
            get { return _login; }
            set
            {
                if (_login == value)
                {
                    return;
                }
                _login = value;
                RaisePropertyChanged(() => Login);
                CanExecuteWizzardCommands();
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value)
                {
                    return;
                }

                _password = value;
                RaisePropertyChanged(() => Password);
                CanExecuteWizzardCommands();
            }
        }

        /// <summary>
        /// Unlike most setters, this one has no equality check, so every assignment notifies and
        /// recomputes the command flags. TenantId, TenantName, Domain and ButtonValueText work the
        /// same way.
        /// </summary>
        public string RefreshToken
        {
            get { return _refreshToken; }
            set
            {
                _refreshToken = value;
                RaisePropertyChanged(() => RefreshToken);
                CanExecuteWizzardCommands();
            }
        }

        public string TenantId
        {
            get { return _tenantId; }
            set
            {
                _tenantId = value;
                RaisePropertyChanged(() => TenantId);
                CanExecuteWizzardCommands();
            }
        }

        public string TenantName
        {
            get { return _tenantName; }
            set
            {
                _tenantName = value;
                RaisePropertyChanged(() => TenantName);
                CanExecuteWizzardCommands();
            }
        }

        public string Domain
        {
            get { return _domain; }
            set
            {
                _domain = value;
                RaisePropertyChanged(() => Domain);
                CanExecuteWizzardCommands();
            }
        }

        public string DirectUrl
        {
            get { return _directUrl; }
            set
            {
                if (_directUrl == value)
                {
                    return;
                }

                _directUrl = value;
                RaisePropertyChanged(() => DirectUrl);
                CanExecuteWizzardCommands();
            }
        }

        public string EwsOffice365Url
        {
            get { return _ewsOffice365Url; }
            set
            {
                if (_ewsOffice365Url == value)
                {
                    return;
                }

                _ewsOffice365Url = value;
                RaisePropertyChanged(() => EwsOffice365Url);
                CanExecuteWizzardCommands();
            }
        }

        public string GraphApiUrl
        {
            get { return _graphApiUrl; }
            set
            {
                if (_graphApiUrl == value)
                {
                    return;
                }

                _graphApiUrl = value;
                RaisePropertyChanged(() => GraphApiUrl);
                CanExecuteWizzardCommands();
            }
        }

        public string Office356Resource
        {
            get { return _office356Resource; }
            set
            {
                if (_office356Resource == value)
                {
                    return;
                }

                _office356Resource = value;
                RaisePropertyChanged(() => Office356Resource);
                CanExecuteWizzardCommands();
            }
        }

        public string GraphApiResource
        {
            get { return _graphApiResource; }
            set
            {
                if (_graphApiResource == value)
                {
                    return;
                }

                _graphApiResource = value;
                RaisePropertyChanged(() => GraphApiResource);
                CanExecuteWizzardCommands();
            }
        }

        public string TokenUrl
        {
            get { return _tokenUrl; }
            set
            {
                if (_tokenUrl == value)
                {
                    return;
                }

                _tokenUrl = value;
                RaisePropertyChanged(() => TokenUrl);
                CanExecuteWizzardCommands();
            }
        }

        public string AuthorizeUrl
        {
            get { return _authorizeUrl; }
            set
            {
                if (_authorizeUrl == value)
                {
                    return;
                }

                _authorizeUrl = value;
                RaisePropertyChanged(() => AuthorizeUrl);
                CanExecuteWizzardCommands();
            }
        }

        public string UcmClientId
        {
            get { return _ucmClientId; }
            set
            {
                if (_ucmClientId == value)
                {
                    return;
                }

                _ucmClientId = value;
                RaisePropertyChanged(() => UcmClientId);
                CanExecuteWizzardCommands();
            }
        }

        public string UcmClientSecret
        {
            get { return _ucmClientSecret; }
            set
            {
                if (_ucmClientSecret == value)
                {
                    return;
                }

                _ucmClientSecret = value;
                RaisePropertyChanged(() => UcmClientSecret);
                CanExecuteWizzardCommands();
            }
        }

        public string ButtonValueText
        {
            get { return _buttonValueText; }
            set
            {
                _buttonValueText = value;
                RaisePropertyChanged(() => ButtonValueText);
            }
        }

        public List<ExchangeTypeComboItemModel> ExchangeTypes
        {
            get
            {
                return _providerTypes;
            }
        }

        public ExchangeTypeComboItemModel SelectedExchangeType
        {
            get
            {
                return _selectedExchangeType;
            }
            set
            {
                if (_selectedExchangeType == value)
                {
                    return;
                }

                _selectedExchangeType = value;
                RaisePropertyChanged(() => SelectedExchangeType);
                CanExecuteWizzardCommands();
            }
        }

        public List<ExchangeVersionComboItemModel> EwsVersions
        {
            get
            {
                return _ewsVersions;
            }
        }

        public ExchangeVersionComboItemModel SelectedExchangeVersion
        {
            get
            {
                return _selectedExchangeVersion;
            }
            set
            {
                if (_selectedExchangeVersion == value)
                {
                    return;
                }

                _selectedExchangeVersion = value;
                RaisePropertyChanged(() => SelectedExchangeVersion);
                CanExecuteWizzardCommands();
            }
        }

        public List<AvailableCredentialsComboItemModel> Credentials
        {
            get
            {
                return _credentials;
            }
        }

        /// <summary>
        /// Also raises CanExcludeEwsFallback, whose value depends on whether a stored credential is
        /// selected.
        /// </summary>
        public AvailableCredentialsComboItemModel SelectedCredential
        {
            get
            {
                return _selectedCredential;
            }
            set
            {
                if (_selectedCredential == value)
                {
                    return;
                }

                _selectedCredential = value;
                RaisePropertyChanged(() => SelectedCredential);
                RaisePropertyChanged(() => CanExcludeEwsFallback);
                CanExecuteWizzardCommands();
            }
        }

        /// <summary>
        /// Builds a new config on every read. Auth comes from the stored credential, else from the
        /// refresh token, else none, in which case login and password apply. A stored credential
        /// forces Impersonate access. A null version selection falls back to Exchange2016.
        /// </summary>
        public EWSProviderConfig CurrentEwsConfig
        {
            get
            {
                string password = string.IsNullOrEmpty(Password)
                    ? Configuration_.GetEWSPassword(SysUtil.BuildSalt())
                    : Password;

                DefaultAuthService auth = null;
                if (_selectedCredential?.Tag != null)
                    auth = new DefaultAuthService(_selectedCredential.Tag.CredentialId.ToString(),
                        _selectedCredential.Tag,
                        Configuration_.AzureUrlsConfig);
                else if (!string.IsNullOrWhiteSpace(RefreshToken))
                    auth = new DefaultAuthService(string.Empty, RefreshTokenDescriptor.GetRefreshToken(RefreshToken),
                        Configuration_.AzureUrlsConfig);
                return new EWSProviderConfig(
                    ExchangeStoreType.Ews,
                    Login, password, Domain, auth,
                    Login, DirectUrl, string.Empty, IsAutodiscover, true,
                    SelectedExchangeType != null && _selectedCredential?.Tag == null ? SelectedExchangeType.Tag : EWSProviderConfig.MailboxAccessType.Impersonate,
                    SelectedExchangeVersion == null ? ExchangeVersion.Exchange2016 : SelectedExchangeVersion.Tag,
                    Configuration_.Office356ExchangeUrl);
            }
        }

        /// <summary>
        /// Uses the same order of auth sources as CurrentEwsConfig. The Graph and EWS URLs come
        /// from the configuration, not from the editable fields, so they reflect the last
        /// SaveSettingsCommand.
        /// </summary>
        public ExchangeGraphApiProviderConfig CurrentGraphApiConfig
        {
            get
            {
                DefaultAuthService auth = null;
                if (_selectedCredential?.Tag != null)
                    auth = new DefaultAuthService(_selectedCredential.Tag.CredentialId.ToString(),
                        _selectedCredential.Tag,
                        Configuration_.AzureUrlsConfig);
                else if (!string.IsNullOrWhiteSpace(RefreshToken))
                    auth = new DefaultAuthService(string.Empty, RefreshTokenDescriptor.GetRefreshToken(RefreshToken),
                        Configuration_.AzureUrlsConfig);
                // The user-token entry uses the chosen access type, or Impersonate when none is
                // chosen. A stored credential always uses Impersonate.
                var accessType = _selectedCredential?.Tag == null ? (SelectedExchangeType?.Tag ?? EWSProviderConfig.MailboxAccessType.Impersonate) : EWSProviderConfig.MailboxAccessType.Impersonate;
                return new ExchangeGraphApiProviderConfig(ExchangeStoreType.Ews,
                    Login, Login, null, DateTime.Now,
                    Configuration_.GraphApiUrl, Configuration_.Office356ExchangeUrl,
                    auth,
                    accessType);
            }
        }

        /// <summary>
        /// Returns null without a refresh token and ignores any selected stored credential. Tenant
        /// values come from the last sign-in.
        /// </summary>
        public GraphApiConfig CurrentSearchGraphApiConfig
        {
            get
            {
                if (string.IsNullOrWhiteSpace(RefreshToken))
                {
                    return null;
                }

                return new GraphApiConfig(Login, null, TenantName, TenantId,
                Configuration_.UcmClientId,
                RefreshTokenDescriptor.GetRefreshToken(RefreshToken),
                Configuration_.AzureUrlsConfig.GraphApiUrl);
            }
        }

        /// <summary>
        /// Scopes start as the nine listed. The Graph-only exclusion drops the EWS scope, and
        /// RequestAccessAD adds two directory scopes. Example: both options on gives 9 - 1 + 2 = 10
        /// scopes joined by "%20".
        /// </summary>
        private Uri BuildAuthUrl()
        {
            var redirectUrl = BuildRedirectUrl();
            string state = string.Empty;
            var clientId = Configuration_.UcmClientId;
            var items = new[] { "offline_access", "EWS.AccessAsUser.All", "User.Read", "User.ReadBasic.All", "Mail.ReadWrite", "Mail.Send", "Calendars.ReadWrite", "Contacts.ReadWrite", "People.Read.All" };

            if (_isGraphOnly && _excludeEwsFallback)
            {
                items = items.Where(p => p != "EWS.AccessAsUser.All").ToArray();
            }

            if (RequestAccessAD)
            {
                // Union also drops duplicates, so the added scopes never appear twice.
                items = items.Union(new[] { "Directory.Read.All", "User.Read.All" }).ToArray();
            }

            var authorizeUrl = Configuration_.AuthAuthorizeUrl;

            // Placeholder order differs from argument order: {5} authorize URL, {4} client id, {0}
            // redirect, {1} login hint, {3} scopes, {2} state. The prompt=login parameter makes
            // the sign-in page ask for credentials again.
            var url = string.Format("{5}?response_type=code&client_id={4}&redirect_uri={0}&login_hint={1}&scope={3}&state={2}&prompt=login",
                redirectUrl, Login, state, string.Join("%20", items), clientId, authorizeUrl);

            Tracer.TraceMessage("BuildAuthUrl: {0}", url);

            return new UriBuilder(url).Uri;
        }

        /// <summary>
        /// The same value goes into the sign-in URL and into the code exchange in EndAzureAuth.
        /// Changing it here changes both.
        /// </summary>
        private string BuildRedirectUrl()
        {
            return "https://localhost/AzureAuthCode.html";
        }

        /// <summary>
        /// Fires for every navigation in the dialog. Only a query containing "code" ends the flow.
        /// Closing the window lets ShowDialog in AuthorizeCommand return; the code is then
        /// exchanged.
        /// </summary>
        private void WebBrowser_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            var webBrowser = sender as WebView2;
            Tracer.TraceMessage($"The browser has been navigated to: [{webBrowser.Source}]", EntryType.Information);
            if (!string.IsNullOrWhiteSpace(webBrowser.Source.Query))
            {
                var queryDict = CommonUtils.ParseQueryString(webBrowser.Source.Query);
                if (queryDict.ContainsKey("code"))
                {
                    var code = queryDict["code"];
                    var state = queryDict["state"];
                    if (_webBrowser != null)
                    {
                        _webBrowser.Close();
                        _webBrowser = null;
                    }

                    EndAzureAuth(code);
                }
            }
        }

        /// <summary>
        /// Navigation starts once the window has loaded and its browser control exists.
        /// </summary>
        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var uri = BuildAuthUrl();
            Tracer.TraceMessage("Starting: redirect to url: [{0}]", uri);
            ((WebBrowserWindow)sender).Redirect(uri);
        }

        /// <summary>
        /// Exchanges the code for a token. The resource set matches the scopes BuildAuthUrl
        /// requested under the same Graph-only condition. On success the password is cleared so the
        /// token becomes the auth source, and the tenant values are filled in. If Authenticate
        /// throws, the fields keep their previous values.
        /// </summary>
        private void EndAzureAuth(string code)
        {
            Tracer.TraceMessage("Completing authorization process for the received code", EntryType.Information);
            try
            {
                var grantedScopes = _isGraphOnly && _excludeEwsFallback
                    ? TokenResources.Graph
                    : TokenResources.Office365;
                var oauthToken = new AzureAuthService(Configuration_.AzureUrlsConfig)
                    .Authenticate(code, grantedScopes, BuildRedirectUrl(), _isGraphOnly && _excludeEwsFallback);

                Tracer.TraceMessage("Token has been received", EntryType.Information);
                Password = string.Empty;
                RefreshToken = oauthToken.refresh_token;
                TenantId = oauthToken.TenantId;
                TenantName = oauthToken.TenantName;
                // A new UseDefaultAccess item that is not one of the ExchangeTypes entries, so the
                // combo shows no matching selection while the config still uses UseDefaultAccess.
                SelectedExchangeType = new ExchangeTypeComboItemModel("", EWSProviderConfig.MailboxAccessType.UseDefaultAccess);
            }
            catch (Exception exc)
            {
                Tracer.TraceException("EndAzureAuth failed after RequestToken/RefreshAccessToken completed - likely GetTenantId/GetUPN/GetTenantName", exc);
                DialogService.ShowError("Azure authentication failed: " + exc.Message);
            }
        }

        /// <summary>
        /// The migration runs in two phases. The first run does not replace anything. If Graph
        /// folders already exist and the user agrees, a second run replaces them. The config is
        /// captured once on the UI thread, so both runs use the same settings, and after each await
        /// the method continues on the UI thread.
        /// </summary>
        private async Task RunFolderMigrationAsync()
        {
            try
            {
                IsBusy = true;
                BusyMessage = "Running folder migration...";

                var graphApiConfig = CurrentGraphApiConfig;

                var result = await Task.Run(() =>
                {
                    var service = new GlobalConfigurationService();
                    return service.RunFolderMigration(graphApiConfig, false);
                });

                if (result.Success && result.GraphFoldersAlreadyExist)
                {
                    if (MessageBox.Show("Graph API folder structure already exists in the service mailbox. Proceeding will remove the existing folders and perform a fresh migration from EWS.\n\nDo you want to continue?",
                            "Folder Migration",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Warning) != MessageBoxResult.Yes)
                    {
                        // Declining leaves the method here; the finally block still clears the
                        // busy state.
                        return;
                    }

                    BusyMessage = "Replacing existing folders...";
                    result = await Task.Run(() =>
                    {
                        var service = new GlobalConfigurationService();
                        return service.RunFolderMigration(graphApiConfig, true);
                    });
                }

                // Messages follow the outcome: a migration that ran reports skipped lists or plain
                // success, success without migration reports nothing to do, and a failure shows
                // the error text.
                if (result.Success)
                {
                    if (result.MigrationNeeded)
                    {
                        if (result.SkippedFolders != null && result.SkippedFolders.Count > 0)
                        {
                            ShowSkippedFoldersMessage(result);
                        }
                        else
                        {
                            MessageBox.Show("Folder migration completed successfully",
                                "Migration Success",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information);
                        }
                        // Checked only after a migration actually ran.
                        ShowCertificatePermissionWarningIfNeeded();
                    }
                    else
                    {
                        MessageBox.Show("Migration is not required. The Exchange provider is already configured to use Graph API.",
                            "Migration Info",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
                else
                {
                    MessageBox.Show($"Migration failed: {result.Error}",
                        "Migration Error",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceException(ex);
                MessageBox.Show($"Failed to execute migration: {ex.Message}",
                    "Migration Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = string.Empty;
            }
        }

        /// <summary>
        /// Decodes the saved EWSRefreshToken. It warns when the saved setup uses a certificate
        /// credential but the page's current selection is not a certificate. Failures are only
        /// traced so they never interrupt the migration messages.
        /// </summary>
        private void ShowCertificatePermissionWarningIfNeeded()
        {
            try
            {
                var token = RefreshTokenBuilder.Create().Build(Configuration_.EWSRefreshToken);
                var hasTokenCertificate = token?.Credential?.Type == CrendetialType.Certificate;
                var hasSelectedCertificate = _selectedCredential?.Tag?.Credential?.Type == CrendetialType.Certificate;
                if (hasTokenCertificate && !hasSelectedCertificate)
                {
                    MessageBox.Show(
                        "The service mailbox is configured to use certificate-based authentication. If the certificate was created by a previous version, the app registration may be missing required permissions (Mail.ReadWrite, Mail.Send). Please re-register the certificate to update the app permissions, otherwise the service may fail to start.",
                        "Certificate Permissions", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceException(ex);
            }
        }

        /// <summary>
        /// Writes one line per skipped folder as "ListType: Name - Reason (RemoteMailbox)", leaving
        /// out empty parts. For example, a folder with no reason and no mailbox gives "ListType:
        /// Name". The text goes to the clipboard before the dialog opens.
        /// </summary>
        private void ShowSkippedFoldersMessage(FolderMigrationResult result)
        {
            var lines = new System.Text.StringBuilder();
            foreach (var folder in result.SkippedFolders)
            {
                var mailbox = string.IsNullOrEmpty(folder.RemoteMailbox) ? "" : $" ({folder.RemoteMailbox})";
                var reason = string.IsNullOrEmpty(folder.Reason) ? "" : $" - {folder.Reason}";
                lines.AppendLine($"{folder.ListType}: {folder.Name}{reason}{mailbox}");
            }

            // TrimEnd removes the newline after the last line, so the message does not end with a
            // blank line.
            var message = lines.ToString().TrimEnd();
            Clipboard.SetText(message);

            MessageBox.Show(
                $"Migration completed. The following lists were not migrated (copied to clipboard):\n\n{message}\n\nThese lists will continue to operate using EWS.",
                "Migration Completed",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
    }
}
