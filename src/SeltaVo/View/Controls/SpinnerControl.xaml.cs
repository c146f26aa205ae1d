/*
 * Stores the optional message before InitializeComponent, so it is already set when the XAML
 * content initializes.
 */
using SeltaVo.ViewModel;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls;

public sealed partial class SpinnerControl : UserControl
{
	public string? Message { get; }
    public SpinnerControl(string? message = null)
    {
	    Message = message;
	    InitializeComponent();
    }
}
