/*
 * Extensions that fire reactive commands without the caller handling errors, filter boolean
 * streams down to one value, and hand subscriptions to a disposer.
 */
using ReactiveUI;
using System.Reactive.Linq;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace Tortenex.CrmDesktop.ViewModels.Features;

public static class RxExtensions
{
    public static IDisposable? ExecuteSafe<T, U>(this ReactiveCommand<T, U> command)
    {
        // Catch swaps any error for a single default(U), and Subscribe starts the execution; a
        // null command returns null instead of throwing.
        return command?.Execute().Catch(Observable.Return(default(U))).Subscribe();
    }

    public static IDisposable? ExecuteSafe<T, U>(this ReactiveCommand<T, U> command, T arg)
    {
        return command?.Execute(arg).Catch(Observable.Return(default(U))).Subscribe();
    }

    public static IDisposable? ExecuteSafeDefault<T, U>(this ReactiveCommand<T, U> command, U errorValue)
    {
        // Same as ExecuteSafe, but the given errorValue replaces a failure instead of default(U).
        return command?.Execute().Catch(Observable.Return(errorValue)).Subscribe();
    }

    public static IDisposable? ExecuteSafeDefault<T, U>(this ReactiveCommand<T, U> command, T arg, U errorValue)
    {
        return command?.Execute(arg).Catch(Observable.Return(errorValue)).Subscribe();
    }

    /// <summary>
    /// Filter that removes non TRUE values
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static IObservable<bool>? WhenTrue(this IObservable<bool> input)
    {
        // A null stream returns null rather than throwing.
        return input?.Where(x => x);
    }

    /// <summary>
    /// Filter that removes non FALSE values
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static IObservable<bool>? WhenFalse(this IObservable<bool> input)
    {
        return input?.Where(x => !x);
    }

    public static void AddRxDisposable(this IDisposable? disposable, IRxDisposer disposer)
    {
        // Forwards the disposable even when it is null, leaving the disposer to deal with it.
        disposer.AddRxDisposable(disposable);
    }
}
