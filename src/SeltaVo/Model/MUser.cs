/*
 * Models one user record of type user__sys on top of SObject, plus a static cache of the signed-in
 * user. LoginUser reads the current user id from the auth provider in the service locator. When
 * that id changes, it fetches the record through the data-service agent, falling back to a blank
 * MUser. ClearMUser and SetMockLoginUser overwrite the same cache. The country setters turn null
 * into empty and upper-case the value, and ValidCountries relies on that when it merges the
 * primary and additional country codes. IsSearchHit matches typed search terms against the name
 * fields.
 */
using AutoMapper;
using CommonServiceLocator;
using ReactiveUI.Fody.Helpers;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Service;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.Model
{
    /*
     * Note - this is the "user" object in crm.salesforce.com
     * Note - this was converted by replacing Date with System.DateTime
     */

    // Convert to persist using common save logic
    public class MUser : SObject
    {
        /// <summary>
        /// Object type name; the constructor and LoginUser spell out the same string literally, so
        /// a change here must be made there too.
        /// </summary>
        public const string SObjectTypeName = "user__sys";
        public const string NAME = "name__v";

        // Field names of the user, read by name in select lists.
        public static class Fields
        {
            public const string id = "id";
            public const string name__v = "name__v";
        }

        public MUser()
        {
            // Every new MUser carries this object name, including the blank fallbacks that
            // LoginUser caches.
            SObjName = "user__sys";
        }

        // Add support for QA bridge user type
        public static MUser LoginUser
        {
            // Reads the auth provider's user id on every access and compares it with the cache, so
            // a user switch triggers a new lookup instead of returning the previous user.
            get
            {
                {
                    // MUser.LoginUser should handle being null better
                    // Static cache not getting updated on user switch
                    var loginUserId = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Auth.IAuthProvider>().UserId;
                    // With no signed-in id, a cached user that still has an id is replaced by a
                    // blank one, so the previous user's data is not handed out. A cache that is
                    // blank or null is returned as is, so after ClearMUser this path yields null.
                    if (string.IsNullOrEmpty(loginUserId))
                    {
                        if (!string.IsNullOrEmpty(_loginUser?.id))
                            _loginUser = new MUser();

                        return _loginUser;
                    }

                    // Fetches again when the cache is null or holds another id, e.g. cached id A
                    // while the provider reports B; otherwise the cached instance is returned with
                    // no lookup.
                    if (_loginUser == null || _loginUser.id != loginUserId)
                    {
                        try
                        {
                            // Collects the names of every property declared on MUser itself;
                            // properties inherited from SObject are not in this set.
                            var fieldHash = new HashSet<string>(typeof(MUser).GetTypeInfo().DeclaredProperties.Select(x => x.Name));
                            var result = ServiceLocator.Current.GetInstance<IDataServiceUtilsAgent>()
                                .GetObjectFromId("user__sys", loginUserId, fieldHash) as MUser;
                            // The as cast yields null when the lookup returns nothing or a
                            // non-MUser object, and either case caches a blank MUser instead.
                            _loginUser = result ?? new MUser();
                        }
                        catch (Exception)
                        {
                            // A failed lookup also caches a blank user and records the failure in
                            // the activity log rather than throwing to the caller.
                            _loginUser = new MUser();
                            ActivityLog.updateActionLog("Get LoginUser", "LoginUser", "Retrieving LoginUser from database table failed.", (ActivityLog.logid)(-1));
                        }
                    }
                    return _loginUser;
                }
            }
        }

        
        private string _address__v = string.Empty;
        public string address__v
        {
            get { return _address__v; }
            set { SetProperty(ref _address__v, value); }
        }

        // country is stored as upper case
        private string _country__v = string.Empty;
        /// <summary>
        /// Null becomes empty and any other value is stored upper-cased, so 'us' is kept as 'US'.
        /// The comparison runs before upper-casing, so setting 'us' over a stored 'US' writes again
        /// with the same result.
        /// </summary>
        public string country__v
        {
            get { return _country__v; }
            set
            {
                // sometimes null
                if (value == null)
                    value = string.Empty;

                if (_country__v != value)
                    _country__v = value.ToUpper();
            }
        }

        private string _vCountry = string.Empty;
        public string vcountry__v
        {
            get { return _vCountry; }
            set
            {
                // sometimes null
                if (value == null)
                    value = string.Empty;

                // Unlike country__v, this keeps the value's case; only null is mapped to empty.
                if (_vCountry != value)
                {
                    _vCountry = value;
                }
            }
        }

        private string _network_additional_countries__v = string.Empty;
        /// <summary>
        /// Holds the semicolon-separated list that ValidCountries splits. It is stored upper-cased
        /// with null becoming empty, e.g. 'fr;de' is kept as 'FR;DE'.
        /// </summary>
        public string network_additional_countries__v
        {
            get { return _network_additional_countries__v; }
            set
            {
                // sometimes null
                if (value == null)
                    value = string.Empty;

                if (_network_additional_countries__v != value)
                {
                    _network_additional_countries__v = value.ToUpper();
                }
            }

        }

        public bool enable_clm_testing_features__v { get; set; }

        private string _user_identifier__v;
        public string user_identifier__v
        {
            get { return _user_identifier__v; }
            set
            {
                // Assigns only on change and raises no change notification, unlike
                // consent_admin__v below.
                if (_user_identifier__v != value)
                {
                    _user_identifier__v = value;
                }
            }
        }

        public string first_name__sys { get; set; }

        public string last_name__sys { get; set; }

        /// <summary>
        /// Concatenation treats a null part as empty: last 'Smith' and first 'Ann' give 'Smith,
        /// Ann', while a null first name gives 'Smith, '.
        /// </summary>
        public string LastNameFirstName { get { return last_name__sys + ", " + first_name__sys; } }

        public string company__sys { get; set; }

        public string email__sys { get; set; }

        private bool _consent_admin__v = false;
        public bool consent_admin__v
        {
            get { return _consent_admin__v; }
            set
            {
                if (_consent_admin__v != value)
                {
                    _consent_admin__v = value;
                    // Notification is raised by hand and only on a real change, e.g. false to
                    // true.
                    RaisePropertyChanged("consent_admin__v");
                }
            }
        }

        private string _concur_user_id__v;
        public string concur_user_id__v
        {
            get { return _concur_user_id__v; }
            set { SetProperty(ref _concur_user_id__v, value); }
        }

        public string userroleid__v { get; set; }

        // needed for meeting/training params
        public string remote_meeting_host_token__v { get; set; }

        // needed for Zoom - capturing User ID.
        public string remote_meeting_host_id__v { get; set; }
        public bool _remote_meeting_start_from_crm_online__v { get; set; }

        // Inactive vs System Owned User
        public bool isactive__v { get; set; }
        public bool system_owned_user__sys { get; set; }

        // adding clear for mock users, used for testing
        private static MUser _loginUser = new MUser();
        /// <summary>
        /// Drops the cached login user. The next LoginUser read fetches again when a signed-in id
        /// exists and returns null when none does.
        /// </summary>
        public static void ClearMUser()
        {
            _loginUser = null;
        }

        //<summary>Support for Additional Countries list on User detail object </summary>
        public List<string> ValidCountries()
        {
            List<string> validCountries = new List<string>(); // Initialize the list of valid country codes
            // Example: country__v 'US' with additional countries 'us; FR;;gbr;US' returns [US,
            // FR]. Empty pieces are skipped, 'gbr' fails the two-letter check, and both repeats of
            // US are dropped because the primary code is added first.
            if(!string.IsNullOrWhiteSpace(country__v) && country__v.Length == 2) { validCountries.Add(country__v); } // Only add the country if it is not null/whitespace and is a 2-letter code
            if(!string.IsNullOrWhiteSpace(network_additional_countries__v)) // Parse additional countries if provided
            {
                foreach(string s in network_additional_countries__v.Split(';')) // Split the semicolon delimited list into individual country codes
                {
                    if(!string.IsNullOrWhiteSpace(s))
                    {
                        // Trimming and upper-casing make ' us' equal to the stored 'US' before the
                        // duplicate check, which matters because List.Contains compares
                        // case-sensitively.
                        string c = s.Trim().ToUpper();
                        if(c.Length == 2 && !validCountries.Contains(c)) { validCountries.Add(c); } // Add country only if it is valid and not already in the list
                    }
                }
            }

            return validCountries;
        }

        /// <summary>
        /// A null or empty term array matches every user. With two terms, it is a hit when either
        /// term occurs, ignoring case, in the last or first name, so ['ann','xyz'] hits first name
        /// 'Anna'. Any other count checks only the first term, against name__v.
        /// </summary>
        public bool IsSearchHit(string[] searchSplit)
        {
            if (searchSplit == null || searchSplit.Length == 0)
                return true; // hit is anything

            if (searchSplit.Length == 2)
            {
                // hit anything ahs the values typed in the text box
                if (last_name__sys.IndexOf(searchSplit[0], StringComparison.OrdinalIgnoreCase) != -1 ||
                    first_name__sys.IndexOf(searchSplit[0], StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }

                if (last_name__sys.IndexOf(searchSplit[1], StringComparison.OrdinalIgnoreCase) != -1 ||
                    first_name__sys.IndexOf(searchSplit[1], StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }
            }
            else
            {
                // match name__v since it includes formatting preferences
                if (name__v.IndexOf(searchSplit[0], StringComparison.OrdinalIgnoreCase) != -1)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Replaces the cached login user directly. LoginUser keeps it only while its id equals the
        /// auth provider's user id, or while the provider has no id and this user's id is empty.
        /// </summary>
        public static void SetMockLoginUser(MUser user)
        {
            _loginUser = user;
        }

        private string _alternate_cdn__v;
        public string alternate_cdn__v
        {
            get { return _alternate_cdn__v; }
            set { _alternate_cdn__v = value; }
        }

        public string user_type__v { get; set; }
        private bool _enable_ms_teams__v;        
        public bool enable_ms_teams__v
        {
            get { return _enable_ms_teams__v; }
            set
            {
                if (_enable_ms_teams__v != value)
                {
                    _enable_ms_teams__v = value;
                    RaisePropertyChanged("enable_ms_teams__v");
                }
            }
        }

        private bool _enable_ms_outlook_calendar__v;        
        public bool enable_ms_outlook_calendar__v
        {
            get { return _enable_ms_outlook_calendar__v; }
            set
            {
                if (_enable_ms_outlook_calendar__v != value)
                {
                    _enable_ms_outlook_calendar__v = value;
                    RaisePropertyChanged("enable_ms_outlook_calendar__v");
                }
            }
        }

        private DateTime? _ms_outlook_last_pull_activity__v;
        public DateTime? ms_outlook_last_pull_activity__v
        {
            get { return _ms_outlook_last_pull_activity__v; }
            set
            {
                // Nullable comparison, so going from null to a date or from a date to null counts
                // as a change and raises notification.
                if (_ms_outlook_last_pull_activity__v != value)
                {
                    _ms_outlook_last_pull_activity__v = value;
                    RaisePropertyChanged("ms_outlook_last_pull_activity__v");
                }
            }
        }

        private DateTime? _ms_outlook_last_push_activity__v;
        public DateTime? ms_outlook_last_push_activity__v
        {
            get { return _ms_outlook_last_push_activity__v; }
            set
            {
                if (_ms_outlook_last_push_activity__v != value)
                {
                    _ms_outlook_last_push_activity__v = value;
                    RaisePropertyChanged("ms_outlook_last_push_activity__v");
                }
            }
        }

        private string _locale__sys;
        /// <summary>
        /// Localization Audit Log
        /// 10.10 | User | N | N/A | Locale__v | The user's or customer’s language and country setting | English (United States)
        /// </summary>
        public string locale__sys
        {
            get { return _locale__sys; }
            set
            {
                if (_locale__sys != value)
                {
                    _locale__sys = value;
                    RaisePropertyChanged("locale__sys");
                }
            }
        }
        private string _language__sys;
        /// <summary>
        /// Localization Audit Log
        /// 10.11 | User | N | N/A | Language__v | The user's or customer’s language setting | English
        /// </summary>
        public string language__sys
        {
            get { return _language__sys; }
            set
            {
                if (_language__sys != value)
                {
                    _language__sys = value;
                    RaisePropertyChanged("language__sys");
                }
            }
        }

        private string _language_code__v;
        public string language_code__v
        {
            get { return _language_code__v; }
            set
            {
                if (_language_code__v != value)
                {
                    _language_code__v = value;
                    RaisePropertyChanged("language_code__v");
                }
            }
        }

        private string _country_code__v;
        public string country_code__v
        {
            get { return _country_code__v; }
            set
            {
                if (_country_code__v != value)
                {
                    _country_code__v = value;
                    RaisePropertyChanged("country_code__v");
                }
            }
        }

        private string _security_profile__sys;
        public string security_profile__sys
        {
            get { return _security_profile__sys; }
            set { SetProperty(ref _security_profile__sys, value); }
        }

        private string _application_profile__v;
        public string application_profile__v
        {
            get { return _application_profile__v; }
            set { SetProperty(ref _application_profile__v, value); }
        }

        private string _mobilePhone;
        public string mobile_phone__sys {
            get { return _mobilePhone; }
            set { SetProperty(ref _mobilePhone, value); }
        }

        private string _officePhone;
        public string office_phone__sys {
            get { return _officePhone; }
            set { SetProperty(ref _officePhone, value); }
        }

        private string _label_set__sys;
        public string label_set__sys {
            get { return _label_set__sys; }
            set { SetProperty(ref _label_set__sys, value); }
        }

        public string TimeZoneSidKey { get; set; }
    }
}
