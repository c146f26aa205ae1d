/*
 * Hosts the call-objectives list page. The page opens either normally or as a modal launched from
 * a home-page widget, as CallObjectiveUtils decides from the navigation parameter. Forward
 * navigation builds and initializes a fresh VMCallObjectivesPage and adds the sunrisebar. Leaving
 * the page removes the sunrisebar and, in widget mode, registers the widget marker parameter with
 * the navigation service again.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using CommonServiceLocator;

namespace SeltaVo.View
{
    public sealed partial class CallObjectivesPage : Page, IModalPage
    {
        private VMCallObjectivesPage _vm;
        private bool fromHomePageWidget = false;
        public CallObjectivesPage()
        {
            InitializeComponent();
        }

        public bool IsModalMode(object parameter = null)
        {
            return CallObjectiveUtils.IsFromHomePageWidget(parameter);
        }

        public string GetTitle(object parameter)
        {
            if (!CallObjectiveUtils.IsFromHomePageWidget(parameter))
            {
                // Only the widget-launched modal gets a title, the plural call-objective label.
                return string.Empty;
            }

            return CallObjectiveUtils.CallObjectiveLabelPlural();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Back navigation keeps the existing view model and data context, so state from the
            // earlier visit is not rebuilt.
            if (e.NavigationMode == NavigationMode.Back)
            {
                return;
            }

            // Stored so that OnNavigatingFrom can tell how the page was opened.
            fromHomePageWidget = CallObjectiveUtils.IsFromHomePageWidget(e.Parameter);
            _vm = new VMCallObjectivesPage(fromHomePageWidget);
            _vm.Init();
            DataContext = _vm;
            AddSunrisebar();
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            if (fromHomePageWidget)
            {
                // Passes the widget marker with an empty value to the navigation service before
                // the page is left.
                ServiceLocator.Current.GetInstance<INavigationService>().AddParameter(
                    CallObjectiveUtils.SetFromHomePageWidgetParameter(),
                    string.Empty);
            }
            RemoveSunrisebar();
        }
        
        private void AddSunrisebar()
        {
            SunrisebarUtils.GetSunrisebar(GetSunrisebarType())?.AddSunrisebar(_vm, mainGrid, 1);
        }
        
        private void RemoveSunrisebar()
        {
            SunrisebarUtils.GetSunrisebar(GetSunrisebarType())?.RemoveSunrisebar(mainGrid);
        }
        
        private CachedSunrisebarType GetSunrisebarType()
        {
            return CachedSunrisebarType.None;
        }

        private void ItemListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // Clicks on anything other than a VMCallObjectivePageItem are ignored.
            if (e.ClickedItem is VMCallObjectivePageItem clickedItem)
            {
                _vm.COItemClickCommand.Execute(clickedItem);
            }
        }
    }
}
