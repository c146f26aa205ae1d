/*
 * Drives the user-info page, which asks the signed-in user for a user type and a country code when
 * the stored values are absent or not among the known picklist codes. VerifyUserMetricsDataAsync
 * must run first. It fills blanks from an online fetch when possible, validates both codes, and
 * keeps them in static fields with the invalid ones set to null. CollectUserMetrics then builds
 * the view model, loads the display lists and flags which values are missing. ApplyUserInfoCommand
 * writes the chosen or kept codes to the login user, saves them when both fields are editable, and
 * navigates home.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Auth;
using SeltaVo.Database;
using SeltaVo.Repository;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Pairs a country code with its translated display name for the country list.
    /// </summary>
    public class CountryInfo
    {
        public string? CountryCode { get; set; }
        public string? Name { get; set; }
    }

    public class VMUserMetrics : VMBase
    {
        private static readonly IAuthProvider _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
        /// <summary>
        /// Set by the first CollectUserMetrics call that finds it unset; later calls keep that
        /// first action.
        /// </summary>
        public static Action NavigateToHomePageAction { get; private set; }
        public static bool InUnitTest { get; set; }

        private List<CountryInfo> _countryNames;
        public List<CountryInfo> CountryNames
        {
            get => _countryNames;
            set => SetProperty(ref _countryNames, value);
        }

        private List<string> _userTypes;
        public List<string> UserTypes
        {
            get => _userTypes;
            set => SetProperty(ref _userTypes, value);
        }

        /// <summary>
        /// -1 means nothing is selected; both index setters re-query the apply command's
        /// CanExecute.
        /// </summary>
        private int _selectedUserTypeIndex = -1;
        public int SelectedUserTypeIndex
        {
            get => _selectedUserTypeIndex;
            set
            {
                SetProperty(ref _selectedUserTypeIndex, value);
                ApplyUserInfoCommand.NotifyCanExecuteChanged();
            }
        }

        private int _selectedCountryCodeIndex = -1;
        public int SelectedCountryCodeIndex
        {
            get => _selectedCountryCodeIndex;
            set
            {
                SetProperty(ref _selectedCountryCodeIndex, value);
                ApplyUserInfoCommand.NotifyCanExecuteChanged();
            }
        }

        private bool _isUserTypeInfoMissing;
        public bool IsUserTypeInfoMissing
        {
            get => _isUserTypeInfoMissing;
            set => SetProperty(ref _isUserTypeInfoMissing, value);
        }

        private bool _isCountryCodeInfoMissing;
        public bool IsCountryCodeInfoMissing
        {
            get => _isCountryCodeInfoMissing;
            set => SetProperty(ref _isCountryCodeInfoMissing, value);
        }

        /// <summary>
        /// Shared between the static verification step and the instance. A null means the stored
        /// value was missing or invalid and the user must pick one.
        /// </summary>
        private static string? _lastSavedUserType;
        private static string? _lastSavedCountryCode;
        public string AboutYouLabel => MessageManager.getMessageCatalogWithDefault("ABOUT_YOU", MessageCatalogConstants.MSG_CAT_COMMON, "About You");
        public string UpdateUserInfoLabel => MessageManager.getMessageCatalogWithDefault("UPDATE_USER_INFO", MessageCatalogConstants.MSG_CAT_COMMON, "Update your user information.");
        public string UserTypeLabel => MessageManager.getMessageCatalogWithDefault("User_Type_vod", "USER_PRIVATE", "User Type");
        public string CountryLabel => MessageManager.getMessageCatalogWithDefault("Country_Code_vod", "USER_PRIVATE", "Country");
        /// <summary>
        /// Passes the field label as the argument for the {0} placeholder in the prompt.
        /// </summary>
        public string SelectUserTypePrompt => MessageManager.getMessageCatalogWithDefault("SELECT_FIELD", MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}", UserTypeLabel);
        public string SelectCountryPrompt => MessageManager.getMessageCatalogWithDefault("SELECT_FIELD", MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}", CountryLabel);
        public string ContinueLabel => MessageManager.getMessageCatalogWithDefault("CONTINUE", MessageCatalogConstants.MSG_CAT_COMMON, "Continue");

        public static string UserName => _authProvider.UserName ?? string.Empty;

        public static async Task<bool> VerifyUserMetricsDataAsync(ICommFuncCallerEx commFuncCaller, IActivityLogWrapper activityLogWrapper)
        {
            var userType = MUser.LoginUser.user_type__v;
            var countryCode = MUser.LoginUser.country_code__v;

            // The online fetch happens only when a value is blank and the device has internet. It
            // fills only the blank values and keeps any stored one.
            if (string.IsNullOrWhiteSpace(userType) || string.IsNullOrWhiteSpace(countryCode))
            {
                if (CommFunc.IsInternet())
                {
                    activityLogWrapper.WriteToActivityLog("About You page", UserName, "Fetching user info from online");
                    var typeAndCode = await commFuncCaller.GetUserMetricsValuesAsync();
                    
                    if (string.IsNullOrWhiteSpace(userType))
                        userType = typeAndCode.Item1;
                    if (string.IsNullOrWhiteSpace(countryCode))
                        countryCode = typeAndCode.Item2;
                        
                }
            }

            // Both values are saved first, then each invalid one is set to null. For example, a
            // valid stored type with a blank country while offline leaves the country null and
            // returns false.
            _lastSavedUserType = userType;
            _lastSavedCountryCode = countryCode;

            var shouldSkipMetrics = true;
            if (!IsValidUserType(userType))
            {
                _lastSavedUserType = null;
                shouldSkipMetrics = false;
            }
            if (!IsValidCountryCode(countryCode))
            {
                _lastSavedCountryCode = null;
                shouldSkipMetrics = false;
            }

            if (shouldSkipMetrics)
            {
                activityLogWrapper.WriteToActivityLog("About You page", UserName, "User info: " + _lastSavedUserType + ", " + _lastSavedCountryCode);
            }

            // True means both values are valid and the page can be skipped.
            return shouldSkipMetrics;
        }

        public static VMUserMetrics CollectUserMetrics(Action navigateToHomePageAction, IActivityLogWrapper activityLogWrapper)
        {
            if (NavigateToHomePageAction is null)
            {
                NavigateToHomePageAction = navigateToHomePageAction;
            }

            VMUserMetrics result = null;

            try
            {
                LogMissingValues(activityLogWrapper);

                var loginUser = MUser.LoginUser;
                // Opens the login user in the Edited state. If the builder returns another type,
                // the as cast yields null and the next call throws into the catch below.
                result = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(loginUser.id, loginUser.SObjName, loginUser.object_type__v, eObjectState.Edited) as VMUserMetrics;
                result.LoadCountryNames();
                result.LoadUserTypes();
                result.IsUserTypeInfoMissing = _lastSavedUserType == null;
                result.IsCountryCodeInfoMissing = _lastSavedCountryCode == null;
            }
            catch (Exception ex)
            {
                // The return value is null if the builder step failed; otherwise it is the
                // instance as far as it was initialised.
                activityLogWrapper.WriteToActivityLog("About You page", UserName, "Error in CollectUserMetrics - " + ex.Message);
            }

            return result;
        }

        private static void LogMissingValues(IActivityLogWrapper activityLogWrapper)
        {
            // Builds a comma-separated list, so with both values missing the log names
            // "user_type__v, country_code__v".
            string missingFields = "";

            if (string.IsNullOrWhiteSpace(_lastSavedUserType))
                missingFields += "user_type__v";
            if (string.IsNullOrWhiteSpace(_lastSavedCountryCode))
            {
                if (string.IsNullOrWhiteSpace(_lastSavedUserType))
                    missingFields += ", ";
                missingFields += "country_code__v";
            }

            activityLogWrapper.WriteToActivityLog("About You page", UserName, "Pre-selected value missing/incorrect for " + missingFields);

        }

        private void ApplyUserInfoSelections()
        {
            // Binds to the login user so the save below writes that record.
            this.Model = MUser.LoginUser;
            // Fields flagged missing take the user's choice; the others take their valid value,
            // stored or fetched online.
            if (SelectedUserTypeIndex >= 0 && IsUserTypeInfoMissing)
            {
                // The index maps straight into UserTypePicklistTranslations because LoadUserTypes
                // builds UserTypes in the same order.
                MUser.LoginUser.user_type__v = MessageManager.UserTypePicklistTranslations[SelectedUserTypeIndex].Item1;
            }
            else if (!IsUserTypeInfoMissing)
            {
                MUser.LoginUser.user_type__v = _lastSavedUserType;
            }

            if (SelectedCountryCodeIndex >= 0 && IsCountryCodeInfoMissing)
            {
                // The country index refers to the name-sorted _countryNames list, not the
                // translation order, so the code is read from that list.
                MUser.LoginUser.country_code__v = _countryNames[SelectedCountryCodeIndex].CountryCode;
            }
            else if (!IsCountryCodeInfoMissing)
            {
                MUser.LoginUser.country_code__v = _lastSavedCountryCode;
            }

            var userType = MetadataProvider.GetFieldDefn(Model.SObjName, "user_type__v");
            var countryCode = MetadataProvider.GetFieldDefn(Model.SObjName, "country_code__v");
            // The save is attempted only when both field definitions exist and are editable;
            // otherwise the values stay only on the in-memory login user.
            if (userType != null && userType.Editable && countryCode != null && countryCode.Editable)
            {
                bool success = false;

                var conn = DbFunc.NewPooledConn;
                // The connection lock is held for the save, and a successful save triggers an
                // immediate sync send.
                using (conn.Lock(true))
                {
                    success = DataSvc.Save(Model, null, conn);
                }

                if (success)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                }
            }
        }

        protected override void InitDataService()
        {
            DataSvc.ObjectName = "user__sys";
            // Loads only the id, the name, the mobile id and the two metrics fields for user__sys.
            DataSvc.SelectFields = new HashSet<string> { "id", "name__v", "mobile_id__v", "user_type__v", "country_code__v" };
        }

        internal override void NavigateBacktoReturnState()
        {

        }

        private void LoadCountryNames()
        {
            // Built once and sorted by translated name. The change notification is raised on every
            // call because the field is assigned directly rather than through the property.
            if (_countryNames == null)
            {
                var countryNames = new List<CountryInfo>();
                foreach ((string, string) countryCodePicklistEntry in MessageManager.CountryCodePicklistTranslations)
                {
                    var countryName = MessageManager.getMessageCatalogWithDefault(countryCodePicklistEntry.Item1, "USER_PRIVATE", countryCodePicklistEntry.Item2);
                    countryNames.Add(new CountryInfo { CountryCode = countryCodePicklistEntry.Item1, Name = countryName });
                }
                _countryNames = countryNames.OrderBy(x => x.Name).ToList();
            }
            RaisePropertyChanged("CountryNames");
        }
        
        private void LoadUserTypes()
        {
            // Kept in translation order so a selected index matches UserTypePicklistTranslations.
            if (_userTypes == null)
            {
                _userTypes = new List<string>();
                foreach ((string, string) userTypePicklistEntry in MessageManager.UserTypePicklistTranslations)
                {
                    _userTypes.Add(MessageManager.getMessageCatalogWithDefault(userTypePicklistEntry.Item1, "USER_PRIVATE", userTypePicklistEntry.Item2));
                }
            }
            RaisePropertyChanged("UserTypes");

        }

        /// <summary>
        /// Valid only when the value equals one of the picklist codes exactly, using case-sensitive
        /// ordinal comparison.
        /// </summary>
        private static bool IsValidUserType(string userType)
        {
            
            var isValid = false;
            foreach (var userTypePicklistEntry in MessageManager.UserTypePicklistTranslations)
            {
                if (userType == userTypePicklistEntry.Item1)
                {
                    isValid = true;
                    break;
                }
            }

            return isValid;
        }

        private static bool IsValidCountryCode(string countryCode)
        {
            var isValid = false;
            foreach (var countryCodePicklistEntry in MessageManager.CountryCodePicklistTranslations)
            {
                if (countryCode == countryCodePicklistEntry.Item1)
                {
                    isValid = true;
                    break;
                }
            }

            return isValid;
        }

        /// <summary>
        /// CanExecute: with both values missing, both must be selected; with only one missing, that
        /// one must be selected; with neither missing, the command stays disabled. Execute applies
        /// the selections, then runs the stored home navigation.
        /// </summary>
        public RelayCommand ApplyUserInfoCommand { get => _applyUserInfoCommand ??= new RelayCommand(() => { ApplyUserInfoSelections(); NavigateToHomePageAction.Invoke(); }, () => IsUserTypeInfoMissing && IsCountryCodeInfoMissing ? SelectedCountryCodeIndex >= 0 && SelectedUserTypeIndex >= 0 : !IsUserTypeInfoMissing ? IsCountryCodeInfoMissing && SelectedCountryCodeIndex >= 0 : SelectedUserTypeIndex >= 0); }
        private RelayCommand _applyUserInfoCommand;
    }

}
