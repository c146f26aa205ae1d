/*
 * Code-behind for an options page that uses its own view model as DataContext and keeps the bottom
 * app bar pinned open. Navigation parameters can pick the starting tab or supply the app settings
 * view model. Each change of the view model's SelectedViewType calls FindName on the grid for that
 * tab, then rebinds the media library view. Logout asks for confirmation before clearing session
 * state and running the logout command, while quit hands off to the tray menu's command.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.ComponentModel;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.ViewModels.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.SettingsPane;
using SeltaVo.ViewModel.UserDetail;
using SeltaVo.ViewModel;

namespace SeltaVo.View.SettingsPane
{
    public sealed partial class OptionsPage : Page
    {
        /// <summary>
        /// Created at field initialization, so it already exists when the constructor assigns
        /// DataContext and subscribes to it.
        /// </summary>
        public VMOptionsPage VM { get; private set; } = new VMOptionsPage();

        public OptionsPage()
        {
            DataContext = this.VM;
            // Subscribed before InitializeComponent, so property changes raised while the XAML
            // loads still reach the handler.
            this.VM.PropertyChanged += OnViewModel_PropertyChanged;
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A page without an app bar leaves BottomAppBar null, so both Loaded and Unloaded
            // check before touching its Closing event.
            if (BottomAppBar != null)
            {
                this.BottomAppBar.Closing += BottomAppBar_Closing;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.Closing -= BottomAppBar_Closing;
            }
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // An exact type comparison, so a subclass of VMUserDetail does not open the profile
            // tab.
            if (e.Parameter != null && e.Parameter.GetType() == typeof(VMUserDetail))
            {
                VM.NavigateToMyProfileTab();
            }

            // Any other parameter leaves AppSettingsVM as it was.
            if (e.Parameter is IAppSettingsVM appSettingsVM)
            {
                VM.AppSettingsVM = appSettingsVM;
            }

            OpenBottomAppBar();
        }

        /// <summary>
        /// Reopening on every close, together with IsSticky, keeps the bar shown for as long as the
        /// page is displayed.
        /// </summary>
        private void BottomAppBar_Closing(object sender, object e)
        {
            OpenBottomAppBar();
        }

        private void OpenBottomAppBar()
        {
            if (this.BottomAppBar != null)
            {
                this.BottomAppBar.IsOpen = true;
                this.BottomAppBar.IsSticky = true;
            }
        }

        private void OnViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VM.SelectedViewType))
            {
                // A view type not listed here loads no grid, but the media library rebinding below
                // still runs.
                switch (VM.SelectedViewType)
                {
                    case OptionsViewType.General:
                        FindName(nameof(GeneralTabGrid));
                        break;

                    case OptionsViewType.Database:
                        FindName(nameof(DatabaseTabGrid));
                        break;

                    case OptionsViewType.Media:
                        FindName(nameof(MediaTabGrid));
                        break;

                    case OptionsViewType.ActivityLog:
                        FindName(nameof(ActivityLogGrid));
                        break;

                    case OptionsViewType.MyInsights:
                        FindName(nameof(MyInsightsGrid));
                        break;

                    case OptionsViewType.MyProfile:
                        FindName(nameof(MyProfileGrid));
                        break;

                    case OptionsViewType.Nitro:
                        FindName(nameof(NitroGrid));
                        break;
                }

                // This view can be null until the part of the page holding it is loaded, so it is
                // rebound after every tab change.
                if (MediaLibrarySettingsView != null)
                {
                    MediaLibrarySettingsView.DataContext = this.VM.AppSettingsVM;
                }
            }
        }

        /// <summary>
        /// The yes callback runs logoutOperation, and null is passed as the other callback.
        /// </summary>
        private async void OnLogout()
        {
            string message = Settings.MessageManager.getMessageCatalogWithDefault(
                Settings.MessageCatalogConstants.MSG_TABLET_LOGOUT_CONFIRM,
                Settings.MessageCatalogConstants.MSG_CAT_IPAD, "Are you sure you wish to log out?");

            var warningWindow = new Controls.TortenexWarningYesNo(message,
                (obj, arg) =>
                {
                    logoutOperation();
                    return;
                }, null);

            // The warning is shown anchored to the logout button.
            await warningWindow.Show(LogoutBtn);
        }

        private void OnQuit()
        {
            var trayMenuVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<ITrayMenuVM>();
            trayMenuVM.QuitCmd.Execute();
        }

        private void logoutOperation()
        {
            // Clears the saved scheduler employee and button helper state first, so nothing
            // selected carries over into the next session.
            SchedulerInfo.SaveSelectedEmployee = null;
            ButtonHelper.CleanUp();

            var overlayController = CommonServiceLocator.ServiceLocator.Current.GetInstance<OverlayController>();
            overlayController.CleanUp();

            // close open popups in order to trigger optionspage popup navigation to correct tab.
            var popups = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetOpenPopupsForXamlRoot(App.XamlRoot);
            // Every popup open on the app's XamlRoot is closed before logging out.
            foreach (var popup in popups)
            {
                popup.IsOpen = false;
            }

            var logoutProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogOutProvider>();
            // The logout command is the last step, after all local state and popups are cleared.
            logoutProvider.LogOut.ExecuteSafe();
        }

        private async Task ShowSettingsDialogAsync()
        {
        }
    }
}
