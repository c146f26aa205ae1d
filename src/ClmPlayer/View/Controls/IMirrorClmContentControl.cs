/*
 * Mirror control contract: a settable hosting window, the source cursor position and popups. It
 * converts source points to target points, in screen coordinates by default, and covers the
 * virtual cursor, event unhooking and single-screen popup notice.
 */
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;

namespace ClmPlayer.View.Controls;

public interface IMirrorClmContentControl
{
    WindowBase HostingWindow { get; set; }
    Point GetSourceCursorPos();
    void OpenPopup(Popup contextMenu);
    Point ConvertSource2Target(Point ptSource, bool useScreenCoordinates = true);
    void OpenVirtualCursor();

    void UnHookMirrorEvents();

    void OnSingleScreenPopupOpen(bool isOpen);
}
