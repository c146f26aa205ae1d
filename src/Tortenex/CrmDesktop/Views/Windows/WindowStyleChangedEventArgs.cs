/*
 * Event data carrying the window style after a style change.
 */
using System;

namespace Tortenex.CrmDesktop.Views.Windows
{
    public class WindowStyleChangedEventArgs : EventArgs
    {
        public WindowStyleChangedEventArgs(WindowStyle style)
        {
            WindowStyle = style;
        }
        public WindowStyle WindowStyle { get; }
    }
}
