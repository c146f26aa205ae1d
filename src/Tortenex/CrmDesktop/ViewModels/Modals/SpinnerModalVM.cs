/*
 * Shows a modal busy spinner that closes itself when a background task finishes.
 * BeforeModalStarted starts BackgroundTask and, unless Cancel was pressed, runs the positive
 * command on the UI thread when that task ends. The static helpers keep one shared completion
 * source: showing creates a spinner that waits on a new source, and any later show or hide call
 * completes the previous source, which closes its spinner.
 */
using CommunityToolkit.Mvvm.Input;

using Microsoft.UI.Dispatching;

using ReactiveUI.Fody.Helpers;

using System;
using System.Threading.Tasks;

using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.ViewModels.Core;

namespace Tortenex.CrmDesktop.ViewModels.Modals;

public class SpinnerModalVM : ModalVM
{
    [Reactive] public bool TransparentBackground { get; set; }

    [Reactive] public string Title { get; set; }

    [Reactive] public string ButtonLabel { get; set; }

    public RelayCommand CancelCommand { get; }

    private bool _isCancelled;

    /// <summary>
    /// Static, so one pending spinner task is tracked across all instances.
    /// </summary>
    private static TaskCompletionSource _searchTaskCompletionSource;

    public SpinnerModalVM()
    {
        CancelCommand = new(CancelAction);
    }

    protected override Task BeforeModalStarted()
    {
        if (BackgroundTask != null)
        {
            // ContinueWith runs whether the task succeeds, faults or is cancelled, so any outcome
            // closes the modal unless it was cancelled.
            BackgroundTask().ContinueWith(_ =>
            {
                if (!_isCancelled)
                {
                    DispatcherHelper.CheckBeginInvokeOnUi(() => PositiveCmd.Execute(null));
                }

                BackgroundTask = null;
            });
        }

        return base.BeforeModalStarted();
    }

    public Func<Task> BackgroundTask { set; get; }
    
    private void CancelAction()
    {
        // Set before NegativeCmd runs so the continuation does not also run the positive command.
        _isCancelled = true;
        NegativeCmd.Execute(null);
    }

    public static async Task ShowOrHideBusySpinnerAndWaitAsync(bool show)
    {
        ShowOrHideBusySpinner(show);

        await WaitForWinUIRenderAsync();
    }
    
    public static void ShowOrHideBusySpinner(bool show)
    {
        // Completing the previous source ends that spinner's background task and lets it close.
        _searchTaskCompletionSource?.TrySetResult();

        if (show)
        {
            var tcs = new TaskCompletionSource();
            var spinner = new SpinnerModalVM { BackgroundTask = () => tcs.Task, TransparentBackground = true };

            _searchTaskCompletionSource = tcs;

            var modalHost = (IModalHost)CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
            modalHost.ShowModal(spinner);
        }
    }
    
    /// <summary>
    /// The task completes once the current thread's dispatcher runs a low-priority item queued
    /// behind the work already waiting.
    /// </summary>
    public static Task WaitForWinUIRenderAsync()
    {
        var tcs = new TaskCompletionSource();

        DispatcherQueue.GetForCurrentThread()
                       .TryEnqueue(DispatcherQueuePriority.Low, () => { tcs.TrySetResult(); });

        return tcs.Task;
    }
}
