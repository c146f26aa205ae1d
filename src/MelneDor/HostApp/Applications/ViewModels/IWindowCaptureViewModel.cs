/*
 * Window capture contract: Load takes the container and target window handles as nint, and Pause,
 * Resume and IDisposable govern its lifetime.
 */
using System;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public interface IWindowCaptureViewModel : IDisposable
    {
        public void Load(nint containerWindowId, nint windowId);
        public void Pause();
        public void Resume();
    }
}
