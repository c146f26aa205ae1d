/*
 * Base class for services that need one-time asynchronous setup. Initialize runs the subclass's
 * ExecuteInitialization under a one-slot semaphore, so concurrent callers wait in turn. Once a run
 * succeeds, later calls return at once.
 */
using ReactiveUI;
using System.Threading;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Universal.Interfaces;
using MelneDor.Common.Applications.Infrastructure;

namespace Tortenex.CrmDesktop.Services.Core;

public abstract class MustBeInitializedBase : ReactiveObject, IMustBeInitialized
{
    private readonly SemaphoreSlim _lock = new(1, 1);
    private bool _isInitializing;
    private bool _isInitialized;
    
    protected MustBeInitializedBase()
    {
        
    }
    
    public bool IsInitializing
    {
        get => _isInitializing;
        set => this.RaiseAndSetIfChangedTS(ref _isInitializing, value);
    }

    public bool IsInitialized
    {
        get => _isInitialized;
        set => this.RaiseAndSetIfChangedTS(ref _isInitialized, value);
    }
    
    /// <summary>
    /// A caller that waits while another initializes sees IsInitialized already true and skips the
    /// work. If ExecuteInitialization returns false, the next call retries. If it throws, the
    /// exception propagates, but the finally block still clears IsInitializing and releases the
    /// lock.
    /// </summary>
    public async Task<bool> Initialize()
    {
        try
        {
            await _lock.WaitAsync();
            
            if (!IsInitialized)
            {
                IsInitializing = true;
                IsInitialized = await ExecuteInitialization();
            }
        }
        finally
        {
            IsInitializing = false;
            _lock.Release();
        }

        return IsInitialized;
    }

    /// <summary>
    /// The default treats initialization as immediately successful, so subclasses override it only
    /// when they have real setup to do.
    /// </summary>
    protected virtual Task<bool> ExecuteInitialization()
    {
        return Task.FromResult(true);
    }
}
