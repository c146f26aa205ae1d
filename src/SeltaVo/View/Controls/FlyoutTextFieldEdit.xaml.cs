/*
 * User control that receives its view model through the constructor and binds to it.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls;

public sealed partial class FlyoutTextFieldEdit : UserControl
{
    public FlyoutTextFieldEdit(VMFlyoutTextFieldEdit vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
