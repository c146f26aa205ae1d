/*
 * Window capture view contract that reports the area it draws into as a RectItem.
 */
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.Views
{
    public interface IDwmWindowCaptureView
    {
         RectItem GetDrawingArea();
    }
}
