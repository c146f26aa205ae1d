using SeltaVo.ViewModel;

using Tortenex.CrmDesktop.Views.Controls;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using ReactiveUI;

using System.Reactive.Disposables;
using System.Reactive.Linq;

// Name of the file has to match class name
namespace SeltaVo.View.Controls;

/// <summary>
/// 提示错误详情对话框 (Inverted)
/// 该对话框用于在记录编辑页展示权限错误信息，
/// 点击关闭按钮即可关闭。
/// <br />
/// 该类属于自由悬浮浏览窗口 (Popup)。后续也可以实现为控件子视图 (Subview)。
/// </summary>
public sealed partial class ViewRecordErrorsView : ViewRecordErrorsViewBase
{
    public ViewRecordErrorsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Runs on activation with the disposable set owned by ViewBase; the call to the base comes
    /// first.
    /// </summary>
    protected override void Activated(CompositeDisposable disposable)
    {
        base.Activated(disposable);

        // 引入返回窗口命令绑定
        CloseButton.Command = ViewModel!.NegativeCmd;
    }
}

/// <summary>
/// ViewRecordErrorsView 的非泛型基类，供 XAML 使用。
/// </summary>
public class ViewRecordErrorsViewBase : ViewBase<VMViewRecordErrors>{}
