/*
 * Busy window contract: bind its view model, then show or close it.
 */
using SeltaVo.ViewModel.CustomWindows;

namespace SeltaVo.CustomWindows
{
    public interface IBusyWindow
    {
        void SetDataContext(VMBusyWindow vm);
        void ShowWindow();
        void CloseWindow();
    }
}
