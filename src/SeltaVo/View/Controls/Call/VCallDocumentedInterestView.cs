/*
 * Code-behind for the documented interest view, and its only logic is the constructor loading the
 * XAML through InitializeComponent.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace SeltaVo.View.Controls.Call {
    public sealed partial class VCallDocumentedInterestView : UserControl {
        public VCallDocumentedInterestView() {
            InitializeComponent();
        }
    }
}
