using System;

namespace MelneDor.Common.Wrappers
{
    /// <summary>
    /// A top-level window on the desktop that can be picked for screen sharing: its native handle and its title.
    /// </summary>
    public class ApplicationWindow
    {
        public ApplicationWindow(IntPtr handle, string title)
        {
            Handle = handle;
            Title = title;
        }

        public IntPtr Handle { get; }

        public string Title { get; }
    }
}
