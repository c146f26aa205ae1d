
/*
 * Code-behind for a user control whose constructor just builds its XAML-defined visual tree.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.Controls.DocumentedInterest;

public sealed partial class DIExpirationDateButton : UserControl
{
    public DIExpirationDateButton()
    {
        InitializeComponent();
    }
}
