/*
 * Drives the options screen: a tab bar of sunrisebar items, a selected tab, and one visibility
 * flag per tab view. InitSunrisebar builds the tabs, adding some only when their feature is
 * enabled. It then subscribes to the call report service's call mode flag. While call mode is on,
 * only tabs listed in _callModeAllowedTabs stay enabled, and the first enabled tab is selected.
 * Each tab command sets SelectedViewType, and its setter raises change notices for every
 * visibility flag. Because the selected type is static, the last chosen tab carries over to the
 * next instance of the page.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Tortenex.CrmDesktop.Universal;
using MelneDor.Common.Applications.Services;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.Nitro;
using SeltaVo.ViewModel.UserDetail;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using CommunityToolkit.Mvvm.Input;

namespace SeltaVo.ViewModel.SettingsPane
{
    public class VMOptionsPage : TortenexObservableObject
    {
        /// <summary>
        /// Kept only when the My Profile tab is created, so NavigateToMyProfileTab can select it.
        /// It stays null when that page is unavailable.
        /// </summary>
        private VMSunrisebarItem _myProfileTab;
        /// <summary>
        /// Static, so every instance shares one selection. A newly built page marks its tabs
        /// selected from the choice made on the previous page.
        /// </summary>
        private static OptionsViewType _selectedViewType;
        private readonly ICallReportService _callReportService;

        public IAppSettingsVM AppSettingsVM;

        public VMOptionsPage()
        {
            _callReportService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ICallReportService>();
            InitSunrisebar();
        }

        public string LABEL_OPTIONS
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OPTIONS, MessageCatalogConstants.MSG_CAT_COMMON, "Options");
            }
        }

        public string LABEL_SYNC
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("REFRESH", MessageCatalogConstants.MSG_CAT_SYNC, "Refresh");
            }
        }

        public string LABEL_LOGOUT
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault("LOG_OUT", MessageCatalogConstants.MSG_CAT_IPAD, "Log Out");
            }
        }

        public string LABEL_QUIT
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CORE2_QUIT_VAULT_CRM, MessageCatalogConstants.MSG_CAT_CORE2, "Quit Vault CRM");
            }
        }

        /// <summary>
        /// Gets or sets the VM sunrisebar property.
        /// </summary>
        /// <value>
        /// The VM sunrisebar.
        /// </value>
        public VMSunrisebar VMSunrisebar { get; set; } = new VMSunrisebar();

        /// <summary>
        /// Tabs whose Tag is in this array stay enabled while call mode is on. Only Media is
        /// listed.
        /// </summary>
        private OptionsViewType[] _callModeAllowedTabs = new OptionsViewType[] { OptionsViewType.Media };

        // Creates the sunrisebar tabs
        private void InitSunrisebar()
        {
            VMSunrisebar.ParentVM = this;

            // Tabs are added in a fixed order: General, Database, Media, the optional MyInsights
            // and Nitro, Activity Log, and the optional My Profile. In call mode the first enabled
            // tab in this order is the one selected.
            VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
            {
                Header = MessageManager.getMessageCatalogWithDefault( "GENERAL_OPTION", MessageCatalogConstants.MSG_CAT_IPAD, "General" ),
                IsSelected = ( SelectedViewType == OptionsViewType.General ),
                CommandPath = "GeneralTabSelectedCommand",
                Tag = OptionsViewType.General
            } );
            VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
            {
                Header = MessageManager.getMessageCatalogWithDefault( "DATABASE", MessageCatalogConstants.MSG_CAT_COMMON, "Database" ),
                IsSelected = ( SelectedViewType == OptionsViewType.Database ),
                CommandPath = "DatabaseTabSelectedCommand",
                Tag = OptionsViewType.Database
            } );
            VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
            {
                Header = MessageManager.getMessageCatalogWithDefault( "MEDIA", MessageCatalogConstants.MSG_CAT_IPAD, "Media" ),
                IsSelected = ( SelectedViewType == OptionsViewType.Media ),
                CommandPath = "MediaTabSelectedCommand",
                Tag = OptionsViewType.Media
            } );

            if( AnalyticsSync.IsAnalyticsEnabled() )
            {
                VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
                {
                    Header = MessageManager.getMessageCatalogWithDefault( "MYINSIGHTS", MessageCatalogConstants.MSG_CAT_FIELD_REPORTING, "MyInsights" ),
                    IsSelected = ( SelectedViewType == OptionsViewType.MyInsights ),
                    CommandPath = "MyInsightsTabSelectedCommand",
                    Tag = OptionsViewType.MyInsights,
                } );
            }

            if( NitroSync.Instance.IsEnabled() )
            {
                VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
                {
                    Header = MessageManager.getMessageCatalogWithDefault( "VDS", MessageCatalogConstants.MSG_CAT_IPAD, "Nitro" ),
                    IsSelected = ( SelectedViewType == OptionsViewType.Nitro ),
                    CommandPath = "NitroTabSelectedCommand",
                    Tag = OptionsViewType.Nitro
                } );
            }

            VMSunrisebar.SunrisebarHeaders.Add( new VMSunrisebarItem
            {
                Header = MessageManager.getMessageCatalogWithDefault( MessageCatalogConstants.MSG_TABLET_ACTIVITY_LOG, MessageCatalogConstants.MSG_CAT_TABLET, "Activity Log" ),
                IsSelected = ( SelectedViewType == OptionsViewType.ActivityLog ),
                CommandPath = "ActivityLogTabSelectedCommand",
                Tag = OptionsViewType.ActivityLog
            } );

            if( VMUserDetail.IsUserDetailPageAvailable() )
            {
                _myProfileTab = new VMSunrisebarItem
                {
                    Header = MessageManager.getMessageCatalogWithDefault( "USER_DETAIL_TAB_NAME", MessageCatalogConstants.MSG_CAT_USER_DETAIL, "My Profile" ),
                    IsSelected = ( SelectedViewType == OptionsViewType.MyProfile ),
                    CommandPath = "MyProfileTabSelectedCommand",
                    Tag = OptionsViewType.MyProfile
                };
                VMSunrisebar.SunrisebarHeaders.Add( _myProfileTab );
            }

            // ReactiveUI's WhenAnyValue sends the current value on subscription, so call mode is
            // applied once at start as well as on each later change. Handling runs on the main
            // thread because it changes bound tab state. The subscription is registered through
            // AddRxDisposable.
            AddRxDisposable( _callReportService.WhenAnyValue( x => x.IsCallModeEnabled ).ObserveOn( ReactiveUI.RxApp.MainThreadScheduler ).Subscribe( OnCallModeEnabled ) );
        }

        private void OnCallModeEnabled( bool isCallModeEnabled )
        {
            // In call mode, a tab is disabled only when its Tag is an OptionsViewType that is not
            // in the allowed list. Tabs with any other Tag stay enabled, and every tab is enabled
            // when call mode is off.
            VMSunrisebar.SunrisebarHeaders.ForEach( x =>
            {
                if( isCallModeEnabled && x.Tag is OptionsViewType view && !_callModeAllowedTabs.Contains( view ) )
                {
                    x.IsEnabled = false;
                    return;
                }

                x.IsEnabled = true;
            } );

            // Only entering call mode changes the selection. Leaving it re-enables the tabs and
            // keeps whichever tab was selected.
            if( isCallModeEnabled )
            {
                // With the current allowed list this finds Media, unless some tab with a
                // non-OptionsViewType Tag comes earlier in the bar.
                var firstAvailableTab = VMSunrisebar.SunrisebarHeaders.FirstOrDefault( x => x.IsEnabled );
                if( firstAvailableTab != null && firstAvailableTab.Tag is OptionsViewType view )
                {
                    SelectedViewType = view;
                    firstAvailableTab.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Does nothing when the My Profile tab was never added. Otherwise it sets both the view
        /// type and the tab's own IsSelected, so the view and the tab bar agree.
        /// </summary>
        public void NavigateToMyProfileTab()
        {
            if (_myProfileTab != null)
            {
                SelectedViewType = OptionsViewType.MyProfile;

                _myProfileTab.IsSelected = true;
            }
        }

        #region General Tab Commands
        /// <summary>
        /// Each tab command getter returns a new RelayCommand on every read. Each command only sets
        /// SelectedViewType to its own tab.
        /// </summary>
        public RelayCommand GeneralTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.General;
                });

            }
        }
        #endregion

        #region Database Tab Commands
        public RelayCommand DatabaseTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.Database;
                });

            }
        }
        #endregion

        #region Media Tab Commands
        public RelayCommand MediaTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.Media;
                });

            }
        }
        #endregion

        #region My Insights Tab Commands
        public RelayCommand MyInsightsTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.MyInsights;
                });

            }
        }
        #endregion

        #region Nitro Tab Commands
        public RelayCommand NitroTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.Nitro;
                });

            }
        }
        #endregion

        // Activity Tab Commands
        public RelayCommand ActivityLogTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.ActivityLog;
                });

            }
        }

        // My Profile Tab Command
        public RelayCommand MyProfileTabSelectedCommand
        {
            get
            {
                return new RelayCommand(delegate
                {
                    SelectedViewType = OptionsViewType.MyProfile;
                });
            }
        }

        /// <summary>
        /// Gets a value indicating whether the general tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the general tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsGeneralTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.General);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the database tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the database tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsDatabaseTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.Database);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the media tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the media tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsMediaTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.Media);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the MyInsights tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the MyInsights tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsMyInsightsTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.MyInsights);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Nitro tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the Nitro tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsNitroTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.Nitro);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the activity log tab is visible.
        /// </summary>
        /// <value>
        ///     <c>true</c> if the activity log tab is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsActivityTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.ActivityLog);
            }
        }

        /// <summary>
        /// Like the other flags, this one is true only for its own tab. The setter below raises a
        /// change notice for it, so the view updates.
        /// </summary>
        public bool IsMyProfileTabVisible
        {
            get
            {
                return (SelectedViewType == OptionsViewType.MyProfile);
            }
        }

        /// <summary>
        /// Gets or sets the selected options tab.
        /// </summary>
        /// <value>
        ///     The selected options tab.
        /// </value>
        public OptionsViewType SelectedViewType
        {
            // SetProperty returns true only when the value actually changes. Selecting the tab
            // that is already selected raises no notices.
            set
            {
                if (SetProperty(ref _selectedViewType, value, "SelectedViewType"))
                {
                    // Every Is...TabVisible flag is raised here by name. A new tab flag has to be
                    // added to this list, or its view will not update on selection.
                    RaisePropertyChanged("IsGeneralTabVisible");
                    RaisePropertyChanged("IsDatabaseTabVisible");
                    RaisePropertyChanged("IsMediaTabVisible");
                    RaisePropertyChanged("IsMyInsightsTabVisible");
                    RaisePropertyChanged("IsNitroTabVisible");
                    RaisePropertyChanged("IsActivityTabVisible");
                    RaisePropertyChanged("IsMyProfileTabVisible");
                }
            }
            get
            {
                return _selectedViewType;
            }
        }
    }
}
