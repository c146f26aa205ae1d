/*
 * Supplies the popup content and receives an Action<bool, object> to call when closing.
 */
using System;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public interface IWholePagePopupContentControl
    {
        UserControl ContentUserControl();
        void SetPopupCloseAction(Action<bool, object> close);
    }
}
