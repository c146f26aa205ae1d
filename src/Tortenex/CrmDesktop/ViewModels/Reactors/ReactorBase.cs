/*
 * Provides Initialize for reactors. It runs the subclass's PerformInitialization once per attempt,
 * blocks concurrent attempts, and keeps retrying on later calls until an attempt returns true.
 */
using System.Threading.Tasks;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.ViewModels.Reactors;

public abstract class ReactorBase : ReactiveObject, IReactor
{
    #region Private Members
    private readonly object _LockObj = new();
    private readonly ILogWrapper _logWrapper;
    #endregion

    #region Public Properties

    [Reactive]
    public bool IsInitializing
    {
        get;
        protected set;
    }

    [Reactive]
    public bool IsInitialized 
    { 
        get; 
        protected set;
    }
    #endregion

    #region Construction
    public ReactorBase(ILogWrapper logWrapper)
    {
        _logWrapper = logWrapper;
    }
    #endregion

    #region Interface Methods
    public async Task<bool> Initialize()
    {
        bool initializing = false;

        // The lock covers only the check and set of the flags, since an await cannot sit inside a
        // lock statement. A second concurrent caller sees IsInitializing and skips the work.
        lock (_LockObj)
        {
            initializing = !IsInitialized && !IsInitializing;

            if (initializing)
            {
                IsInitializing = true;
            }
        }

        if (initializing)
        {
            try
            {
                // A false result or an exception leaves IsInitialized false, so a later Initialize
                // call tries again.
                initializing = await PerformInitialization();
                IsInitialized = initializing;
            }
            catch (System.Exception ex)
            {
                _logWrapper.WriteException(ex);
            }
            finally
            {
                IsInitializing = false;
            }
        }

        // A caller that arrives while another call is initializing returns the current value,
        // false, without waiting.
        return IsInitialized;
    }

    protected virtual Task<bool> PerformInitialization() => Task.FromResult(true);
    #endregion
}
