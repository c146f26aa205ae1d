/*
 * Implements the busy-window interface with members that do nothing, so no window is ever shown,
 * bound or closed.
 */
using SeltaVo.ViewModel.CustomWindows;

namespace SeltaVo.CustomWindows
{
    public class AutomationBusyWindow : IBusyWindow
    {
        public void SetDataContext(VMBusyWindow vm)
        {

        }

        public void ShowWindow()
        {

        }

        public void CloseWindow()
        {

        }

    }
}
