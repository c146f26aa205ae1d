/*
 * Decides whether an account has a current sample opt-in, then sets the status message, severity
 * and opt-in button shown for it. Given an account id, the constructor queries
 * multichannel_consent__v records of the editable sample consent object type with the opt-in type
 * for that account, also matching the account's mobile id when that field exists. Records are
 * scanned from the latest expiration down. The first one with no expiration date, or one expiring
 * today or later, makes the opt-in valid. Without a valid opt-in, the required message shows, and
 * the button is offered only if a consent can be created. The command opens VMSampleOptInPage for
 * the same account and call report.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.DesktopViewModel;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using System.Data;
using CommunityToolkit.Mvvm;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.Call
{
    public class VMSampleOptInStatus : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private bool _showSampleOptInButton = true;
        public bool ShowSampleOptInButton { get { return _showSampleOptInButton; } set { SetProperty(ref _showSampleOptInButton, value); } }

        private string _accountId;
        private VMCallReport _callReport;
        public VMSampleOptInStatus()
        {
        }

        public VMSampleOptInStatus(string accountId, string accountRecordTypeId, VMCallReport callReport)
        {
            // A null id hides the status and runs no query. The button flag keeps its default of
            // true, and SampleOptInNull is built through this path.
            if (accountId == null)
            {
                ShowSampleOptInConsentStatus = false;
                return;
            }
            _accountId = accountId;
            _callReport = callReport;
            LoadSampleOptIn();
        }

        private bool _hasValidSampleOptIn = false;
        public bool HasValidSampleOptIn
        {
            get
            {
                return _hasValidSampleOptIn;
            }
            set
            {
                // Severity depends on this flag, so it is re-announced on change.
                if (SetProperty(ref _hasValidSampleOptIn, value))
                {
                    RaisePropertyChanged(nameof(SampleOptInSeverity));
                }
            }
        }

        /// <summary>
        /// Success for a valid opt-in, Warning otherwise.
        /// </summary>
        public UserMessageSeverity SampleOptInSeverity => HasValidSampleOptIn ? UserMessageSeverity.Success : UserMessageSeverity.Warning;
        bool _showSampleOptInConsentStatus = true;

        public bool ShowSampleOptInConsentStatus
        {
            get
            {
                return _showSampleOptInConsentStatus;
            }
            set
            {
                SetProperty(ref _showSampleOptInConsentStatus, value);
            }
        }
        private string _SampleOptInConsentMessage = String.Empty;
        public string SampleOptInConsentMessage
        {
            get
            {
                return _SampleOptInConsentMessage;
            }
            set
            {
                SetProperty(ref _SampleOptInConsentMessage, value);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted literal, for example O'Neil
        /// becomes O''Neil. A null value stays null.
        /// </summary>
        private static string EscapeSqlValue(string value) => value?.Replace("'", "''");

        private void LoadSampleOptIn()
        {
            // Without an editable sample consent type the status is hidden and nothing is loaded.
            var signature = _metadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", ObjectTypeFilter.Editable);
            if (signature == null)
            {
                ShowSampleOptInConsentStatus = false;
                ShowSampleOptInButton = false;
                return;
            }
            var optInsQuery = DataServiceFactory.GetInstance();
            optInsQuery.ObjectName = "multichannel_consent__v";
            optInsQuery.SelectFields = new HashSet<string>{
                    "opt_expiration_date__v"
                };
            // The account is reloaded with its mobile id so consents stored under either id count.
            // If the account is missing or has no mobile id, only _accountId is matched.
            if (_metadataProvider.DoesFieldExist("account__v", "mobile_id__v"))
            {
                var account = DataServiceUtils.GetObjectFromId("account__v", _accountId, new List<string>{"mobile_id__v", "id"}) as MAccount;
                if (account != null && !String.IsNullOrEmpty(account.mobile_id__v))
                {
                    optInsQuery.WhereClause = $"object_type__v = '{EscapeSqlValue(signature.id)}' and (account__v = '{EscapeSqlValue(account.id)}' or account__v = '{EscapeSqlValue(account.mobile_id__v)}') and opt_type__v = '{OptTypes.opt_in__v}'";
                }
                else
                {
                    optInsQuery.WhereClause = $"object_type__v = '{EscapeSqlValue(signature.id)}' and account__v = '{EscapeSqlValue(_accountId)}' and opt_type__v = '{OptTypes.opt_in__v}'";
                }
            }
            else
            {
                optInsQuery.WhereClause = $"object_type__v = '{EscapeSqlValue(signature.id)}' and account__v = '{EscapeSqlValue(_accountId)}' and opt_type__v = '{OptTypes.opt_in__v}'";
            }
            
            optInsQuery.Execute();
            var hasValidOptIn = false;
            // Nullable dates sort null below any value, so descending order puts the latest
            // expirations first and undated records last.
            var optInObjects = optInsQuery.GetSObjects().OrderByDescending(x => (x as MMultiChannelConsent).opt_expiration_date__v).ToList();
            foreach (var op in optInObjects)
            {
                //an optin without expiration date is valid OptIn
                var optIn = op as MMultiChannelConsent;
                if (optIn.opt_expiration_date__v != null)
                {
                    var Today = DateTime.Today.Date;
                    var expiration = optIn.opt_expiration_date__v.Value.Date;
                    // Only dates are compared, so a consent expiring today is still valid, while
                    // one that expired yesterday is skipped.
                    if (expiration.CompareTo(Today) > 0 || expiration.CompareTo(Today) == 0)
                    {
                        hasValidOptIn = true;
                        // The expiration is formatted as a short date in LocalizationUtils.Culture
                        // and appended after the valid message.
                        SampleOptInConsentMessage = SampleOptInMessageManager.GetSampleOptInValidMessage() + ' '
                            + SampleOptInMessageManager.GetSampleOptInExpirationMessage(optIn.opt_expiration_date__v.Value.ToString("d", LocalizationUtils.Culture));
                        break;
                    }
                    else
                    {
                        // Later dated records expire even earlier, so the scan only matters for
                        // undated records at the end.
                        continue;
                    }
                }
                else
                {
                    hasValidOptIn = true;
                    SampleOptInConsentMessage = SampleOptInMessageManager.GetSampleOptInValidMessage();
                    break;
                }
            }
            HasValidSampleOptIn = hasValidOptIn;
            if (!hasValidOptIn)
            {
                // Creating a new opt-in needs both a creatable sample consent type and
                // CanCreateWithoutLayable on the consent object.
                var canCreateNewSampleOptIn = _metadataProvider.GetObjectTypeByApiName("sample_consent__v", "multichannel_consent__v", ObjectTypeFilter.Creatable) != null;
                SampleOptInConsentMessage = SampleOptInMessageManager.GetSampleOptInRequiredMessage();
                ShowSampleOptInButton = _metadataProvider.CanCreateWithoutLayable("multichannel_consent__v") && canCreateNewSampleOptIn;
            }
            else
            {
                // A valid opt-in never offers the sign button.
                ShowSampleOptInButton = false;
            }
        }


        public RelayCommand SampleOptInCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The page view model is built when the command runs, so it loads the account
                    // at that moment.
                    var optInPage = new VMSampleOptInPage(_accountId, _callReport);
                    ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SamplesOptInPage", optInPage);
                });
            }
        }

        /// <summary>
        /// Shared instance for the case of no account: status hidden and no query run.
        /// </summary>
        internal static VMSampleOptInStatus SampleOptInNull = new VMSampleOptInStatus(null, null, null);

        public string SignLabel => TabletMessageManager.GetSignMessage();
    }
}
