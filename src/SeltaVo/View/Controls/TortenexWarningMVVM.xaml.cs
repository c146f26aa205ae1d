using Microsoft.UI.Xaml;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls;

/// <summary>
/// 警告对话框 MVVM 控件 - 统一风格的警告弹窗
/// </summary>
public sealed partial class TortenexWarningMVVM : Microsoft.UI.Xaml.Controls.UserControl
{
    public TortenexWarningMVVM()
    {
        InitializeComponent();
    }

    /// <summary>
    /// OK 按钮 - 关闭对话框
    /// </summary>
    private void OKButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        // OK and Cancel both only close the popup; neither reports which button was pressed.
        ClosePopup();
    }

    /// <summary>
    /// Cancel 按钮 - 关闭对话框
    /// </summary>
    private void CancelButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// 关闭包含此控件的 Popup（通过 FlyoutPresenter 找到 Popup）
    /// </summary>
    private void ClosePopup()
    {
        // 通过 Parent 链查找 FlyoutPresenter → Popup
        if (Parent is Microsoft.UI.Xaml.Controls.FlyoutPresenter flyoutPresenter &&
            flyoutPresenter.Parent is Microsoft.UI.Xaml.Controls.Primitives.Popup popup)
        {
            // Closes only when this control sits directly in a FlyoutPresenter inside a Popup;
            // hosted any other way, the tap does nothing.
            popup.IsOpen = false;
        }
    }
}
