/*
 * Runs work on the UI thread's DispatcherQueue, or runs it inline on the caller's thread when
 * Initialize(true) marks a test instance. Initialize must be called first, on the UI thread, so
 * DispatcherUtils can capture that thread's queue. Until then, or after Reset, any non-test
 * dispatch of a non-null action throws InvalidOperationException. The outer methods only check for
 * null and test mode, then delegate to DispatcherUtils. DispatcherUtils either runs the work
 * inline when it is already on the UI thread or enqueues it wrapped, so exceptions are logged
 * rather than thrown.
 */
using System.Text;

using NLog;

using CommunityToolkit.WinUI;

using Microsoft.UI.Dispatching;

namespace Tortenex.CrmDesktop.Common.Utilities
{
    public static class DispatcherHelper
    {
        private static bool _isTestInstance;
        
        public static void CheckBeginInvokeOnUi(Action action, DispatcherQueuePriority priority)
        {
            if (action == null) return;

            // In test mode the action runs synchronously on the calling thread and the priority is
            // ignored, so its exceptions reach the caller directly.
            if (_isTestInstance)
            {
                action();
                return;
            }
            
            DispatcherUtils.CheckBeginInvokeOnUI(action, priority);
        }

        public static void CheckBeginInvokeOnUi(Action action)
        {
            if (action == null) return;

            if (_isTestInstance)
            {
                action();
                return;
            }
            
            DispatcherUtils.CheckBeginInvokeOnUI(action);
        }

        /// <summary>
        /// Unlike CheckBeginInvokeOnUi, this always enqueues, even from the UI thread, so the
        /// action runs after the current UI work instead of immediately.
        /// </summary>
        public static void ForceBeginInvokeOnUi(Action action, DispatcherQueuePriority priority)
        {
            if (action == null) return;

            if (_isTestInstance)
            {
                action();
                return;
            }
            
            DispatcherUtils.ForceBeginInvokeOnUI(action, priority);
        }

        public static async System.Threading.Tasks.Task CheckBeginInvokeOnUiAsync(Action action)
        {
            if (action == null) return;

            if (_isTestInstance)
            {
                action();
                return;
            }
            
            await DispatcherUtils.RunAsync(action);
        }


        public static System.Threading.Tasks.Task CheckBeginInvokeOnUiAsync(Func<System.Threading.Tasks.Task>? actionFunc)
        {
            if (actionFunc == null) return System.Threading.Tasks.Task.CompletedTask;
                
            if (_isTestInstance)
            {
                // The task that actionFunc returns is not awaited here; the caller gets an already
                // completed task even if that work is still pending.
                actionFunc();
                return System.Threading.Tasks.Task.CompletedTask;
            }
                
            return DispatcherUtils.RunAsync(actionFunc);
        }

        public static void Initialize(bool isTestInstance = false)
        {
            _isTestInstance = isTestInstance;
            
            if (!isTestInstance)
            {
                // GetForCurrentThread returns null on a thread that has no DispatcherQueue, which
                // leaves CheckDispatcher throwing on later calls.
                DispatcherUtils.Initialize();
            }
        }

        public static void Reset()
        {
            // In test mode there is no queue to clear, and the test flag stays set.
            if (!_isTestInstance)
            {
                DispatcherUtils.Reset();
            }
        }
        
        /// <summary>
        /// Null before Initialize, after Reset, and in test mode, since none of these store a
        /// queue.
        /// </summary>
        public static DispatcherQueue DispatcherQueue => DispatcherUtils.UIDispatcherQueue;

        public static class DispatcherUtils
        {
            public static DispatcherQueue? UIDispatcherQueue { get; private set; }

            private static NLog.Logger? _logger = LogManager.GetCurrentClassLogger();

            /// <summary>
            /// Logs any exception instead of rethrowing it, so queued callbacks never throw out
            /// onto the UI thread.
            /// </summary>
            public static void TryAction(Action? action)
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception e)
                {
                    _logger?.Error(e);
                }
            }

