using CommonServiceLocator;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

using System.Collections.Generic;

using ReactiveUI;

// Name of the file has to match class name
namespace SeltaVo.View.Controls;

/// <summary>
/// 提示错误详情对话框 (Inverted)
/// 该对话框用于在记录编辑页展示权限错误信息，
/// 点击关闭按钮即可关闭。
/// <br />
/// 该类属于控件提示 (Subview)。后续也可以实现为自由悬浮浏览窗口 (Popup)。
/// </summary>
public sealed partial class ViewRecordErrorsTeachingTip : Microsoft.UI.Xaml.Controls.TeachingTip
{
    /// <summary>
    /// The view model comes from the service locator rather than from the caller, and it is fixed
    /// for the life of this tip.
    /// </summary>
    private readonly VMViewRecordErrors _vm = ServiceLocator.Current.GetInstance<VMViewRecordErrors>();

    public ViewRecordErrorsTeachingTip()
    {
        // DataContext is set before InitializeComponent so bindings resolve against this view
        // model from the start.
        DataContext = _vm;
        InitializeComponent();
    }

    /// <summary>
    /// 显示权限错误详情
    /// </summary>
    /// <param name="newRecordErrors">新的权限错误信息</param>
    public void ShowErrors(IEnumerable<string> newRecordErrors)
    {
        // 更新 Record Errors，显示出来
        _vm.UpdateRecordErrors(newRecordErrors);
        // An empty property name tells every binding on the view model to refresh.
        _vm.RaisePropertyChanged("");

        // 显示权限错误详情
        IsOpen = true;
    }

    /// <summary>
    /// 当点击关闭按钮时，关闭悬浮框
    /// (仅供内部事件处理 / for internal event handling purpose only / 只能由本类内部衍生的事件实现调用)
    /// </summary>
    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        IsOpen = false;
    }
}
