/*
 * Event data for a window state change, carrying the state before and after.
 */
using System;

namespace Tortenex.CrmDesktop.Views.Windows
{
    public class WindowStateChangedEventArgs : EventArgs
    {
        public WindowStateChangedEventArgs(WindowState oldState, WindowState newState)
        {
            OldState = oldState;
            NewState = newState;
        }
        public WindowState OldState { get; }
        public WindowState NewState { get; }
    }
}
