/*
 * Returns a FrameworkElement and a view-name string.
 */
using Microsoft.UI.Xaml;

namespace SeltaVo.View
{
    public interface IObjectView
    {
        FrameworkElement GetObjectView();
        string GetViewName();
    }
}
