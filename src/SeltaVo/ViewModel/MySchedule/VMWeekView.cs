/*
 * Week view model holding the scheduler and sidebar visibility. A new instance starts with the
 * sidebar state from the static IsSidebarOpenedPreviously, which this class only reads.
 */
namespace SeltaVo.ViewModel.MySchedule
{
    public class VMWeekView : TortenexObservableObject
    {
        private bool _isSideBarVisible;
        public static bool IsSidebarOpenedPreviously = false;
        public VMScheduler VMScheduler { get; private set; }

        public VMWeekView(VMScheduler vmScheduler)
        {
            VMScheduler = vmScheduler;
            _isSideBarVisible = IsSidebarOpenedPreviously;
        }

        public bool IsSideBarVisible
        {
            get => _isSideBarVisible;
            set => SetProperty(ref _isSideBarVisible, value);
        }

    }
}
