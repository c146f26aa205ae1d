/*
 * Start is 0 and the default; None is last at 3.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public enum BusyIndicatorAction
    {
        Start,
        Success,
        Fail,
        None
    }

}
