/*
 * Builds and shows the call-cycle flyouts: the copy-to view, the apply view and the cycles menu.
 * Each one pairs a new view with a new view model and hosts them in a fresh flyout anchored to one
 * shared placement target. Each view model receives this manager, which gives it the shared
 * VMScheduler and lets it hide the flyouts. Each Show call overwrites that view's flyout field, so
 * the matching Hide method closes only the most recently shown flyout. Calling Hide before any
 * Show does nothing, because of the null-conditional calls.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View.Controls.Scheduler;
using SeltaVo.ViewModel.MySchedule;

namespace SeltaVo.View.Controls.Scheduler
{
    public class CallCycleFlyoutManager : ICallCycleFlyoutManager
    {
        /// <summary>
        /// Element every flyout opens against; fixed for the life of the manager.
        /// </summary>
        private readonly Microsoft.UI.Xaml.FrameworkElement _placementTarget;
        private readonly VMScheduler _vmSchedular;
        private Flyout _copyToCallCycleView;
        private Flyout _applyCallCycleView;

        private Flyout _callCycleMenu;

        public CallCycleFlyoutManager(Microsoft.UI.Xaml.FrameworkElement placementTarget, VMScheduler vmScheduler)
        {
            _placementTarget = placementTarget;
            _vmSchedular = vmScheduler;
        }

        public VMScheduler VMSchedular => _vmSchedular;

        /// <summary>
        /// If the apply view has not been shown yet, the field is null and this returns without
        /// doing anything.
        /// </summary>
        public void HideApplyCallCycleView()
        {
            _applyCallCycleView?.Hide();
        }

        public void HideCallCyclesMenu()
        {
            _callCycleMenu?.Hide();
        }

        public void HideCopyToCallCyleView()
        {
            _copyToCallCycleView?.Hide();
        }

        public void ShowApplyCallCycleView()
        {
            var applyCallCycleView = new ApplyCallCycleView();

            var applycallCycleViewmodel = new VMApplyCallCycle(this);

            applyCallCycleView.DataContext = applycallCycleViewmodel;

            // The previous apply flyout is replaced without being hidden here; only the new one
            // stays reachable through the field.
            _applyCallCycleView = GetNewFlyout();
            _applyCallCycleView.Content = applyCallCycleView;
            _applyCallCycleView.ShowAt(_placementTarget);
        }

        public void ShowCallCyclesMenu()
        {
            var callCyclesMenu = new CallCyclesMenu();

            var callCycleMenuVM = new VMCallCyclesMenu(this);
            callCyclesMenu.DataContext = callCycleMenuVM;

            _callCycleMenu = GetNewFlyout();
            _callCycleMenu.Content = callCyclesMenu;
            _callCycleMenu.ShowAt(_placementTarget);
        }

        public void ShowCopyToCallCyleView()
        {
            var copyToCallCycleView = new CopyToCallCycleView();
            
            var copyToCallCycleViewmodel = new VMCopyToCallCycle(this);
            
            copyToCallCycleView.DataContext = copyToCallCycleViewmodel;

            _copyToCallCycleView = GetNewFlyout();
            _copyToCallCycleView.Content = copyToCallCycleView;
            _copyToCallCycleView.ShowAt(_placementTarget);
        }

        /// <summary>
        /// Shared factory, so all three flyouts open below the target, without open or close
        /// animations, in one presenter style. The style is null if the resource is missing or is
        /// not a Style.
        /// </summary>
        private Flyout GetNewFlyout()
        {
            var flyout = new Flyout();
            flyout.AreOpenCloseAnimationsEnabled = false;
            flyout.FlyoutPresenterStyle = Application.Current.Resources["SunriseFlyoutStyle"] as Microsoft.UI.Xaml.Style;
            flyout.Placement = FlyoutPlacementMode.Bottom;
            return flyout;
        }
    }
}