            public static T? TryFunc<T>(Func<T>? funk)
            {
                try
                {
                    if (funk != null)
                    {
                        // 1. 呼叫並取得回傳物件 (這個物件可能是 null 或是一個 Task)
                        T result = funk();

                        // The continuation options exclude ran-to-completion and canceled, so the
                        // continuation runs only when the task faults and logs the fault on the
                        // completing thread. The task itself goes back to the caller unawaited.
                        if (result is System.Threading.Tasks.Task task)
                        {
                            
                            task.ContinueWith(
                                t =>
                                {
                                    // 3. 記錄錯誤 (在 Callback 內進行 null 檢查)
                                    // t.Exception 本身也可能為 null (雖然在 Faulted 狀態下通常有值，但通常需要防呆)
                                    _logger?.Error(t.Exception);
                                }, 
                                ((System.Threading.Tasks.TaskContinuationOptions.NotOnRanToCompletion | 
                                  System.Threading.Tasks.TaskContinuationOptions.NotOnCanceled) | 
                                 System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously
                                ));
                        }
                        
                        // 注意：這裡我們返回原始結果，讓呼叫者決定要不要 await
                        return result;
                    }
                }
                catch (Exception e)
                {
                    _logger?.Error(e);
                }

                // Reached when funk is null or threw synchronously; the caller then gets
                // default(T), for example null or 0.
                return default;
            }

            public static async System.Threading.Tasks.Task TryActionAsync(
                Func<System.Threading.Tasks.Task>? actionFunc)
            {
                try
                {
                    if (actionFunc == null) return;
                    // ConfigureAwait(false) lets the rest of this method resume off the UI thread.
                    // Faults from both the call and the awaited task are logged, so the returned
                    // task never faults.
                    await actionFunc().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _logger?.Error(e);
                }
            }

            public static void CheckBeginInvokeOnUI(Action action)
            {
                if (action == null) return;
                
                CheckDispatcher();

                // On the UI thread the action runs immediately and unwrapped, so its exceptions
                // reach the caller. Otherwise it is queued at default priority and this method
                // returns before the action runs.
                if (UIDispatcherQueue.HasThreadAccess)
                {
                    action();
                }
                else
                {
                    UIDispatcherQueue.TryEnqueue(() => { TryAction(action); });
                }
            }

            public static void ForceBeginInvokeOnUI(Action action, DispatcherQueuePriority priority)
            {
                if (action == null) return;
                
                CheckDispatcher();
                
                UIDispatcherQueue.TryEnqueue(
                    priority,
                    () => { TryAction(action); });
            }
            
            public static void CheckBeginInvokeOnUI(Action action, DispatcherQueuePriority priority)
            {
                if (action == null) return;
                
                CheckDispatcher();

                if (UIDispatcherQueue.HasThreadAccess)
                {
                    action();
                }
                else
                {
                    UIDispatcherQueue.TryEnqueue(
                        priority,
                        () => { TryAction(action); });
                }
            }

            private static void CheckDispatcher()
            {
                if (UIDispatcherQueue == null)
                {
                    // The message names the setup call the caller needs to make.
                    var ex = new StringBuilder("The DispatcherHelper is not initialized.");
                    ex.AppendLine();
                    ex.Append("Call DispatcherHelper.Initialize() in the static App constructor.");
                    throw new InvalidOperationException(ex.ToString());
                }
            }

            public static System.Threading.Tasks.Task RunAsync(Action action)
            {
                CheckDispatcher();
                // The returned task completes once the action has run on the UI thread. TryAction
                // catches and logs the action's exceptions, so the task still completes.
                return UIDispatcherQueue.EnqueueAsync(() => { TryAction(action); });
            }

            public static System.Threading.Tasks.Task RunAsync(Func<System.Threading.Tasks.Task>? actionFunc)
            {
                CheckDispatcher();
                // The queued lambda returns TryActionAsync's task, so the result finishes only
                // after the async work completes, not merely when it starts.
                return UIDispatcherQueue.EnqueueAsync(() => { return TryActionAsync(actionFunc); });
            }
            
            public static void Initialize()
            {
                // Later dispatches target the thread that runs this.
                UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();
            }

            public static void Reset()
            {
                UIDispatcherQueue = null;
            }
        }
    }
}
