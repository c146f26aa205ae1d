/*
 * One shareable application window item, loaded with a container handle and a window, that can be
 * paused, resumed and disposed.
 */
using System;
using MelneDor.Common.Wrappers;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IApplicationWindowItemViewModel : IDisposable {
        ApplicationWindow Window { get; }

        void Load(IntPtr containerWindowId, ApplicationWindow applicationWindow);
        void Pause();
        void Resume();
    }
}
