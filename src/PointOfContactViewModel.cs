/*
 * Drives a setup wizard page that loads, edits and saves the primary point-of-contact details, and
 * that can request an authorization code and a trial license pack by email. Initialize fetches the
 * stored contact on a background worker through GlobalConfigurationController and fills the bound
 * properties. Every change to the email, names, company, phone or code re-runs
 * CanExecuteWizzardCommands. That method enables the code request once the email and both names
 * are present, and enables Next once a code is also present. Next rejects an email equal to the
 * service mailbox target, saves the contact, optionally sends the trial request, clears the fields
 * and posts the next page URI through the messenger.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using welvitec.Common;
using welvitec.Common.Diagnostics;
using welvitec.ECOPlatform.Core.Communication.Contracts.GlobalConfiguration;
using welvitec.ECOPlatform.Core.Configuration;
using welvitec.ECOPlatform.Service.Core;
using welvitec.ECOPlatform.Service.Core.Exchange;
using welvitec.ECOPlatform.Service.Core.GlobalConfiguration;
using welvitec.ECOPlatform.Service.Core.ServiceMailbox.Configuration;
using welvitec.Exchange;
using welvitec.Setup.Common;
using System;
using System.Linq;
using System.Linq.Expressions;



namespace welvitec.Setup.ViewModel.Initialization
{
    /// <summary>
    /// The base-class hooks overridden here are Initialize, CreateCommands (called from the
    /// constructor) and CanExecuteWizzardCommands, which recomputes the cached enablement flags.
    /// </summary>
    internal sealed class PointOfContactViewModel : WizzardPageViewModelBase
    {
        #region Public Mebers
        /// <summary>
        /// Its can-execute delegate returns _canExecuteGetAutorizationCodeCommand, which only
        /// CanExecuteWizzardCommands assigns.
        /// </summary>
        public RelayCommand GetAutorizationCodeCommand { get; private set; }
        /// <summary>
        /// Refreshes command state unless PrimaryEmail is null or empty.
        /// </summary>
        public RelayCommand PrimaryEmailFocusChangedCommand { get; private set; }
        #endregion
        #region Private Mebers

        /// <summary>
        /// Shown by both Next and the code request when the entered email equals ConfigTargetEmail,
        /// and the action is then abandoned.
        /// </summary>
        private const string Message = "In order to fulfill your request for License Packs, CiraSync On-Prem requires that the Point of Contact be a different than the service account mailbox address. Please enter in your email address so that we may send you license packs and support information.";

        /// <summary>
        /// Cached result of the email-and-names check; the command reads it instead of checking the
        /// fields each time.
        /// </summary>
        private bool _canExecuteGetAutorizationCodeCommand;
        private string _autorizationCode;
        private string _primaryEmail;
        private string _firstName;
        private string _lastName;
        private string _companyName;
        private string _phone;
        private PrimaryContact _selectedPrimaryContact;
        /// <summary>
        /// True once a code has been loaded or received; cleared while a code request is running.
        /// </summary>
        private bool _canRequestLicensePack;
        /// <summary>
        /// Read by Next to decide whether SendRequestTrialLicense runs after a successful save.
        /// </summary>
        private bool _requestLicensePack;

        #endregion

        #region Public Properties

        /// <summary>
        /// Next requires a non-empty code, so setting one here can enable Next.
        /// </summary>
        public string AutorizationCode
        {
            get { return _autorizationCode; }
            set
            {
                // The equality guard skips notification and the command refresh when the value
                // does not change, including a repeated null.
                if (_autorizationCode == value) return;
                _autorizationCode = value;
                RaisePropertyChanged(() => AutorizationCode);
                CanExecuteWizzardCommands();
            }
        }

        public string PrimaryEmail
        {
            get { return _primaryEmail; }
            set
            {
                if (_primaryEmail == value) return;
                _primaryEmail = value;
                RaisePropertyChanged(() => PrimaryEmail);
                // Next is disabled at once, and the call below then recomputes it from all the
                // fields.
                _canExecuteNextCommand = false;
                CanExecuteWizzardCommands();
            }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName == value) return;
                _firstName = value;
                RaisePropertyChanged(() => FirstName);
                CanExecuteWizzardCommands();
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName == value) return;
                _lastName = value;
                RaisePropertyChanged(() => LastName);
                CanExecuteWizzardCommands();
            }
        }

        /// <summary>
        /// Company and Phone are not required by either command, but a change still refreshes
        /// command state.
        /// </summary>
        public string Company
        {
            get { return _companyName; }
            set
            {
                if (_companyName == value) return;
                _companyName = value;
                RaisePropertyChanged(() => Company);
                CanExecuteWizzardCommands();
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                if (_phone == value) return;
                _phone = value;
                RaisePropertyChanged(() => Phone);
                CanExecuteWizzardCommands();
            }
        }

        /// <summary>
        /// Unlike the contact fields, neither license flag refreshes command state.
        /// </summary>
        public bool CanRequestLicensePack
        {
            get { return _canRequestLicensePack; }
            set
            {
                if (_canRequestLicensePack == value) return;
                _canRequestLicensePack = value;
                RaisePropertyChanged(() => CanRequestLicensePack);
            }
        }

        public bool RequestLicensePack
        {
            get { return _requestLicensePack; }
            set
            {
                if(_requestLicensePack == value) return;
                _requestLicensePack = value;
                RaisePropertyChanged(() => RequestLicensePack);
            }
        }

        /// <summary>
        /// Having no equality guard, this setter raises a change notification on every assignment.
        /// </summary>
        public PrimaryContact SelectedPrimaryContact
        {
            get { return _selectedPrimaryContact; }
            set
            {
                _selectedPrimaryContact = value;
                // A non-null contact is copied field by field, so each property setter refreshes
                // command state; null leaves the current field values untouched. The authorization
                // code is not copied here.
                if (value != null)
                {
                    PrimaryEmail = value.EmailAddress;
                    FirstName = value.FirstName;
                    LastName = value.LastName;
                    Phone = value.Phone;
                    Company = value.CompanyName;
                }
                RaisePropertyChanged(() => SelectedPrimaryContact);
            }
        }

        /// <summary>
        /// Suffix for trace messages; any environment type other than Office365 is reported as
        /// on-premise.
        /// </summary>
        private string LogMessage
        {
            get
            {
                if (ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType == ExchangeEnvironmentType.Office365)
                    return "Office 365.";
                else
                    return "OnPremise.";
            }
        }

        private string RequestTrialLicensePackMessage
        {
            get
            {
                return "Request Trial License Pack...";
            }
        }

        private string SavingLogMessage
        {
            get
            {
                if (ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType == ExchangeEnvironmentType.Office365)
                    return "Saving Primary Point Of Contact to Office 365...";
                else
                    return "Saving Primary Point Of Contact to Premise Exchange...";
            }
        }

        private string GettingLogMessage
        {
            get
            {
                if (ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType == ExchangeEnvironmentType.Office365)
                    return "Getting Primary Point Of Contact from Office 365...";
                else
                    return "Getting Primary Point Of Contact to Premise Exchange...";
            }
        }



        #endregion

        #region Constructor

        /// <summary>
        /// CreateCommands must run before any property setter calls CanExecuteWizzardCommands,
        /// which dereferences GetAutorizationCodeCommand.
        /// </summary>
        public PointOfContactViewModel()
        {
            Header = "Enter your contact info to receive license packs and support from CiraSync On-Prem";
            CreateCommands();
        }

        #endregion

        #region Public Member Functions

        /// <summary>
        /// Resets RequestLicensePack, marks the page busy and loads the stored contact;
        /// ThreadWorker runs the first delegate and passes its result to the second.
        /// </summary>
        public override void Initialize()
        {
            RequestLicensePack = false;
            IsBusy = true;
            BusyMessage = GettingLogMessage;

            this.ThreadWorker(() =>
            {
                return GetPrimaryContactInfo();

            }, (contact) =>
            {
                // A null contact, returned when none is stored or when loading threw, leaves the
                // fields as they were.
                if (contact != null)
                {
                    SelectedPrimaryContact = contact;
                    PrimaryEmail = contact.EmailAddress;
                    FirstName = contact.FirstName;
                    LastName = contact.LastName;
                    Company = contact.CompanyName;
                    Phone = contact.Phone;
                    AutorizationCode = contact.AuthorizationCode;
                    // With a stored code such as "A1", CanRequestLicensePack is true and
                    // RequestLicensePack is false. With a null or empty code it is the reverse: a
                    // trial request is preselected while CanRequestLicensePack stays false.
                    CanRequestLicensePack = !string.IsNullOrEmpty(AutorizationCode);
                    RequestLicensePack = string.IsNullOrEmpty(AutorizationCode);
                    

                }

                // Runs even when nothing was loaded, so the flags match whatever the fields hold.
                CanExecuteWizzardCommands();

                IsBusy = false;
                BusyMessage = string.Empty;
            });
        }
        #endregion

        #region Private Member Functions

        protected override void CreateCommands()
        {
            PrevCommand = new RelayCommand(() =>
            {
                // Every field is cleared before navigating back, which also leaves Next and the
                // code command disabled.
                SelectedPrimaryContact = null;
                PrimaryEmail = null;
                FirstName = null;
                LastName = null;
                Company = null;
                Phone = null;
                AutorizationCode = null;


                // Mapper resolves the previous page URI for this view-model type and environment,
                // and the messenger broadcasts it.
                Messenger.Default.Send(Mapper.Get(GetType(), ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType).PrevUri);
            });

            NextCommand = new RelayCommand(() =>
            {
                // The comparison ignores case under the current culture, so an address that
                // differs from the mailbox target only in letter case is still rejected.
                if (String.Equals(ConfigTargetEmail, PrimaryEmail, StringComparison.CurrentCultureIgnoreCase))
                {
                    DialogService.ShowNotification(Message, null);
                    return;
                }
                // The next URI is resolved before the background work starts, and both completion
                // branches send it.
                var nextUri = Mapper.Get(GetType(), ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType).NextUri;

                IsBusy = true;
                BusyMessage = SavingLogMessage;

                this.ThreadWorker(() =>
                {
                    return SavePrimaryContactInfo();
                }, (result) =>
                {
                    // Busy state is cleared before the optional trial request, which sets it again
                    // with its own message.
                    IsBusy = false;
                    BusyMessage = string.Empty;

                    // On a failed save, SavePrimaryContactInfo has already shown the error, and
                    // the page stays put with its fields intact.
                    if (result)
                    {
                        if (RequestLicensePack)
                        {
                            IsBusy = true;
                            BusyMessage = RequestTrialLicensePackMessage;

                            // Navigation follows whatever SendRequestTrialLicense returns, because
                            // that method reports its own failures.
                            this.ThreadWorker(() =>
                            {
                                return SendRequestTrialLicense();
                            }, (result2) =>
                            {
                                SelectedPrimaryContact = null;
                                PrimaryEmail = null;
                                FirstName = null;
                                LastName = null;
                                Company = null;
                                Phone = null;
                                AutorizationCode = null;
                                IsBusy = false;
                                BusyMessage = string.Empty;

                                Messenger.Default.Send(nextUri);
                            });
                        }
                        else
                        {
                            SelectedPrimaryContact = null;
                            PrimaryEmail = null;
                            FirstName = null;
                            LastName = null;
                            Company = null;
                            Phone = null;
                            AutorizationCode = null;

                            Messenger.Default.Send(nextUri);
                        }
                    }
                });
            },() =>
            {
                // The value cached by CanExecuteWizzardCommands, also cleared at once by the
                // PrimaryEmail setter.
                return _canExecuteNextCommand;
            }); 

            GetAutorizationCodeCommand = new RelayCommand(() =>
            {
                if (String.Equals(ConfigTargetEmail, PrimaryEmail, StringComparison.CurrentCultureIgnoreCase))
                {
                    DialogService.ShowNotification(Message, null);
                    return;
                }

                IsBusy = true;
                BusyMessage = "Getting Authorization Code...";
                // url is declared outside the try so the error mail can include it; it stays null
                // if ReceiveAuthorizationCode fails before assigning it.
                String url = null;
                this.ThreadWorker(() =>
                {
                    try
                    {
                        // Both license flags stay false if the request throws, and become true
                        // only after a code is returned.
                        CanRequestLicensePack = RequestLicensePack = false;
                        var receiver = new AuthorizationCodeReceiver(ConfigTargetEmail, PrimaryEmail, FirstName, LastName,
                                                                       Company, Phone, ECOPlatform.Build.SetupVersion);
                        var authCode = receiver.ReceiveAuthorizationCode(out url);
                        CanRequestLicensePack = RequestLicensePack = true;
                        return authCode;
                    }
                    catch (Exception ex)
                    {
                        DialogService.ShowError(ex.Message);
                        Tracer.TraceException(ex);

                        // An error report carrying the full exception text goes out by mail; a
                        // second error is shown only when that report cannot be sent.
                        var result = new RequestTrialEmailSender().SendErrorMail(Config, PrimaryEmail, FirstName, LastName,
                                                                 Company, Phone, url, ex.ToString());
                        if (!result)
                        {
                            DialogService.ShowError("Request auth code is failed. Email report is not sent. ");
                        }


                    }

                    // A failed request yields an empty code, which keeps Next disabled once the
                    // completion handler stores it.
                    return string.Empty;
                }, (code) =>
                {
                    // The received or empty code is stored and command state is refreshed on
                    // completion.
                    AutorizationCode = code;
                    IsBusy = false;
                    BusyMessage = string.Empty;
                    CanExecuteWizzardCommands();
                });
            }, () =>
            {
                return _canExecuteGetAutorizationCodeCommand;
            });

            PrimaryEmailFocusChangedCommand = new RelayCommand(() =>
            {
                if (string.IsNullOrEmpty(PrimaryEmail))
                    return;

                CanExecuteWizzardCommands();
            });
        }

        /// <summary>
        /// Example: with email, first and last name set but no code, the code command is enabled
        /// and Next is not; setting the code to "X" enables both. Company and phone never affect
        /// either flag.
        /// </summary>
        protected override void CanExecuteWizzardCommands()
        {
            _canExecuteGetAutorizationCodeCommand = !string.IsNullOrEmpty(PrimaryEmail) &&
                                                    !String.IsNullOrEmpty(FirstName) && !String.IsNullOrEmpty(LastName);
                
            _canExecuteNextCommand =  _canExecuteGetAutorizationCodeCommand && !String.IsNullOrEmpty(AutorizationCode);

            // Raising CanExecuteChanged makes bound controls re-query the flags cached above.
            GetAutorizationCodeCommand.RaiseCanExecuteChanged();
            RaiseCanExecuteCommands();
        }

        /// <summary>
        /// Returns null after tracing any exception; the completed message is traced even after a
        /// failure, and the using block disposes the controller either way.
        /// </summary>
        private PrimaryContact GetPrimaryContactInfo()
        {
            PrimaryContact contact = null;

            Tracer.TraceMessage("Started: Getting Primary Of Contact from " + LogMessage, EntryType.Internal);

            try
            {
                using (var globalController = new GlobalConfigurationController(Config))
                {
                    contact = globalController.GetPrimaryContactInfo();
                }
            }
            catch(Exception ex)
            {
                Tracer.TraceException(ex);
            }
           

            Tracer.TraceMessage("Completed: Getting Primary Of Contact from " + LogMessage, EntryType.Internal);

            return contact;
        }

        /// <summary>
        /// Saves a new PrimaryContact built from the current fields, including the code. On an
        /// exception it shows and traces the error and returns false, skipping the completed trace.
        /// </summary>
        private bool SavePrimaryContactInfo()
        {
            Tracer.TraceMessage("Started: Saving Primary Of Contact to " + LogMessage, EntryType.Internal);

            try
            {
                using (var globalController = new GlobalConfigurationController(Config))
                {
                    globalController.SavePrimaryContactInfo(new PrimaryContact(PrimaryEmail, FirstName, LastName, Company, Phone, AutorizationCode));
                }
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message);
                Tracer.TraceException(ex);

                return false;
            }

            Tracer.TraceMessage("Completed: Saving Primary Of Contact to " + LogMessage, EntryType.Internal);

            return true;
        }


        /// <summary>
        /// Returns the sender's own result; on an exception it shows the exception text and a
        /// second failure notice, then returns false.
        /// </summary>
        private bool SendRequestTrialLicense()
        {
            try
            {
                return new RequestTrialEmailSender().SendRequestTrialPackMail(Config, PrimaryEmail, FirstName,LastName,Company, Phone, AutorizationCode,
                                                  ECOPlatform.Build.SetupVersion);
            }
            catch (Exception ex)
            {
                DialogService.ShowError(ex.Message);
                Tracer.TraceException(ex);

                DialogService.ShowError("Request Trial License Pack is failed. Email is not sent. ");
                

                return false;
            }
        }

        #endregion

        #region Internal Member Functions

        internal void SetCustomContact(string emailAddress)
        {
            // The email comes from the argument and the other fields from
            // ViewModelLocator.Current.PointOfContact. Because the SelectedPrimaryContact setter
            // skips the code, the current AutorizationCode is left unchanged.
            SelectedPrimaryContact = new PrimaryContact(emailAddress, ViewModelLocator.Current.PointOfContact.FirstName, ViewModelLocator.Current.PointOfContact.LastName, ViewModelLocator.Current.PointOfContact.Company, ViewModelLocator.Current.PointOfContact.Phone, ViewModelLocator.Current.PointOfContact.AutorizationCode);
        }
        #endregion

        /// <summary>
        /// Re-evaluated on each read. In Office365 the ServiceMailbox Graph API or EWS config is
        /// chosen by Configuration_.CurrentExchangeProviderType; every other environment uses the
        /// on-premise EWS config.
        /// </summary>
        public ExchangeProviderConfig Config
        {
            get
            {
                 if (ViewModelLocator.Current.ExchangeEnvironmentOptions.EnvironmentType == ExchangeEnvironmentType.Office365)
                {
                    return Configuration_.CurrentExchangeProviderType ==
                           ExchangeProviderType.GraphApi
                               ? ViewModelLocator.Current.ServiceMailbox.CurrentGraphApiConfig  
                               : ViewModelLocator.Current.ServiceMailbox.CurrentEwsConfig;
                }
                else
                {
                    return ViewModelLocator.Current.OnPremiseServiceMailbox.CurrentEwsConfig;
                }
            }
        }

        /// <summary>
        /// Reads TargetEmail from whichever of the two known config types Config returns; any other
        /// type, or a null config, gives null.
        /// </summary>
        private string ConfigTargetEmail
        {
            get
            {
                var config = Config;
                if (config is EWSProviderConfig ewsConfig)
                {
                    return ewsConfig.TargetEmail;
                }

                if (config is ExchangeGraphApiProviderConfig graphApiConfig)
                {
                    return graphApiConfig.TargetEmail;
                }

                return null;
            }
        }
    }
}
