using CommunityToolkit.Mvvm.Input;
using System.Reactive;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Core;

/// <summary>
/// Primary purpose for this class is to allow this object to be a Dismissable modal.
/// This class implements the actual iModalVM interface (IModalManageable used from CynoTec),
/// providing a modal lifecycle
/// API enabling users to open the modal (StartModal), close it (FinishModal), and wait until close operation (Task until StartModal)
///
/// Uses a execResult to notify the caller about the result of the modal.
///
/// </summary>
public abstract class ModalVM : ViewModelBase, IModalCmdVM
{
    private readonly object _lockObj = new();
    /// <summary>
    /// This is replaced on every StartModal, so a FinishModal from an earlier run cannot complete a
    /// later one.
    /// </summary>
    private TaskCompletionSource<ExecResult> _result = new();

    public RelayCommand PositiveCmd { get; }
    public RelayCommand NegativeCmd { get; }

    public ModalVM()
    {
        PositiveCmd = new RelayCommand(() => FinishModal(ExecResult.Positive), () => EnablePositiveButton());
        NegativeCmd = new RelayCommand(() => FinishModal(ExecResult.Negative));
    }

    /// <summary>
    /// Up to UI to use await on this task/method to open a modal as a Modal.
    /// And, while doing so, wait to get back the exec result from the close operation
    ///  "await ((IModalVM)aModalVM).StartModal()"
    /// </summary>
    public async Task<ExecResult> StartModal()
    {
        lock (_lockObj)
        {
            _result = new TaskCompletionSource<ExecResult>();
        }
        // The hook runs after the new completion source is in place, so a FinishModal called from
        // within the hook completes this run.
        await BeforeModalStarted();
        return await _result.Task;
    }

    protected virtual Task BeforeModalStarted()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Method that closes the Modal independently of the resultCode from user action
    /// New checks can be coded inside AfterModalFinished.
    ///
    /// If needed to call this the user should implements the IModalVM interface
    /// and use the StartModal provider.
    /// </summary>
    /// <param name="execResult"></param>
    public async Task FinishModal(ExecResult execResult)
    {
        // The already-completed check stops a second close and its AfterModalFinished. This check
        // is made outside the lock.
        if (!_result.Task.IsCompleted)
        {
            var canClose = await CanCloseModal(execResult);
            if (canClose)
            {
                lock (_lockObj)
                {   
                    // TrySetResult is used so that a close racing past the earlier check does not
                    // throw.
                    _result.TrySetResult(execResult);
                }
                await AfterModalFinished(execResult);
            }
        }
    }

    protected virtual Task AfterModalFinished(ExecResult execResult)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Subclasses can override this to veto a close. The modal then stays open, and StartModal
    /// keeps waiting.
    /// </summary>
    protected virtual async Task<bool> CanCloseModal(ExecResult execResult)
    {
        return true;
    }

    /// <summary>
    /// Controls whether PositiveCmd can run; callers must raise CanExecuteChanged for a new value
    /// to take effect.
    /// </summary>
    protected virtual bool EnablePositiveButton()
    {
        return true;
    }
}
