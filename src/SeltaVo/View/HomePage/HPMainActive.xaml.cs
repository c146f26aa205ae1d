/*
 * Declares the HPMainInactive user control, whose code-behind only loads its XAML layout and adds
 * no behaviour of its own.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.Service;
using SeltaVo.Utils;
using CommonServiceLocator;
using SeltaVo.ViewModel;

namespace SeltaVo.View.HomePage
{
    public sealed partial class HPMainInactive : UserControl
    {
        public HPMainInactive()
        {
            // InitializeComponent builds the markup-defined tree, so named elements stay null
            // until it returns.
            this.InitializeComponent();
        }
    }
}
