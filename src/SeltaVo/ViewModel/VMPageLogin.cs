/*
 * Backs the login page: it loads past logins from the metadata database into a bindable list,
 * preselects the entry with the newest timestamp, and keeps the typed username, the selected
 * entry, the branding image and the localized labels in step with each other. SignIn chooses
 * between a first-time sync, where the local database is deleted and a FirstRefresh runs, and a
 * FullRefresh that runs only when no user id is known or metadata is incomplete. After a
 * successful sync it runs the post-sign-in setup and can navigate home. Any exception ends in
 * SignInFailed. The Username and SelectedLogin setters call each other, and each is guarded so the
 * mutual calls stop after one round.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Features._20_3_9_2;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal.Interfaces;
using MelneDor.Common;
using MelneDor.Common.Applications.Services;
using SeltaVo.Database;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Service.Log;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Utils;
using SeltaVo.View.Converter;

namespace SeltaVo.ViewModel
{
    public class VMPageLogin : VMBase
	{
		/// <summary>
		/// These services are resolved by field initializers, which run before the constructor
		/// body, so the service locator must already be configured when this view model is created,
		/// and ResetState can use them.
		/// </summary>
		private readonly IAuthProvider _authProvider = ServiceLocator.Current.GetInstance<IAuthProvider>();
		private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
		private readonly IWebView2Service _webView2Service = ServiceLocator.Current.GetInstance<IWebView2Service>();

		public VMPageLogin()
		{
			ResetState();
		}

		public void ResetState()
		{
			IsInputEnabled = true;
			IsLoginError = false;
			LoginFailedMessage = string.Empty;

			string lastLoginTimeStamp = null;
			// Each history row is a tuple of username, org type text and timestamp; the org type
			// is parsed case-insensitively, so "sandbox" and "Sandbox" both give Sandbox, while
			// text naming neither member makes Enum.Parse throw.
			var list = _metadataDbService.GetLoginHistory();
			Logins = new ObservableCollection<Login>();
			foreach ((string, string, string) item in list)
			{
				Logins.Add(
					new Login(
						item.Item1,
						(Login.OrgType)Enum.Parse(
							typeof(Login.OrgType),
							item.Item2,
							true),
						item.Item3));
			}

			// Select the most recent login if available
			if (Logins.Count > 0)
			{
				// Timestamps are compared as strings, so they must sort as text in time order for
				// the newest login to come first; only the first element of the sorted copy is
				// used.
				lastLoginTimeStamp = new ObservableCollection<Login>(from x in Logins orderby x.LastLoginTimeStamp descending select x).ElementAt(0).LastLoginTimeStamp;
			}

			// An empty or null newest timestamp falls back to the first history entry; when
			// several entries share the newest stamp, FirstOrDefault picks the earliest of them in
			// history order.
			if (!string.IsNullOrEmpty(lastLoginTimeStamp))
			{
				SelectedLogin = Logins.FirstOrDefault(x => x.LastLoginTimeStamp == lastLoginTimeStamp);
			}
			else if (Logins.Count > 0)
			{
				SelectedLogin = Logins[0];
			}
		}

		private RelayCommand? _newSignInCommand;
		/// <summary>
		/// The command is created once on first read and passes true so a successful sign-in
		/// navigates home; the returned Task is not awaited, so the command returns before sign-in
		/// finishes.
		/// </summary>
		public RelayCommand NewSignInCommand => _newSignInCommand ??= new RelayCommand(() => { SignIn(true); });

		private bool _isInputEnabled;
		public bool IsInputEnabled
		{
			private set { _isInputEnabled = value; RaisePropertyChanged("IsInputEnabled"); }
			get { return _isInputEnabled; }
		}

		public bool IsInSignIn { private set; get; }

		private bool _isSettingOpened;

		public bool IsDropdownVisible => Logins.Count > 0;

		public async Task<bool> SignIn(bool navigateToHomePage)
		{
			// The previous failure message and error flag are cleared before any work, so a retry
			// does not keep showing the last error.
			LoginFailedMessage = String.Empty;
			IsInputEnabled = false;
			IsLoginError = false;
			try
			{
				HomePageContentTracking.ClearCache();
				NetworkLog.LogNetworkAvailability();
				IsInputEnabled = true;

				// A false result means no sync has been recorded, so the local database is deleted
				// and a first-refresh sync runs in the sync popup; the last argument is the
				// inverse of AppxLaunchedByProtocol.
				if (!_metadataDbService.GetLastSyncRow())
				{
					_metadataDbService.DeleteDb();
					VMSyncWindow.Instance.PopupOpen = true;
					bool isSyncSuccessful = await VMSyncWindow.Instance.InvokeSync(navigateToHomePage, SyncCommand.FirstRefresh, !CommFunc.AppxLaunchedByProtocol);
					
					if (isSyncSuccessful)
					{
						await SignInSuccessAsync(navigateToHomePage);
					}

					// After a failed first sync the timestamp table is cleared, and false is
					// returned directly without going through SignInFailed, so no login error
					// message is set on this path.
					if (!isSyncSuccessful)
					{
						_metadataDbService.ClearTimestampTable();
					}

					return isSyncSuccessful;
				}
				else
				{
					bool isSyncSuccessful = true;
					// With a recorded sync, a full refresh runs only when the signed-in user has
					// no id or metadata is incomplete; otherwise isSyncSuccessful stays true and
					// sign-in proceeds with no sync at all.
					if (string.IsNullOrEmpty(MUser.LoginUser.id) || ServiceLocator.Current.GetInstance<ICustomDocumentPresentationService>().IsMetadataIncomplete)
					{
						VMSyncWindow.Instance.PopupOpen = true;
						isSyncSuccessful = await VMSyncWindow.Instance.InvokeSync(navigateToHomePage, SyncCommand.FullRefresh);
					}

					if (isSyncSuccessful)
					{
						await SignInSuccessAsync(navigateToHomePage);
					}

					return isSyncSuccessful;
				}
			}
			catch (Exception e)
			{
				// Exceptions from the sync, the post-sign-in setup, search initialization or
				// navigation all land here; the message is logged against the typed username and
				// the page is put into its failed state.
				ActivityLog.updateActionLog("SignIn", Username, e.Message);
				SignInFailed();
				return false;
			}
		}

		/// <summary>
		/// Setup always runs after a successful sync; the full-text-search check and navigation run
		/// only when navigateToHomePage is true, so a caller passing false gets an initialized
		/// session but stays on the page.
		/// </summary>
		private async Task SignInSuccessAsync(bool navigateToHomePage)
		{
			await InitAfterSigninAsync();

			if (navigateToHomePage)
			{
				await VerifyFTSInitializationAsync();
				NavigateToHomePage();
			}
		}

		public VMUserMetrics UserMetricsViewModel { get; private set; }

		private bool _showUserMetricsForm;
		public bool ShowUserMetricsForm
		{
			get => _showUserMetricsForm;
			set => SetProperty(ref _showUserMetricsForm, value);
		}

		/// <summary>
		/// Does nothing unless advanced search is enabled, and initializes the index only when it
		/// reports not initialized, so repeated sign-ins do not initialize it again.
		/// </summary>
		private static async Task VerifyFTSInitializationAsync()
		{
			if (TortenexSettings.IsAdvancedSearchEnabled)
			{
				IFullTextSearch fts = ServiceLocator.Current.GetInstance<IFullTextSearch>();
				if (!await fts.IsInitializedAsync())
				{
					await fts.InitializeAsync();
				}
			}
		}

		/// <summary>
		/// Runs every setup step in sequence; all but the WebView2 initialization are synchronous
		/// calls, so an exception from any step stops the later steps and propagates to SignIn's
		/// catch.
		/// </summary>
		private async Task InitAfterSigninAsync()
		{
			DatabaseFunc.CreateNewRealTimeSyncTables();

			var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
			metadataProvider.Clear();
			ServiceLocator.Current.GetInstance<IPreferencesProvider>().Reload();

			// Init Logger
			ICommonFolderPathProvider commonFolderPathProvider = ServiceLocator.Current.GetInstance<ICommonFolderPathProvider>();
			Logger.Instance.Level = TortenexOptions.getLogLevel();
			Logger.Instance.LogFolder = commonFolderPathProvider.UserDataFolder;

			RepoCallReports.InitRepoCallReportInBackGround();

			// init VaultSettingsService
			ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>().Initialize();

			// init MAccount
			MAccount.Init();

			// Call ForceOnUI explicitly since InitMediaRenditions uses dispatcher.Invoke, which could result in a deadlock.
			// The UI thread is busy waiting here, and couldn't push messages to the dispatcher. LoadRulesOnThread (which is
			//  called from the media renditions' LoginUser) is running on a task without UI thread access. However, the ForceOnUI method
			//  already checks if we're executing on the UI thread, and just executes the delegate if this is the case, avoiding the
			//  need for dispatching messages to the dispatcher.
			ThreadingUtil.ForceOnUI(() =>
			{
				// init MediaRenditions Agent Rules
				ServiceLocator.Current.GetInstance<IMediaAgentService>().LoadAgentRules();
			});

			SvgImageSourceCache.Init();

			// init SunrisebarGroupDict
			SeltaVo.Service.NavigationService.InitSunrisebarGroupDict();

			// Sync TodoList, CallReport, etc.
			RealTimeSyncUtils.TriggerAutoSend();

            // Start the autosync data feed subscription.
            ServiceLocator.Current.GetInstance<IAutoSyncDownloadManager>().InitializeDataFeed();

			// init Clm
			ClmIocController.ContentSource = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled()
				? ClmContentSource.BinaryFileAndClmDocument
				: ClmContentSource.BinaryFile;

			// Before moving this location, be sure Preferences is already available.
			await _webView2Service.InitializeAsync();
		}

		private void SignInFailed()
		{
			// The text comes from the message catalog with "Login Failed." as fallback; the auth
			// provider's username is logged, or an empty string when it is null.
			LoginFailedMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_LOGIN_FAILED,
							 MessageCatalogConstants.MSG_CAT_TABLET, "Login Failed.");
			ActivityLog.updateActionLog("SignInFailed", _authProvider.UserName ?? string.Empty, "");
			// Input is re-enabled and the error flag raised so the user can retry and the view can
			// show the message.
			IsInputEnabled = true;
			IsLoginError = true;
		}

		private string _loginFailedMessage;

		public string LoginFailedMessage
		{
			set
			{
				_loginFailedMessage = value;
				RaisePropertyChanged("LoginFailedMessage");
			}
			get { return _loginFailedMessage; }
		}

		private bool _isLoginError = false;

		public bool IsLoginError
		{
			set
			{
				_isLoginError = value;
				RaisePropertyChanged("IsLoginError");
			}
			get { return _isLoginError; }
		}

		private string _loginSyncWarningMessage;

		public string LoginSyncWarningMessage
		{
			set
			{
				_loginSyncWarningMessage = value;
				RaisePropertyChanged("LoginSyncWarningMessage");
			}
			get { return _loginSyncWarningMessage; }
		}

		private string _loginMediaWarningMessage;

		public string LoginMeidaWarningMessage
		{
			set
			{
				_loginMediaWarningMessage = value;
				RaisePropertyChanged("LoginMeidaWarningMessage");
			}
			get { return _loginMediaWarningMessage; }
		}

		/// <summary>
		/// One dropdown entry for a previous login; username, org text and brush are fixed at
		/// construction, and only LastLoginTimeStamp has a public setter, each setter raising its
		/// own change event.
		/// </summary>
		public class Login : INotifyPropertyChanged
		{
			public enum OrgType { Production, Sandbox }

			/// <summary>
			/// Any value outside the two members gives an empty string.
			/// </summary>
			private static string OrgTypeToString(OrgType orgType)
			{
				switch (orgType)
				{
					case OrgType.Production:
						return "production";
					case OrgType.Sandbox:
						return "sandbox";
				}

				return string.Empty;
			}

            /// <summary>
            /// Both brushes are looked up once in the application resources when the Login type is
            /// first used, so Application.Current must exist by then; a resource that is not a
            /// SolidColorBrush gives null through the as cast.
            /// </summary>
            private static SolidColorBrush? productionForeground = Microsoft.UI.Xaml.Application.Current.Resources["TortenexBrandBlue"] as SolidColorBrush;
			private static SolidColorBrush? sandboxForeground = Microsoft.UI.Xaml.Application.Current.Resources["TortenexDarkOrange"] as SolidColorBrush;

            private static SolidColorBrush? GetOrgTypeForeground(OrgType orgType)
            {
                switch (orgType)
                {
                    case OrgType.Production:
                        return productionForeground;
                    case OrgType.Sandbox:
                        return sandboxForeground;
                }

                return null;
            }

            public Login(string username, OrgType orgType, string lastLoginTimeStamp)
            {
                // Text is the lowercase org name, for example "sandbox", and Foreground is the
                // brush for that org type, null for any other value.
                Foreground = VMPageLogin.Login.GetOrgTypeForeground(orgType);
                LastLoginTimeStamp = lastLoginTimeStamp;
                Text = VMPageLogin.Login.OrgTypeToString(orgType);
                User = username;
            }

            private SolidColorBrush _foreground;

            public SolidColorBrush Foreground
            {
                get { return _foreground; }
                private set
                {
                    _foreground = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Foreground"));
                }
            }

            private string _text;

            public string Text
            {
                get { return _text; }
                private set
                {
                    _text = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Text"));
                }
            }

            private string _user;

            public string User
            {
                get { return _user; }
                private set
                {
                    _user = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("User"));
                }
            }

            private string _lastLoginTimeStamp;
            public string LastLoginTimeStamp
            {
                get => _lastLoginTimeStamp;
                set
                {
                    _lastLoginTimeStamp = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("LastLoginTimeStamp"));
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;

            protected void OnPropertyChanged(PropertyChangedEventArgs? e)
            {
                PropertyChanged?.Invoke(this, e);
            }
        }

        private ObservableCollection<Login>? _logins;

        public ObservableCollection<Login>? Logins
        {
            set
            {
                _logins = value;
                RaisePropertyChanged("Logins");
            }
            get { return _logins; }
        }

        private Login? _selectedLogin;

        /// <summary>
        /// Selecting a non-null entry copies its User into Username; that setter finds the
        /// selection already matches and skips its search, which ends the mutual calls. Setting
        /// null only clears the branding image, and the localized labels are refreshed in both
        /// cases.
        /// </summary>
        public Login? SelectedLogin
        {
            set
            {
                _selectedLogin = value;
                RaisePropertyChanged("SelectedLogin");
                if (_selectedLogin != null)
                {
                    Username = _selectedLogin.User;
                    BrandingImagePath = GetLoginPageImage();
                }
                else
                {
                    BrandingImagePath = null;
                }
                RefreshMessages();
            }
            get { return _selectedLogin; }
        }

        private string? _brandingImagePath;
        public string? BrandingImagePath
        {
            set
            {
                // Null and empty both store an empty string, so after the first set the getter
                // never returns null.
                if (String.IsNullOrEmpty(value))
                {
                    _brandingImagePath = String.Empty;
                }
                else
                {
                    _brandingImagePath = value;
                }

                RaisePropertyChanged("BrandingImagePath");
            }
            get
            {
                return _brandingImagePath;
            }
        }

        private string? _username;

		public string Username
		{
			set
			{
				// The username is kept lowercase, so "User1" is stored as "user1"; null becomes an
				// empty string. Any edit also clears the login error state.
				if (value != null)
				{
				    _username = value.ToLower();
                }
				else
				{
					_username = String.Empty;
				}

                RaisePropertyChanged("Username");

                IsLoginError = false;
                LoginFailedMessage = string.Empty;

                // Only allow setting SelectedLogin internally instead of via the setter to avoid an infinite look with
                // the setter.
                if ((SelectedLogin != null && !SelectedLogin.User.Equals(_username, StringComparison.OrdinalIgnoreCase)) || SelectedLogin == null)
                {
                    // Logins must be non-null here; ResetState, which the constructor calls,
                    // always assigns it.
                    foreach(var login in Logins)
                    {
                        if (login.User.Equals(_username, StringComparison.OrdinalIgnoreCase))
                        {
                            SelectedLogin = login;
                            return;
                        }
                    }

                    if (SelectedLogin != null && !SelectedLogin.User.Equals(_username, StringComparison.OrdinalIgnoreCase))
                    {
                        SelectedLogin = null;
                    }
                }
            }
			get { return _username; }
		}

		public void NavigateToHomePage()
		{
			// Custom App API Service
			ServiceLocator.Current.GetInstance<CustomAppActionReactor>().IsAppFullyReady = true;
			// Marks the app ready for the custom app API, then hides the user metrics form and
			// drops its view model.
			ShowUserMetricsForm = false;
			UserMetricsViewModel = null;
		}

		private string GetLoginPageImage()
		{
			// Uses the customer-defined home page image when there is one, otherwise the fallback
			// image constant.
			var image = UserContentUtils.GetImagePathHomePage();
			if (!String.IsNullOrEmpty(image))
			{
				return image;
			}
			else
			{
				return UserContentUtils.LOGIN_NO_CUSTOMER_DEFINED_FALLBACK_IMAGE;
			}
		}

		/// <summary>
		/// When no forgot-password URL is configured in the catalog, the link text is empty as
		/// well.
		/// </summary>
		public string ForgotPasswordText =>
			String.IsNullOrEmpty(ForgotPasswordUrl) ? String.Empty
			: MessageManager.getMessageCatalogWithDefault(ConstantsAPI.FORGOT_PASSWORD, MessageCatalogConstants.MSG_CAT_TABLET, "Forgot your password?");


		public string ForgotPasswordUrl =>
			MessageManager.getMessageCatalog(ConstantsAPI.FORGOT_PASSWORD_URL, MessageCatalogConstants.MSG_CAT_TABLET);


		public string WelcomeText =>
			MessageManager.getMessageCatalogWithDefault(ConstantsAPI.WELCOME_TEXT,
				MessageCatalogConstants.MSG_CAT_TABLET, "Welcome to Tortenex");

        private void RefreshMessages()
		{
            // The message cache is cleared first so that the label getters, re-read after the
            // notifications below, fetch their text from the catalog again rather than from cached
            // values.
            MessageManager.clearCache();
            RaisePropertyChanged("ForgotPasswordText");
            RaisePropertyChanged("ForgotPasswordUrl");
            RaisePropertyChanged("WelcomeText");
            RaisePropertyChanged("SignInButtonContent");
            RaisePropertyChanged("YESContent");
			RaisePropertyChanged("NOContent");
			RaisePropertyChanged("UsernameLabel");
			RaisePropertyChanged("PasswordLabel");
			RaisePropertyChanged("SettingsLabel");
        }

		public string SignInButtonContent => MessageManager.getMessageCatalogWithDefault("LOGIN",
												MessageCatalogConstants.MSG_CAT_TABLET,
												"Sign In");

        public string YESContent => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_YES, MessageCatalogConstants.MSG_CAT_COMMON, "Yes");

        public string NOContent => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "No");

		/// <summary>
		/// Colons are removed from the catalog text, so "Username:" is shown as "Username".
		/// </summary>
		public string UsernameLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_USER_NAME, MessageCatalogConstants.MSG_CAT_TABLET, "Username").Replace(":", "");

		public string PasswordLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_PASSWORD, MessageCatalogConstants.MSG_CAT_TABLET, "Password").Replace(":", "");

		public string SettingsLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SETTINGS, MessageCatalogConstants.MSG_CAT_MOBILECRMAPP, "Settings");

		public string SignInFailedLabel => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_SIGN_IN_FAILED, MessageCatalogConstants.MSG_CAT_TABLET, "Sign In Failed");
	}
}
