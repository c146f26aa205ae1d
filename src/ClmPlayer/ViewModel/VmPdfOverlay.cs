/*
 * Abstract overlay base implementing IVmPdfOverlay; the second constructor stores the given
 * browser element in the inherited _browser field, and the parameterless one leaves it to the
 * base.
 */
using ClmPlayer.Utils;
using ClmPlayer.View;
using System.Runtime.CompilerServices;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Interfaces.Applications.Services;
using MelneDor.Common.Wrappers;
using Windows.UI.Input.Preview.Injection;

namespace ClmPlayer.ViewModel
{
    public abstract class VmPdfOverlay : VmOverlay, IVmPdfOverlay
    {
        public VmPdfOverlay()
            : base()
        {

        }

        public VmPdfOverlay(Microsoft.UI.Xaml.FrameworkElement browser)
        {
            _browser = browser;
        }
    }
}
