/*
 * Holds the application's persisted settings as a set of properties. Each property is backed by a
 * private field and raises a change notification through RaisePropertyChanged on every assignment,
 * with no check for an unchanged value. AppSettingsService serializes an instance with Json.NET
 * into appSettings.json and deserializes it back, so the properties here become the keys of that
 * file. The field initializers decide what a fresh instance, or a file missing a key, ends up
 * with: IsFirstRun and AlwaysStartPresenterView start true, LastUsedDate starts at
 * DateTime.MinValue, SearchHistory starts empty, and UpdatePath has a fixed initial string.
 */
using CommonServiceLocator;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models;
using MelneDor.Common.Applications.Infrastructure.Helpers;

namespace MelneDor.Common.Applications.Services
{
    /// <summary>
    /// Implements IAppSettingsProvider on top of NotifyBase, which supplies RaisePropertyChanged.
    /// Listeners therefore see each setting as it is assigned, including values Json.NET assigns
    /// through the setters while reading the file.
    /// </summary>
    public class AppSettingsProvider : NotifyBase, IAppSettingsProvider
    {
        private string _SelectedConnectionName;
        public string SelectedConnectionName
        {
            get { return _SelectedConnectionName; }
            set
            {
                _SelectedConnectionName = value;
                RaisePropertyChanged(nameof(SelectedConnectionName));
            }
        }

        /// <summary>
        /// MinValue stands for a date that was never set. It is what a fresh instance, or a file
        /// without this key, yields.
        /// </summary>
        private DateTime _LastUsedDate = DateTime.MinValue;
        public DateTime LastUsedDate
        {
            get { return _LastUsedDate; }
            set
            {
                _LastUsedDate = value;
                RaisePropertyChanged(nameof(LastUsedDate));
            }
        }

        /// <summary>
        /// This property is serialized with the rest of the settings, so whatever array is held
        /// here at save time is written to the file and comes back on the next load.
        /// </summary>
        private string[] _ArgsToProcess;
        public string[] ArgsToProcess
        {
            get { return _ArgsToProcess; }
            set
            {
                _ArgsToProcess = value;
                RaisePropertyChanged(nameof(ArgsToProcess));
            }
        }

        private string _CustomConnections;
        public string CustomConnections
        {
            get { return _CustomConnections; }
            set
            {
                _CustomConnections = value;
                RaisePropertyChanged(nameof(CustomConnections));
            }
        }

        /// <summary>
        /// Starts true, so a missing settings file or a file without this key reads as a first run.
        /// Only an explicit false in the JSON, or an assignment, clears it.
        /// </summary>
        private bool _IsFirstRun = true;
        public bool IsFirstRun
        {
            get { return _IsFirstRun; }
            set
            {
                _IsFirstRun = value;
                RaisePropertyChanged(nameof(IsFirstRun));
            }
        }

        private System.Version _DeclinedUpdateVersion;

