/*
 * Hosts the sidebar filter dialog content, which splits filters between a regular control and an
 * MCCP control that share one view model. Apply copies both controls' current lines into the
 * selected bookmark's SidebarFilterItems, reapplies that bookmark and closes the hosting
 * ModalPopup with Primary. Cancel closes it with Secondary, and Clear only empties the two
 * controls. Outside calls for field changes and available lines go to one control, chosen by the
 * isMccp flag; a bookmark selection refreshes both. Panel sizes derive from the app window, and
 * child content heights derive from MaxHeight.
 */
using System;
using System.Collections.Generic;
using SeltaVo.View.Controls.SchedulerSidebar;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls.Primitives;
using CommunityToolkit.WinUI.Collections;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class SidebarFilterCtrl : UserControl
    {
        // VM
        private VMSchedulerAccountsBase _vm;

        /// <summary>
        /// Popup that hosts this control; Cleanup nulls it, after which the buttons no longer close
        /// anything.
        /// </summary>
        private ModalPopup _modalPopup;

        public SidebarFilterCtrl(VMSchedulerAccountsBase vm, ModalPopup modalPopup)
        {
            // DataContext and _vm are set before InitializeComponent so that markup bindings see
            // the view model from the start.
            this.DataContext = _vm = vm;
            _modalPopup = modalPopup;

            this.InitializeComponent();

            IsApplyFilter = false;

            // Each child control needs the view model before it can list or refresh its filter
            // fields.
            regularFilterCtrl.InitFilterFields(_vm);
            mccpFilterCtrl.InitFilterFields(_vm);
        }

        private void RefreshFilterAssignments()
        {
            regularFilterCtrl.RefreshFilterAssignments();
            mccpFilterCtrl.RefreshFilterAssignments();
        }

        public void Cleanup()
        {
            _modalPopup = null;
        }

        /// <summary>
        /// Becomes true only in BtnApply_Click; it stays false after Cancel or Clear.
        /// </summary>
        public bool IsApplyFilter { get; private set; }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Copy the current filter items to the bookmark filter items
            _vm.DataBookmarks.SelectedBookmark.SidebarFilterItems.Clear();
            // The bookmark ends up holding the regular lines first, followed by the MCCP lines.
            _vm.DataBookmarks.SelectedBookmark.SidebarFilterItems.AddRange(regularFilterCtrl.GetCurrentFilterLines());
            _vm.DataBookmarks.SelectedBookmark.SidebarFilterItems.AddRange(mccpFilterCtrl.GetCurrentFilterLines());

            _vm.ApplySelectedBookmark(true);
            IsApplyFilter = true;
            // The user is done selecting filter, close the popup.
            _modalPopup?.Close(ContentDialogResult.Primary);
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            regularFilterCtrl.Clear();
            mccpFilterCtrl.Clear();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            _modalPopup?.Close(ContentDialogResult.Secondary);
        }

        public double PanelWidth
        {
            get
            {
                // 26% of the window width; for example, a 1600-wide window gives 416.
                return App.Window.Bounds.Width * 0.26;
            }
        }

        /// <summary>
        /// Half of the window height; for example, a 900-high window gives 450.
        /// </summary>
        public double PanelHeight => App.Window.Bounds.Height * 0.5;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Evaluated on each load, so MCCP filters appear only when the view model enables them
            // at that time.
            mccpFilterCtrl.Visibility = _vm.IsMccpFilterEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private double _lastMaxHeight = -1;

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Reserves 320 for the rest of the dialog, with a floor of 200. For example, a
            // MaxHeight of 800 gives 480 and each child gets 120; a MaxHeight of 400 gives 80,
            // which is raised to 200, so each child gets 50.
            double rawMaxHeight = MaxHeight - 320;
            double maxHeightForControl = rawMaxHeight < 200 ? 200 : rawMaxHeight;

            // Ignores changes smaller than half a unit so that repeated size events do not
            // reassign child heights. The first call always passes, because _lastMaxHeight starts
            // at -1 and the value here is at least 200.
            if (Math.Abs(maxHeightForControl - _lastMaxHeight) < 0.5)
            {
                return;
            }
            _lastMaxHeight = maxHeightForControl;
            regularFilterCtrl.MaxContentHeight = 0.25 * maxHeightForControl;
            mccpFilterCtrl.MaxContentHeight = 0.25 * maxHeightForControl;
        }

        public void NotifyFieldChanged(bool isMccp, SidebarFilterItem filterItem)
        {
            // The flag picks exactly one child control; the other is not notified.
            if (isMccp)
            {
                mccpFilterCtrl.NotifyFieldChanged(filterItem);
            }
            else
            {
                regularFilterCtrl.NotifyFieldChanged(filterItem);
            }
        }

        public void NotifyBookmarkSelected(VMSchedulerSidebarBookmark selectedBookmark, bool isLoading = false)
        {
            // Always refresh the filter assignments when a bookmark is selected. Takes the selected bookmark's SidebarFilterItems and puts them in the current filter controls
            RefreshFilterAssignments();
        }

        public string AddFilterString => _vm.AddFilterString;

        public List<SidebarFilterItem> GetAvailableFilterLines(bool isMccp, SidebarFilterItem currentFilterItem = null)
        {
            // currentFilterItem is passed through unchanged and defaults to null.
            if (isMccp)
            {
                return mccpFilterCtrl.GetAvailableFilterLines(currentFilterItem);
            }
            else
            {
                return regularFilterCtrl.GetAvailableFilterLines(currentFilterItem);
            }
        }
    }
}
