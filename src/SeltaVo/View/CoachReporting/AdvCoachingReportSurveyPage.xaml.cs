/*
 * Shows the detail sections of a coaching report survey, whose view model must arrive as the
 * navigation parameter. On each navigation the page sets that view model as DataContext, builds
 * the title bar, refills the list with the view model's DetailSections and shows a
 * validation-errors bar when the detail page returns one. While loaded, the page listens for a
 * message that scrolls the rep comment section into view. It also performs that scroll once on
 * load when the view model's ScrollToRepComment flag is set.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;
using SeltaVo.ViewModel.CoachingReports;
using SeltaVo.View.Controls;
using SeltaVo.View.Utility;
using SeltaVo.Utils;
using CommonServiceLocator;
using SeltaVo.Service;

namespace SeltaVo.View.CoachReporting
{
    public sealed partial class AdvCoachingReportSurveyPage : Page
    {
        private VMAdvCoachingReportSurveyPage _vm;
        private TortenexTitlebar _titleBar;
        private INavigationService _navigationService;

        public AdvCoachingReportSurveyPage()
        {
            InitializeComponent();
            _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The parameter is cast with 'as', and the lines below use _vm without null checks, so
            // navigation must pass a VMAdvCoachingReportSurveyPage.
            DataContext = _vm = e.Parameter as VMAdvCoachingReportSurveyPage;

            AddTitlebar();

            // Clearing first keeps sections from an earlier navigation to this page instance from
            // being listed twice.
            itemListView.Items.Clear();
            foreach (var item in _vm.DetailSections)
            {
                itemListView.Items.Add(item);
            }

            ErrorBarHolder.Children.Clear();
            var infoBar = _vm.DetailPage.BuildValidationErrorsInfoBar();
            if (infoBar is not null)
            {
                // The margin is set only when a bar exists, so an empty holder takes no extra
                // space from this code.
                ErrorBarHolder.Margin = new Thickness(16.0, 0.0, 16.0, 16.0);
                ErrorBarHolder.Children.Add(infoBar);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // Both null checks let the page be left even when no view model was ever set.
            _vm?.DetailPage?.CleanupValidationErrorsPopup();
        }

        private void AddTitlebar()
        {
            _titleBar = TitlebarUtils.GetTitlebar(CachedTitlebarType.None, null, _vm.DetailPage);
            _titleBar.SetBackground(null);
            _titleBar?.AddTitlebar(_vm, TitleBarGrid, 0);
        }

        private void RemoveTitlebar()
        {
            _titleBar?.RemoveTitlebar(TitleBarGrid);
            _titleBar = null;
        }

        /// <summary>
        /// The argument is ignored, so one handler serves both the app message and the direct call
        /// in Page_Loaded. Nothing scrolls unless a section is named "RepCommentExpander" and is an
        /// Expander, and any exception is swallowed.
        /// </summary>
        private void ScrollIntoViewACRRepCommentField(object obj)
        {
            if (_vm == null)
            {
                return;
            }

            try
            {
                var section = _vm.DetailSections.FirstOrDefault(x => x.Name == "RepCommentExpander") as SeltaVo.View.Controls.Expander;
                if (section == null)
                {
                    return;
                }

                itemListView.ScrollIntoView(section);
            }
            catch
            {
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Registered on Loaded and released on Unloaded, so the page handles this message only
            // while it is in the visual tree.
            AppMessage.ACRRepCommentScrollIntoView.Register(this, ScrollIntoViewACRRepCommentField);

            // scroll into view if needed
            if (DataContext is VMAdvCoachingReportSurveyPage desktopPage)
            {
                // The flag is read inside the queued work, when it runs, not at the moment Loaded
                // fires.
                ThreadingUtil.ForceOnUILow(async () =>
                {
                    if (desktopPage.ScrollToRepComment)
                    {
                        ScrollIntoViewACRRepCommentField(0);
                    }
                });
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            AppMessage.ACRRepCommentScrollIntoView.UnRegister(this, ScrollIntoViewACRRepCommentField);
        }
    }
}