        /// <summary>
        /// The value is written and read through CustomVersionConverter instead of Json.NET's
        /// default handling. Changing that converter changes how this key must look in files that
        /// already exist.
        /// </summary>
        [JsonConverter(typeof(CustomVersionConverter))]
        public System.Version DeclinedUpdateVersion
        {
            get { return _DeclinedUpdateVersion; }
            set
            {
                _DeclinedUpdateVersion = value;
                RaisePropertyChanged(nameof(DeclinedUpdateVersion));
            }
        }

        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set
            {
                _UserName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        private string _VaultDns;
        public string VaultDns
        {
            get { return _VaultDns; }
            set
            {
                _VaultDns = value;
                RaisePropertyChanged(nameof(VaultDns));
            }
        }

        private string _VaultId;
        public string VaultId
        {
            get => _VaultId;
            set
            {
                _VaultId = value;
                RaisePropertyChanged(nameof(VaultId));
            }
        }
        
        private string _UserId;
        public string UserId
        {
            get { return _UserId; }
            set
            {
                _UserId = value;
                RaisePropertyChanged(nameof(UserId));
            }
        }

        private string _vSession;
        public string VSession
        {
            get { return _vSession; }
            set
            {
                _vSession = value;
                RaisePropertyChanged(nameof(VSession));
            }
        }

        private string _userInformation;
        public string UserInformation
        {
            get { return _userInformation; }
            set
            {
                _userInformation = value;
                RaisePropertyChanged(nameof(UserInformation));
            }
        }

        private string _getUserInfo;
        public string GetUserInfo
        {
            get { return _getUserInfo; }
            set
            {
                _getUserInfo = value;
                RaisePropertyChanged(nameof(GetUserInfo));
            }
        }

        private string _idUrl;
        public string IdUrl
        {
            get { return _idUrl; }
            set
            {
                _idUrl = value;
                RaisePropertyChanged(nameof(IdUrl));
            }
        }

        private string _environmentUrl;
        public string EnvironmentUrl
        {
            get { return _environmentUrl; }
            set
            {
                _environmentUrl = value;
                RaisePropertyChanged(nameof(EnvironmentUrl));
            }
        }

        /// <summary>
        /// Starts as an empty list, so callers can add to it on a fresh instance without a null
        /// check. The setter replaces the reference and accepts null. Adding items through the
        /// getter raises no notification; only assigning a new list does.
        /// </summary>
        private List<String> _SearchHistory = new List<String>();
        public List<String> SearchHistory
        {
            get { return _SearchHistory; }
            set
            {
                _SearchHistory = value;
                RaisePropertyChanged(nameof(SearchHistory));
            }
        }

        private string _authTokenUrl;
        public string AuthTokenUrl
        {
            get { return _authTokenUrl; }
            set
            {
                _authTokenUrl = value;
                RaisePropertyChanged(nameof(AuthTokenUrl));
            }
        }

        /// <summary>
        /// The value a loaded file keeps when it has no UpdatePath key. A saved file carries
        /// whatever value is current at save time.
        /// </summary>
        private string _updatePath = "https://updates.example/404";
        public string UpdatePath
        {
            get => _updatePath;
            set
            {
                _updatePath = value;
                RaisePropertyChanged(nameof(UpdatePath));
            }
        }

        private string _minimumVersionFileUrl;
        public string MinimumVersionFileUrl
        {
            get { return _minimumVersionFileUrl; }
            set
            {
                _minimumVersionFileUrl = value;
                RaisePropertyChanged(nameof(MinimumVersionFileUrl));
            }
        }

        private bool _isStartSlideshowWindowed;
        public bool IsStartSlideshowWindowed
        {
            get => _isStartSlideshowWindowed;
            set
            {
                _isStartSlideshowWindowed = value;
                RaisePropertyChanged(nameof(IsStartSlideshowWindowed));
            }
        }
        
        private HardwareAccelerationInfo _hardwareAcceleration = null;
        public HardwareAccelerationInfo HardwareAcceleration
        {
            get => _hardwareAcceleration;
            set
            {
                _hardwareAcceleration = value;
                RaisePropertyChanged(nameof(HardwareAcceleration));
            }
        }

        /// <summary>
        /// Starts true, so presenter view stays on until a false is assigned or loaded.
        /// </summary>
        private bool _alwaysStartPresenterView = true;

        public bool AlwaysStartPresenterView
        {
            get => _alwaysStartPresenterView;
            set
            {
                _alwaysStartPresenterView = value;
                RaisePropertyChanged(nameof(AlwaysStartPresenterView));
            }
        }

        private string _AuthorizationDomain;
        public string AuthorizationDomain
        {
            get { return _AuthorizationDomain; }
            set
            {
                _AuthorizationDomain = value;
                RaisePropertyChanged(nameof(AuthorizationDomain));
            }
        }

        private string _clmDeviceId;

        public string ClmDeviceId
        {
            get => _clmDeviceId;
            set
            {
                _clmDeviceId = value;
                RaisePropertyChanged(nameof(ClmDeviceId));
            }
        }


        /// <summary>
        /// Nullable, so null stands for no value here, where LastUsedDate uses DateTime.MinValue
        /// for the same purpose.
        /// </summary>
        private DateTime? _LastAppUpgradedDatetime = null;
        public DateTime? LastAppUpgradedDatetime
        {
            get => _LastAppUpgradedDatetime;
            set
            {
                _LastAppUpgradedDatetime = value;
                RaisePropertyChanged(nameof(LastAppUpgradedDatetime));
            }
        }
    }
}
