/*
 * Holds Outlook authorization state and a syncing flag, each readable as a current value or
 * observed as a stream; callers can set the status directly or trigger an asynchronous refresh.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.PlatformServices;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using SeltaVo.ConnectedMode;
using SeltaVo.ViewModel;

namespace SeltaVo.Service;

public interface IOutlookStateService
{
    public OutlookAuthState Status { get; }
    public bool IsSyncing { get; }
    public IObservable<OutlookAuthState> StatusObservable { get; }
    public IObservable<bool> IsSyncingObservable { get; }
    Task RefreshOutlookAsync();
    public void SetStatus(OutlookAuthState newStatus);
}
