/*
 * Hosts a targets list for a VMMCCPTargets view model, rebuilt in code rather than declared in
 * markup, plus the filter, column selector and save-as-list dialogs around it. On load the control
 * takes its view model from DataContext, subscribes to its property and action events, and
 * restores the saved filters, sort, selected rows and scroll position from TargetState.
 * BuildListView swaps in a grid produced by MCCPTargetsRelatedList and caches the inner list view
 * and its header borders. Sort-header lookup, selection toggling and scroll queries all rely on
 * that cache. Unload removes the same event subscriptions that load adds.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SeltaVo.ViewModel.MCCP;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls.MCCP
{
    public sealed partial class MCCPTargets : UserControl
    {
        public double ToggleSwitchHeight { get { return 48; } }

        /// <summary>
        /// Found lazily from the list view's visual tree and reused afterwards; stays null until
        /// the template exposes it.
        /// </summary>
        private ScrollViewer _listViewScroll;
        /// <summary>
        /// Set by BuildListView only when the built grid holds exactly one list view child.
        /// </summary>
        private TortenexListView _listView;
        /// <summary>
        /// Header borders of the list view; their descendants are searched for sort headers by
        /// GetButtonBySortCmdParamFieldName.
        /// </summary>
        private Border _topBorder;
        private Border _topLeftBorder;
        /// <summary>
        /// Flyout and selector are created on first use and reused for later openings.
        /// </summary>
        private Flyout _columnSelectorFlyout;
        private MCCPTargetsColumnSelector _columnSelector;
        /// <summary>
        /// Assigned from DataContext on load or by BuildListView; once set, it is not replaced by a
        /// later DataContext.
        /// </summary>
        private VMMCCPTargets _vm = null;

		public MCCPTargets()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing until the view model has been picked up. If the app resources have no
        /// AppBlueButton style, the primary button keeps the default style.
        /// </summary>
        private async void OpenFilterModal(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (_vm != null)
            {
                Microsoft.UI.Xaml.Style blueButtonStyle = null;
                if (Application.Current.Resources.TryGetValue("AppBlueButton", out object styleObj))
                {
                    blueButtonStyle = styleObj as Microsoft.UI.Xaml.Style;
                }

                // The secondary (clear) button has no command; its effect is handled in
                // Filter_Closing.
                ContentDialog filterModal = new ContentDialog
                {
                    Content = new MCCPFilterPopup(),
                    PrimaryButtonText = _vm.ApplyButtonLabel,
                    PrimaryButtonStyle = blueButtonStyle,
                    PrimaryButtonCommand = _vm.ApplyCommand,
                    SecondaryButtonText = _vm.ClearButtonLabel,
                    CloseButtonText = _vm.CancelLabel,
                    CloseButtonCommand = _vm.CancelCommand,
                    XamlRoot = this.XamlRoot,
                    DataContext = _vm,
                    Resources =
                    {
                        ["ContentDialogMaxHeight"] = 1000,
                        ["ContentDialogMaxWidth"] = 800
                    }
                };

                // The Closing handler has to be attached before ShowAsync so the clear button can
                // keep the dialog open or reopen it.
                filterModal.Closing += Filter_Closing;
                await filterModal.ShowAsync();
            }
        }

        /// <summary>
        /// Only the secondary button gets special handling here. Apply and cancel run their
        /// commands and close normally.
        /// </summary>
        private async void Filter_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if(args.Result == ContentDialogResult.Secondary)
            {
                // When there is nothing to clear, closing is cancelled synchronously, before any
                // await, so the dialog stays open unchanged.
                if(!_vm.CanClearCommand())
                {
                    args.Cancel = true;
                    return;
                }

                // Allow the UI to repaint and repopulate the Bindings with the reset information.
                await Task.Yield();

                // By this point the handler has returned to the dialog without cancelling, so the
                // dialog has closed; the criteria are cleared and the same dialog is shown again
                // with the reset values.
                await _vm.ClearFilterCriteria();
                sender.ShowAsync();
            }
        }

        /// <summary>
        /// Runs only when DataContext is a VMMCCPTargets whose VMMCCP is set; otherwise nothing is
        /// wired and no state is restored.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext != null && DataContext is VMMCCPTargets && (DataContext as VMMCCPTargets).VMMCCP != null)
            {
                if (_vm == null)
                {
                    _vm = DataContext as VMMCCPTargets;
                }

                // These subscriptions are removed in UserControl_Unloaded under the same VMMCCP
                // check.
                _vm.PropertyChanged += MCCPTargets_PropertyChanged;

                _vm.OpenColumnSelector += OpenColumnSelector;
                _vm.CloseColumnSelector += CloseColumnSelector;
                _vm.TargetColumnClickAction += TargetColumnClicked;

				PersistTaragetState();
            }
        }

        /// <summary>
        /// Toggles the row's membership in the list view's selection: a selected row is deselected,
        /// an unselected one is added.
        /// </summary>
        private void TargetColumnClicked(VMMCCPTarget target)
        {
            if (_listView == null || target == null) return;

            if (_listView.SelectedItems.Contains(target))
            {
                _listView.SelectedItems.Remove(target);
                return;
            }

            _listView.SelectedItems.Add(target);
        }

        private void CloseColumnSelector()
        {
            if(_columnSelectorFlyout != null)
            {
                _columnSelectorFlyout.Hide();
            }
        }

        /// <summary>
        /// The selector copies the DataContext current at first opening. The flyout is reattached
        /// to whichever button raised the event, so it opens below that button.
        /// </summary>
        private void OpenColumnSelector(Button sender)
        {
            if(_columnSelector == null)
            {
                _columnSelector = new MCCPTargetsColumnSelector();

                _columnSelector.DataContext = DataContext;
            }

            if(_columnSelectorFlyout == null)
            {
                _columnSelectorFlyout = new Microsoft.UI.Xaml.Controls.Flyout();
                _columnSelectorFlyout.FlyoutPresenterStyle = Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Microsoft.UI.Xaml.Style;
                _columnSelectorFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom;
                _columnSelectorFlyout.Content = _columnSelector;
            }

            Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase.SetAttachedFlyout(sender, _columnSelectorFlyout);
            _columnSelectorFlyout.ShowAt(sender);
        }

        /// <summary>
        /// Replays the view model's saved TargetState in order: pick lists and filters, then sort,
        /// then selected rows, then scroll offset. Skips everything when the list view has not been
        /// built or there is no saved state.
        /// </summary>
        private async void PersistTaragetState()
        {
            if (TargetsListView != null && _vm.TargetState != null)
            {
				var state = _vm.TargetState;

                // Goal is to have ApplyCommand fire once!

                _vm.SelectedChannelPickListIndex = state.SelectedChannelPickListIndex;
                _vm.SelectedProductPickListIndex = state.SelectedProductPickListIndex;
                _vm.SelectedFilters = state.SelectedFilters;
                _vm.OnApplyCommand(true);

                // Sorting is restored only when a sort header is active and the saved field or
                // direction differs from it. PersistSortAction is raised only around that
                // ApplyColumnSorting call and cleared right after.
                if (_vm.CurrentSortButton != null && _vm.CurrentSortButton.Tag != null && _vm.CurrentSortButton.Tag is MCCPTargetsRelatedListSortCmdParam)
                {
                    var sortParam = _vm.CurrentSortButton.Tag as MCCPTargetsRelatedListSortCmdParam;

                    _vm.PersistSortAction = (state.SortCmdParam.FieldName != sortParam.FieldName || state.SortCmdParam.Ascending != sortParam.Ascending);
                    if (_vm.PersistSortAction)
                    {
                        var button = GetButtonBySortCmdParamFieldName(state.SortCmdParam);
                        if (button != null && button.Tag != null && button.Tag is MCCPTargetsRelatedListSortCmdParam)
                        {
                            (button.Tag as MCCPTargetsRelatedListSortCmdParam).Ascending = state.SortCmdParam.Ascending;
                            _vm.ApplyColumnSorting(button, false);
                        }

                        _vm.PersistSortAction = false;
                    }
                }

                // Saved rows are matched to the current Targets by Model.id, not by reference.
                // Rows whose id is no longer present are skipped.
                if (state.SelectedVMMCCPTargets != null && state.SelectedVMMCCPTargets.Count > 0 && TargetsListView != null && _vm.Targets != null)
                {
                    var selectedTarget = state.SelectedVMMCCPTargets;
                    foreach (var target in selectedTarget)
                    {
                        if (target != null && target.Model != null)
                        {
                            var selectedRow = _vm.Targets.Where(x => x.Model != null && x.Model.id == target.Model.id).FirstOrDefault();
                            if (selectedRow != null)
                            {
                                TargetsListView.SelectedItems.Add(selectedRow);
                            }
                        }
                    }
                }

                // Waits before scrolling: 300 ms when a channel or product pick list index above 0
                // or any filter is active, otherwise 100 ms. Only the vertical offset is passed to
                // ChangeView.
                if (state.LastScrollVerticalOffSet != 0 || state.LastScrollHorizontalOffSet != 0)
                {
                    if (_vm.SelectedChannelPickListIndex > 0 || _vm.SelectedProductPickListIndex > 0 || (_vm.SelectedFilters != null && _vm.SelectedFilters.Count > 0))
                    {
                        await Task.Delay(300);
                    }
                    else
                    {
                        await Task.Delay(100);
                    }

                    if (this._listViewScroll == null) GetListViewScrollViewer();

                    this._listViewScroll?.ChangeView(null, state.LastScrollVerticalOffSet, null);
                }
            }
        }

        /// <summary>
        /// Searches the top header border first and falls back to the top-left border. A header
        /// matches when its tag has the same FieldName and ProductIndex. Returns null for a null
        /// parameter, when neither border holds a Grid, or when nothing matches.
        /// </summary>
        private TortenexSunriseHeader GetButtonBySortCmdParamFieldName(MCCPTargetsRelatedListSortCmdParam sortCmdParam)
        {
            TortenexSunriseHeader foundButton = null;

            if (sortCmdParam != null)
            {
                if (_topBorder != null && _topBorder.Child != null && _topBorder.Child is Grid)
                {
                    var list = _topBorder.GetDescendantsOfType<TortenexSunriseHeader>();
                    if (list != null && list.Count() > 0)
                    {
                        foundButton =
                            list.Where(x => x.Tag != null &&
                                            x.Tag is MCCPTargetsRelatedListSortCmdParam &&
                                            (x.Tag as MCCPTargetsRelatedListSortCmdParam).FieldName == sortCmdParam.FieldName &&
                                            (x.Tag as MCCPTargetsRelatedListSortCmdParam).ProductIndex == sortCmdParam.ProductIndex)
                                .FirstOrDefault();
                    }
                }

                if (foundButton == null && _topLeftBorder != null && _topLeftBorder.Child != null && _topLeftBorder.Child is Grid)
                {
                    var list = _topLeftBorder.GetDescendantsOfType<TortenexSunriseHeader>();
                    if (list != null && list.Count() > 0)
                    {
                        foundButton =
                            list.Where(x => x.Tag != null &&
                                            x.Tag is MCCPTargetsRelatedListSortCmdParam &&
                                            (x.Tag as MCCPTargetsRelatedListSortCmdParam).FieldName == sortCmdParam.FieldName &&
                                            (x.Tag as MCCPTargetsRelatedListSortCmdParam).ProductIndex == sortCmdParam.ProductIndex)
                                .FirstOrDefault();
                    }
                }
            }

            return foundButton;
        }

        private void MCCPTargets_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_vm == null || _vm.VMMCCP == null) return;

            // Only these two properties change which columns the list shows, so only they trigger
            // a rebuild.
            if (e.PropertyName == "IsTeamActivityOn" ||
                e.PropertyName == "RelatedListType")
            {
                // The active sort tag is captured before the rebuild so it can be compared with
                // the sort state the rebuilt list reports afterwards.
                MCCPTargetsRelatedListSortCmdParam sortCmdParam = null;
                if (_vm.CurrentSortButton != null && _vm.CurrentSortButton.Tag != null && _vm.CurrentSortButton.Tag is MCCPTargetsRelatedListSortCmdParam)
                {
                    sortCmdParam = _vm.CurrentSortButton.Tag as MCCPTargetsRelatedListSortCmdParam;
                }

                BuildListView();

                if (sortCmdParam != null && _vm.CurrentSortButton != null && _vm.CurrentSortButton.Tag != null && _vm.CurrentSortButton.Tag is MCCPTargetsRelatedListSortCmdParam)
                {
                    var currentSortParam = _vm.CurrentSortButton.Tag as MCCPTargetsRelatedListSortCmdParam;

                    // After a team-activity switch, a changed sort is mapped to its counterpart
                    // field. The captured tag's FieldName is overwritten with the switched name
                    // and the matching new header is sorted in the old direction; the method then
                    // returns early.
                    if (e.PropertyName == "IsTeamActivityOn")
                    {
                        if (sortCmdParam.FieldName != currentSortParam.FieldName || sortCmdParam.Ascending != currentSortParam.Ascending)
                        {
                            string switchedFieldName = _vm.GetSortFieldNameChangeSwitch(sortCmdParam.FieldName);
                            if (!string.IsNullOrEmpty(switchedFieldName))
                            {
                                sortCmdParam.FieldName = switchedFieldName;
                                var button = GetButtonBySortCmdParamFieldName(sortCmdParam);
                                if (button != null && button.Tag != null && button.Tag is MCCPTargetsRelatedListSortCmdParam)
                                {
                                    (button.Tag as MCCPTargetsRelatedListSortCmdParam).Ascending = sortCmdParam.Ascending;
                                    _vm.ApplyColumnSorting(button, false);
                                    return;
                                }
                            }
                        }
                    }

                    // After a related-list-type change, the current sort is reapplied on the new
                    // header only when its field has a counterpart in
                    // GetSortFieldNameChangeSwitch.
                    if (e.PropertyName == "RelatedListType" && !string.IsNullOrEmpty(_vm.GetSortFieldNameChangeSwitch(currentSortParam.FieldName)))
                    {
                        var button = GetButtonBySortCmdParamFieldName(currentSortParam);
                        if (button != null && button.Tag != null && button.Tag is MCCPTargetsRelatedListSortCmdParam)
                        {
                            _vm.ApplyColumnSorting(button, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs VMMCCP, VMCyclePlan and CyclePlan. The related list is chosen by the cycle plan's
        /// object_type__v, and the old content of targetGrid is cleared only once a new grid was
        /// actually built.
        /// </summary>
        public void BuildListView()
        {
            if (_vm == null && DataContext != null && DataContext is VMMCCPTargets) _vm = DataContext as VMMCCPTargets;

            if (_vm == null || _vm.VMMCCP == null || _vm.VMCyclePlan == null || _vm.VMCyclePlan.CyclePlan == null) return;

            var relatedList = MCCPTargetsRelatedList.CreateInstance(_vm.VMCyclePlan.CyclePlan.object_type__v, _vm);
            if (relatedList == null) return;

            relatedList.IsTeamActivityOn = _vm.IsTeamActivityOn;

            Grid gridContainer = (relatedList.buildFullRelatedList(true) as Grid);
            if (gridContainer != null)
            {
                targetGrid.Children.Clear();
                if (gridContainer != null)
                {
                    if (gridContainer.Children.Count == 1 && gridContainer.Children[0] is ListView)
                    {
                        _listView = (gridContainer.Children[0] as TortenexListView);
                        // The header borders are captured only when the top contents are Borders;
                        // otherwise the earlier references are kept.
                        if (_listView.TopContent != null && _listView.TopContent is Border)
                        {
                            _topBorder = (_listView.TopContent as Border);
                        }
                        if (_listView.TopLeftContent != null && _listView.TopLeftContent is Border)
                        {
                            _topLeftBorder = (_listView.TopLeftContent as Border);
                        }
                    }

                    targetGrid.Children.Add(gridContainer);
                }
            }
        }

        public ListView TargetsListView => this._listView;

        /// <summary>
        /// Relies on the list view's template having a Border as its first visual child with the
        /// ScrollViewer as that Border's child; any other structure leaves the field null.
        /// </summary>
        private void GetListViewScrollViewer()
        {
            if (this._listView != null)
            {
                var scrollViewerBorder = VisualTreeHelper.GetChild(this._listView, 0) as Border;
                if (scrollViewerBorder != null)
                {
                    this._listViewScroll = scrollViewerBorder.Child as ScrollViewer;
                }
            }
        }

        /// <summary>
        /// Returns 0 when no scroll viewer can be found, for example before the list view has been
        /// built.
        /// </summary>
        public double GetVerticalScrollOffSet()
        {
            if (this._listViewScroll == null) GetListViewScrollViewer();

            if (this._listViewScroll != null)
            {
                return this._listViewScroll.VerticalOffset;
            }

            return 0;
        }

        public double GetHorizontalScrollOffSet()
        {
            if (this._listViewScroll == null) GetListViewScrollViewer();

            if (this._listViewScroll != null)
            {
                return this._listViewScroll.HorizontalOffset;
            }

            return 0;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Uses the same guard as loading, so a view model without VMMCCP has no subscriptions
            // to remove.
            if (_vm == null || _vm.VMMCCP == null) return;

            _vm.PropertyChanged -= MCCPTargets_PropertyChanged;
            _vm.OpenColumnSelector -= OpenColumnSelector;
            _vm.CloseColumnSelector -= CloseColumnSelector;
            _vm.TargetColumnClickAction -= TargetColumnClicked;
        }

        /// <summary>
        /// The Save button is enabled only while the view model's IsValidCreateListName is true,
        /// through a one-way binding to the dialog.
        /// </summary>
        private void AddToListButton_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.UI.Xaml.Style blueButtonStyle = null;
            if (Application.Current.Resources.TryGetValue("AppBlueButton", out object styleObj))
            {
                blueButtonStyle = styleObj as Microsoft.UI.Xaml.Style;
            }

            ContentDialog createListContentDialog = new ContentDialog
            {
                Content = new SaveAsListCtrl { DataContext = _vm },
                PrimaryButtonText = _vm.SaveButtonLabel,
                PrimaryButtonStyle = blueButtonStyle,
                PrimaryButtonCommand = _vm.CreateListCreateCommand,
                CloseButtonText = _vm.CancelLabel,
                XamlRoot = this.XamlRoot,
                DataContext = _vm,
                Resources =
                {
                    ["ContentDialogMaxHeight"]= 1000,
                    ["ContentDialogMaxWidth"]= 800
                }
            };

            Microsoft.UI.Xaml.Data.Binding isPrimaryButtonEnabledTextBinding = new Microsoft.UI.Xaml.Data.Binding
            {
                Source = _vm,
                Path = new Microsoft.UI.Xaml.PropertyPath(nameof(VMMCCPTargets.IsValidCreateListName)),
                Mode = Microsoft.UI.Xaml.Data.BindingMode.OneWay
            };

            createListContentDialog.SetBinding(Microsoft.UI.Xaml.Controls.ContentDialog.IsPrimaryButtonEnabledProperty, isPrimaryButtonEnabledTextBinding);

            // The name is reset before showing, so text typed in an earlier dialog does not carry
            // over.
            _vm.CreateListName = string.Empty;
            createListContentDialog.ShowAsync();
        }
    }
}
