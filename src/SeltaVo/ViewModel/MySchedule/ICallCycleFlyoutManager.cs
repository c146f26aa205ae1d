namespace SeltaVo.ViewModel.MySchedule
{
    /// <summary>
    /// Opens and closes the call-cycle flyouts (the menu, apply and copy views) of the scheduler.
    /// </summary>
    public interface ICallCycleFlyoutManager
    {
        /// <summary>The scheduler the flyouts act on.</summary>
        VMScheduler VMSchedular { get; }

        void ShowCallCyclesMenu();

        void HideCallCyclesMenu();

        void ShowApplyCallCycleView();

        void HideApplyCallCycleView();

        void ShowCopyToCallCyleView();

        void HideCopyToCallCyleView();
    }
}
