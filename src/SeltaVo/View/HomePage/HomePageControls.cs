/*
 * Handles tile behaviour on the active home page and provides three layout value converters.
 * HPMainActive clears a section-navigation entry from the home page view model once it has loaded.
 * When a tile is tapped, it checks the tile's data type and, if that tile has content, opens the
 * matching detail page through the navigation service resolved from the locator. The converters
 * take tile height from an app resource, derive a bottom margin from a number, and scale content
 * width to the window.
 */
using System;
using System.Collections.Generic;
using Windows.Foundation;
using Windows.Foundation.Collections;
using CommonServiceLocator;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Service;
using SeltaVo.ViewModel;
using SeltaVo.Utils;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMainActive : UserControl
    {
        public VHomePage HomePageProxy { get; set; }

        public HPMainActive()
        {
            this.InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // On load, the NavigateToHomePageSection entry is removed from NavParam. Nothing
            // happens if the DataContext is not a VMHomePage or the key is absent.
            VMHomePage viewModel = this.DataContext as VMHomePage;
            if (viewModel != null && viewModel.NavParam.ContainsKey(HomePageUtils.NavigateToHomePageSection))
            {
                viewModel.NavParam.Remove(HomePageUtils.NavigateToHomePageSection);
            }
        }

        private void ZoomItem_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // The sender must be a ContentPresenter whose DataContext is the tile's data object;
            // any other sender, or a null DataContext, is ignored.
            ContentPresenter cp = sender as ContentPresenter;
            if (cp != null && cp.DataContext != null)
            {
                // Each tile data type maps to one destination, the first matching type wins, and
                // an unrecognised type does nothing. Every branch navigates only when its data
                // reports content, so tapping an empty tile stays on the home page.
                if (cp.DataContext is HPDataSuggestions)
                {
                    HPDataSuggestions dataSuggestions = cp.DataContext as HPDataSuggestions;
                    if (dataSuggestions.UrgentData.Count > 0 || dataSuggestions.NormalData.Count > 0)
                    {
                        // A non-null custom report switches the target to
                        // CustomXPageSuggestionsPage and is added under the Report key. Otherwise
                        // NativeXPageSuggestionsPage receives only the LaunchedFromHomePageWidget
                        // marker.
                        ViewModel.OrderManagement.OrderReport customSuggestionsReportOverride = SuggestionUtils.GetCustomSuggestionsReportOverride();
                        Dictionary<string, object> overriddenParameters = new Dictionary<string, object>() { { "LaunchedFromHomePageWidget", string.Empty } };
                        Type destinationPageType = typeof(Suggestions.NativeXPageSuggestionsPage);
                        if (customSuggestionsReportOverride != null)
                        {
                            overriddenParameters.Add("Report", customSuggestionsReportOverride);
                            destinationPageType = typeof(Suggestions.CustomXPageSuggestionsPage);
                        }
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(destinationPageType, overriddenParameters);
                    }
                }
                else if (cp.DataContext is HPDataCallObjectives)
                {
                    HPDataCallObjectives dataCallObjectives = cp.DataContext as HPDataCallObjectives;
                    if (dataCallObjectives.AlertsCount > 0 || dataCallObjectives.ObjectivesCount > 0)
                    {
                        // The call-objectives page cache is cleared before navigating, and the
                        // parameter from SetFromHomePageWidgetParameter is passed along.
                        CallObjectiveUtils.ClearCallObjectivesPageCache();
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(CallObjectivesPage), CallObjectiveUtils.SetFromHomePageWidgetParameter());
                    }
                }
                else if (cp.DataContext is HPDataAlert)
                {
                    HPDataAlert dataMyAlerts = cp.DataContext as HPDataAlert;
                    // Alerts, tasks, adds/drops, cycle plan and multi-channel tiles navigate
                    // without parameters, each gated by its own data flag.
                    if (dataMyAlerts.HasAnyData)
                    {
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(HPMyAlertsPage));
                    }
                }
                else if (cp.DataContext is HPDataTask)
                {
                    HPDataTask dataMyTasks = cp.DataContext as HPDataTask;
                    if (dataMyTasks.HasData)
                    {
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(HPMyTasksPage));
                    }
                }
                else if (cp.DataContext is HPDataAccountDelta)
                {
                    HPDataAccountDelta dataHighLevelView = cp.DataContext as HPDataAccountDelta;
                    if (dataHighLevelView.HasData)
                    {
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(HPTerritoryAddsDropsPage));
                    }
                }
                else if (cp.DataContext is HPDataCyclePlan)
                {
                    HPDataCyclePlan dataCyclePlan = cp.DataContext as HPDataCyclePlan;
                    if (dataCyclePlan.IsAnyData)
                    {
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(HPDataCyclePlanPage));
                    }
                }
                else if (cp.DataContext is HPDataMultiChannel)
                {
                    var dataMultiChannel = cp.DataContext as HPDataMultiChannel;
                    if (dataMultiChannel.IsAnyData)
                    {
                        INavigationService navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                        navigationService.Navigate(typeof(HPMultiChannelPage));
                    }
                }
            }
        }
    }

    public class TileHeightConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            // The bound value is ignored. The TileHeight application resource must exist and be a
            // double, or the lookup or cast throws.
            return (double)Application.Current.Resources["TileHeight"];
        }

        /// <summary>
        /// ConvertBack in each converter here returns the value unchanged and does not reverse
        /// Convert.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class TileMarginConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            double newMargin = 10;
            // Only a boxed double is scaled, so an int or null keeps the default of 10. A double
            // gives 5% of its value; for example, 300 becomes a bottom margin of 15.
            if (obj is double)
            {
                newMargin = ((double)obj) * 0.05;
            }

            // Only the bottom edge gets spacing; the other edges are zero.
            return new Thickness(0, 0, 0, newMargin);
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }

    public class HPContentWidthConverter : IValueConverter
    {
        public object Convert(object obj, Type targetType, object parameter, string language)
        {
            // Width is read from the app window's bounds each time the conversion runs, so it
            // reflects the size at that moment.
            double windowWidth = App.Window.Bounds.Width;

            // A bound IHomePageVM multiplies the window width by its SectionWidth; for example,
            // 1200 × 0.25 gives 300. Any other value falls back to 10% of the window, which is 120
            // in that case.
            if (obj is IHomePageVM)
            {
                double sectionWidth = (obj as IHomePageVM).SectionWidth;
                return windowWidth * sectionWidth;
            }
            else
                return windowWidth * 0.1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return value;
        }
    }
}
