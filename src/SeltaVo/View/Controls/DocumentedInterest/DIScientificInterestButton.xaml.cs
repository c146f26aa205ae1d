/*
 * Code-behind for a button-style control that, each time its flyout opens, sets the lookup
 * control's width to the button's current rendered width.
 */
using Tortenex.CrmDesktop.Common.Models.Visuals;
using Tortenex.CrmDesktop.Services.Interfaces;

using SeltaVo.ViewModel.DocumentedInterest;

using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.DocumentedInterest;

public sealed partial class DIScientificInterestButton : UserControl
{
    public DIScientificInterestButton()
    {
        InitializeComponent();
    }

    private void Flyout_Opened(object? sender, object e)
    {
        // ActualWidth is the width from the last layout pass.
        LookupControl.Width = FieldButton.ActualWidth;
    }
}
