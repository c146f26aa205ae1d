/*
 * Builds the territory assignments view from a VMTerritoryDetail data context and reports to it
 * when the embedded list is scrolling. On load the control subscribes to the view model's
 * PropertyChanged. Each TerritoryAssignmentsData change then builds a
 * TerritoryAssignmentConnectedList UI and shows it as the only item of itemGridView. If that
 * panel's second child is a ListView, its inner ScrollViewer is found once the list loads. Its
 * ViewChanging and ViewChanged events then set and clear IsAssignmentsListViewScrolling. Unloading
 * the control or the list removes these handlers.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.Align;

namespace SeltaVo.View.Controls.Align
{
    public sealed partial class TerritoryAssignments : UserControl
    {
        /// <summary>
        /// _listViewScroll is kept so _listView_Unloaded can detach the handlers from the same
        /// ScrollViewer they were attached to.
        /// </summary>
        private ScrollViewer _listViewScroll;
        private ScrollViewer _gridViewScroll;

        public TerritoryAssignments()
        {
            this.InitializeComponent();
        }


        private void itemGridView_Loaded(object sender, RoutedEventArgs e)
        {
            // The GridView's template root is expected to be a Border wrapping the ScrollViewer.
            // If either part is missing, the rails are left unchanged.
            var border = VisualTreeHelper.GetChild((GridView)sender,0)as Border;
            if (border == null) return;

            this._gridViewScroll = border.Child as ScrollViewer;
            if (this._gridViewScroll == null) return;

            this._gridViewScroll.IsHorizontalRailEnabled = true;
            this._gridViewScroll.IsVerticalRailEnabled = true;
        }

        /// <summary>
        /// Points at the ListView from the most recently built panel; each rebuild overwrites it.
        /// </summary>
        private ListView _listView;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a VMTerritoryDetail that is already the data context at load time is subscribed
            // to.
            if (this.DataContext == null) return;
            if (this.DataContext as ViewModel.Align.VMTerritoryDetail == null) return;

            (this.DataContext as ViewModel.Align.VMTerritoryDetail).PropertyChanged += VMTerritoryDetail_PropertyChanged;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Mirrors UserControl_Loaded, so property changes stop reaching this control once it
            // leaves the tree.
            if (this.DataContext == null) return;
            if (this.DataContext as ViewModel.Align.VMTerritoryDetail == null) return;

            (this.DataContext as ViewModel.Align.VMTerritoryDetail).PropertyChanged -= VMTerritoryDetail_PropertyChanged;
        }

        private void VMTerritoryDetail_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.DataContext == null) return;
            if (this.DataContext as ViewModel.Align.VMTerritoryDetail == null) return;

            ViewModel.Align.VMTerritoryDetail viewModel = this.DataContext as ViewModel.Align.VMTerritoryDetail;
            // Only a TerritoryAssignmentsData change triggers a rebuild, and a null value leaves
            // the current content in place.
            if (e.PropertyName == "TerritoryAssignmentsData")
            {
                if (viewModel.TerritoryAssignmentsData != null)
                {
                    var list = new TerritoryAssignmentConnectedList();
                    list.ChallengeLabel = viewModel.ChallengeTxt;

                    list.SetVM(viewModel);
                    list.InitDataContext(viewModel.TerritoryAssignmentsData);

                    FrameworkElement uielements = list.buildRelatedListUI();
                    // Only a StackPanel result is shown. A null or any other element is dropped,
                    // and the previous content stays.
                    if (uielements != null && uielements is StackPanel)
                    {
                        StackPanel sp = (StackPanel)uielements;
                        // The list is found by position. A panel with fewer than two children, or
                        // without a ListView at index 1, is still shown but gets no scroll
                        // tracking.
                        if (sp.Children.Count >= 2 && sp.Children[1]  is ListView)
                        {
                            _listView = (ListView)sp.Children[1];

                            _listView.SelectionMode = ListViewSelectionMode.None;

                            // Scroll handlers are attached in listView_Loaded because the
                            // ScrollViewer comes from the list's template, which is looked up only
                            // once the list has loaded.
                            _listView.Loaded += listView_Loaded;
                            _listView.Unloaded += _listView_Unloaded;
                        }

                        // Clearing first keeps a single item in itemGridView, the newest panel,
                        // placed 10 units below the top.
                        itemGridView.Items.Clear();
                        uielements.Margin = new Thickness(0, 10, 0, 0);
                        itemGridView.Items.Add(uielements);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches from the last ScrollViewer found. If none was found, there is nothing to
        /// remove.
        /// </summary>
        private void _listView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_listViewScroll != null)
            {
                this._listViewScroll.ViewChanging -= _listViewScroll_ViewChanging;
                this._listViewScroll.ViewChanged -= _listViewScroll_ViewChanged;
            }
        }

        private void listView_Loaded(object sender, RoutedEventArgs e)
        {
            // Same template walk as itemGridView_Loaded: a Border at child 0 whose Child is the
            // ScrollViewer.
            var border = VisualTreeHelper.GetChild((ListView)sender, 0) as Border;
            if (border == null) return;

            this._listViewScroll = border.Child as ScrollViewer;
            if (this._listViewScroll == null) return;

            this._listViewScroll.ViewChanging += _listViewScroll_ViewChanging;
            this._listViewScroll.ViewChanged += _listViewScroll_ViewChanged;
            this._listViewScroll.IsHorizontalRailEnabled = true;
            this._listViewScroll.IsVerticalRailEnabled = true;
        }

        private void _listViewScroll_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
        {
            // Intermediate events fire while a scroll or zoom is still running, so only the final
            // event clears the flag.
            if (e.IsIntermediate)
            {
                return;
            }
            if (this.DataContext == null) return;
            if (this.DataContext as ViewModel.Align.VMTerritoryDetail == null) return;

            (this.DataContext as ViewModel.Align.VMTerritoryDetail).IsAssignmentsListViewScrolling = false;
        }


        /// <summary>
        /// Fires for each step of a scroll, so the flag stays true until ViewChanged reports a
        /// non-intermediate end.
        /// </summary>
        private void _listViewScroll_ViewChanging(object sender, ScrollViewerViewChangingEventArgs e)
        {
            if (this.DataContext == null) return;
            if (this.DataContext as ViewModel.Align.VMTerritoryDetail == null) return;

            (this.DataContext as ViewModel.Align.VMTerritoryDetail).IsAssignmentsListViewScrolling = true;
        }
    }
}
