/*
 * Abstract overlay that stores a browser element and, after the base overlay's initAsync runs,
 * calls the subclass's initBrowser hook; IVmWebOverlay declares no members.
 */
using System.Windows;
using ClmPlayer.Browser;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Services;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Security.Cryptography;

namespace ClmPlayer.ViewModel
{
    public interface IVmWebOverlay
    {
    }

    public abstract class VmWebOverlay : VmOverlay, IVmWebOverlay
    {
        protected abstract void initBrowser();

        public VmWebOverlay(Microsoft.UI.Xaml.FrameworkElement browser)
        {
            this._browser = browser;
        }

        protected override void initAsync()
        {
            base.initAsync();
            initBrowser();
        }
    }
}
