using System;
using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Universal;

/// <summary>
/// Task Extensions
/// </summary>
public static class TaskExtensions
{
    /// <summary>
    /// Fires the and forget.
    /// </summary>
    /// <param name="task">The task.</param>
    /// <param name="errorHandler">The error handler.</param>
    public static void FireAndForget(
        this Task task,
        Action<Exception> errorHandler = null) => task.ContinueWith(
            t =>
            {
                // With OnlyOnFaulted the continuation runs only for faulted tasks; a cancelled
                // task is skipped, and with no handler the fault is observed without being
                // reported.
                if (t.IsFaulted
                    && errorHandler is not null)
                {
                    // The handler gets the AggregateException wrapper, not the inner exception.
                    errorHandler(t.Exception);
                }

                return;
            },
            TaskContinuationOptions.OnlyOnFaulted);

    /// <summary>
    /// Sidestep with an exception.
    /// </summary>
    /// <param name="task">The Task.</param>
    /// <param name="onException">The method if an exception is thrown.</param>
    public static async Task OnException(
        this Task task,
        Action<Exception> onException)
    {
        try
        {
            // Awaiting rethrows the first inner exception, not the AggregateException, and
            // ConfigureAwait(false) means onException may run off the UI thread.
            await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The exception is swallowed after the handler runs, so the returned task always
            // completes successfully, including when cancelled.
            onException(ex);
        }
    }

    /// <summary>
    /// Fall back with an exception.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    /// <param name="task">The Task.</param>
    /// <param name="fallbackValue">The fall back value.</param>
    /// <param name="onException">The exception method.</param>
    /// <returns>The fallback value, or the task result.</returns>
    public static async Task<T> Fallback<T>(
        this Task<T> task,
        T fallbackValue,
        Action<Exception> onException = null)
    {
        // The fallback is returned on any exception, cancellation included, and onException is
        // optional.
        var retVal = fallbackValue;

        try
        {
            retVal = await task.ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            onException?.Invoke(ex);
        }

        return retVal;
    }
}
