/*
 * Code-behind for a territory tree page. It builds a VMTerritoryTreePage from navigation
 * parameters and toggles a popup named view that lists sibling projects. It also turns
 * expand-toggle clicks into expand and collapse calls, and widens the shared territory header as
 * row grids report their sizes. Toggle handlers act only between Page_Loaded and Page_Unloaded,
 * which set _isLoaded. Page_Loaded also wires handlers onto the toggle button most recently stored
 * by expandToggleBtn_Loaded, and Page_Unloaded removes them.
 */
using System.Linq;

namespace SeltaVo.View.Align
{
    using System;
    using System.Collections.Generic;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Input;
    using Tortenex.CrmDesktop.Views.Features;
    using SeltaVo.Model;
    using SeltaVo.Model.Align;
    using SeltaVo.Service;
    using SeltaVo.View.Utility;
    using SeltaVo.ViewModel.Align;

    public sealed partial class VTerritoryTreePage : Page
    {
        /// <summary>
        /// True only between Page_Loaded and Page_Unloaded. Toggle events outside that window are
        /// ignored.
        /// </summary>
        private bool _isLoaded;
        private VMTerritoryTreePage _vm;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Initializes a new instance of the <see cref="VTerritoryTreePage" /> class.
        /// </summary>
        public VTerritoryTreePage()
        {
            _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();
            this.InitializeComponent();
            // The popup is given the app's XamlRoot so it can open in this window.
            this.view.XamlRoot = App.XamlRoot;
        }

        /// <summary>
        /// Each toggle button's Loaded event overwrites this, so only the most recently loaded one
        /// is kept.
        /// </summary>
        private ToggleButton _expandToggleButton;

        private void backButton_RightTapped(object sender, RightTappedRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Holding(object sender, HoldingRoutedEventArgs e)
        {
            NavigationHistoryUtils.ShowNavigationHistory(sender, e);
        }

        private void backButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _navigationService.GoBack();
        }

        protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // If either key is missing, _vm stays null and the DataContext is left as it was. The
            // other handlers check _vm for null.
            if (e != null && e.Parameter != null && e.Parameter is Dictionary<string, object>)
            {
                Dictionary<string, object> paramsDict = e.Parameter as Dictionary<string, object>;
                if (paramsDict.ContainsKey("currentProjectId") && paramsDict.ContainsKey("projectList"))
                {
                    var currentProjectId = paramsDict["currentProjectId"].ToString();
                    // The "as" cast yields null when the parameter is not a List of
                    // MTerritoryProject.
                    var projectList = paramsDict["projectList"] as List<MTerritoryProject>;
                    _vm = new VMTerritoryTreePage(currentProjectId, projectList);
                    this.DataContext = _vm;
                }
            }
        }

        private void viewBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no sibling projects there is nothing to choose from, so the popup is not
            // toggled.
            if (_vm == null || _vm.SiblingProjects == null || _vm.SiblingProjects.Count == 0)
            {
                return;
            }

