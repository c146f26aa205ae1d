using Microsoft.UI.Dispatching;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.Utils
{
    /// <summary>
    /// Runs work on the UI thread through DispatcherHelper. The RunOnUI forms run the action at once when
    /// already on the UI thread and queue it otherwise; the ForceOnUI forms always queue it, so it runs
    /// after the current work item. The suffix names the queue priority (none: normal).
    /// </summary>
    public static class ThreadingUtil
    {
        public static void RunOnUI(Action action) => DispatcherHelper.CheckBeginInvokeOnUi(action, DispatcherQueuePriority.Normal);

        public static void RunOnUIHigh(Action action) => DispatcherHelper.CheckBeginInvokeOnUi(action, DispatcherQueuePriority.High);

        public static void RunOnUILow(Action action) => DispatcherHelper.CheckBeginInvokeOnUi(action, DispatcherQueuePriority.Low);

        public static void ForceOnUI(Action action) => DispatcherHelper.ForceBeginInvokeOnUi(action, DispatcherQueuePriority.Normal);

        public static void ForceOnUILow(Action action) => DispatcherHelper.ForceBeginInvokeOnUi(action, DispatcherQueuePriority.Low);

        /// <summary>Completes when the action has run on the UI thread.</summary>
        public static Task RunOnUIAsync(Action action) => DispatcherHelper.CheckBeginInvokeOnUiAsync(action);

        /// <summary>Completes when the asynchronous work started on the UI thread has completed.</summary>
        public static Task RunOnUIAsync(Func<Task> actionFunc) => DispatcherHelper.CheckBeginInvokeOnUiAsync(actionFunc);
    }
}
