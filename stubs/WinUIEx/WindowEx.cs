// Stand-in for WinUIEx (package WinUIEx, not served): WindowEx, the Window base class that the project's
// windows (BusyWindow) derive from.
using Microsoft.UI.Xaml;

namespace WinUIEx
{
    public class WindowEx : Window
    {
        public WindowEx()
        {
        }
    }
}