            if (this.view != null)
            {
                this.view.IsOpen = !this.view.IsOpen;
            }
        }

        private void viewListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.view != null)
                this.view.IsOpen = false;
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as Button).DataContext != null)
            {
                // Setting SelectedItem also raises SelectionChanged, which closes the popup as
                // well.
                this.viewListView.SelectedItem = (sender as Button).DataContext;
            }
            if (this.view != null)
            {
                this.view.IsOpen = false;
            }
        }

        private void viewListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.view != null && this.view.IsOpen)
            {
                var rect = ViewUtils.GetElementRect(this.viewBtn);
                // For example, a button rect width of 100, a back button of 40, an arrow of 20 and
                // a list of 200 give 100+80+40-5-20-200 = -5. Because that is not positive, the
                // offset falls back to 40-5 = 35.
                var horizontalOffset = rect.Width + 80 + this.backButton.ActualWidth - 5 - this.arrowDown.ActualWidth - this.viewListView.ActualWidth;
                this.view.HorizontalOffset = horizontalOffset > 0 ? horizontalOffset : this.backButton.ActualWidth - 5;
                this.view.VerticalOffset = rect.Y + rect.Height;
                // Keeps the list at least 50 pixels above the bottom of the window, measured from
                // the top of the button.
                this.viewListView.MaxHeight = App.Window.Bounds.Height - rect.Y - 50;
            }
        }

        private void expandToggleBtn_Checked(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }

            ToggleButton button = sender as ToggleButton;
            if (button != null)
            {
                MAlignedTerritory terr = button.DataContext as MAlignedTerritory;
                if (terr != null && _vm != null)
                {
                    // Checked means collapsed, matching the initial IsChecked = !IsExpanded set in
                    // Page_Loaded. The IsExpanded test avoids collapsing an already collapsed
                    // territory.
                    if (terr.IsExpanded)
                    {
                        _vm.CollapseTerritory(terr);
                    }
                }
            }
        }

        private void expandToggleBtn_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }

            ToggleButton button = sender as ToggleButton;
            if (button != null)
            {
                MAlignedTerritory terr = button.DataContext as MAlignedTerritory;
                if (terr != null && _vm != null)
                {
                    // Unchecked means expanded, so only a collapsed territory is expanded here.
                    if (!terr.IsExpanded)
                    {
                        _vm.ExpandTerritory(terr);
                    }
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = true;
            if (this._expandToggleButton != null)
            {
                //set up event-handlers and initial toggle button state checking IsExpanded
                if (this._expandToggleButton.DataContext is MAlignedTerritory terr)
                {
                    // The initial checked state is set before the handlers are attached, so
                    // syncing it does not trigger an expand or collapse.
                    this._expandToggleButton.IsChecked = !terr.IsExpanded;
                }
                this._expandToggleButton.Checked += expandToggleBtn_Checked;
                this._expandToggleButton.Unchecked += expandToggleBtn_Unchecked;
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
            if (this._vm != null)
            {
                // Resetting to zero makes the header width grow again from the sizes measured next
                // time.
                this._vm.TerritoryHeaderWidth = 0;
            }
            if (this._expandToggleButton != null)
            {
                this._expandToggleButton.Checked -= expandToggleBtn_Checked;
                this._expandToggleButton.Unchecked -= expandToggleBtn_Unchecked;
            }
        }

        private void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._vm == null)
            {
                return;
            }
            // Each row grid is expected to hold a StackPanel bound to an MAlignedTerritory as its
            // first child. Any other layout is skipped.
            if (!(((sender as Grid).Children.FirstOrDefault() as StackPanel) is StackPanel stackPanel))
            {
                return;
            }
            if (!(stackPanel.DataContext is MAlignedTerritory territory))
            {
                return;
            }
            var textMargin = territory.TerritoryTextMargin;

            // For example, a default width of 200, a panel of 180 and a left margin of 40 give a
            // required width of 220. If the current header is narrower than that, it grows to 220.
            // Otherwise the panel is stretched to the header width minus its margin so the rows
            // line up.
            if (this._vm.TerritoryHeaderWidth < Math.Max(this._vm.DefaultTerritoryHeaderWidth, stackPanel.ActualWidth + textMargin.Left))
            {
                //need to update this._vm.TerritoryHeaderWidth
                var tempTotalWidth = Math.Max(this._vm.DefaultTerritoryHeaderWidth, stackPanel.ActualWidth + textMargin.Left);
                _vm.TerritoryHeaderWidth = tempTotalWidth;
            }
            else if (this._vm.TerritoryHeaderWidth - textMargin.Left > 0)
            {
                stackPanel.Width = this._vm.TerritoryHeaderWidth - textMargin.Left;
            }
            // Only the first measured width is recorded for each territory id. Later resizes do
            // not replace it.
            if (!this._vm.DesiredTerritoryWidthDict.ContainsKey(territory.id))
            {
                this._vm.DesiredTerritoryWidthDict.Add(territory.id, stackPanel.ActualWidth + textMargin.Left);
            }
        }

        private void expandToggleBtn_Loaded(object sender, RoutedEventArgs e)
        {
            _expandToggleButton = sender as ToggleButton;
        }
    }
}
