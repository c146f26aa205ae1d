/*
 * Describes an app window: an id unique across the process, its type, whether it is a singleton,
 * an optional parent id and an observable flow setting.
 */
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces.Interfaces;
using System.Threading;

namespace Tortenex.CrmDesktop.Views.Features;

internal class WindowDetail : ReactiveObject, IWindowDetail
{
    private AppWindowFlow _AppWindowFlow;
    private static int _ID;

    public int WindowDetailId { get; }

    /// <summary>
    /// Stays null until SetParentId is called.
    /// </summary>
    public int? ParentId { get; private set; }

    public AppWindowType AppWindowType { get; }

    public bool IsSingleton { get; }

    public AppWindowFlow AppWindowFlow 
    { 
        get => _AppWindowFlow; 
        // RaiseAndSetIfChanged notifies observers only when the value actually changes.
        set => this.RaiseAndSetIfChanged(ref _AppWindowFlow, value); 
    }

    public WindowDetail(AppWindowType appWindowType, bool isSingleton = false, AppWindowFlow appWindowFlow = AppWindowFlow.Default)
    {
        // Interlocked keeps ids unique across threads; the first window gets 1.
        WindowDetailId = Interlocked.Increment(ref _ID);
        AppWindowType = appWindowType;
        AppWindowFlow = appWindowFlow;
        IsSingleton = isSingleton;
    }

    public void SetParentId(int parentId)
    {
        ParentId = parentId;
    }
}
