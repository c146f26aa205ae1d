/*
 * User control whose code only loads its XAML content.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls;

public sealed partial class ErrorPill : UserControl
{
    public ErrorPill()
    {
        InitializeComponent();
    }
}
