using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.ViewModels.Reactors;

/// <summary>
/// A component that reacts to app state once it has been initialized.
/// </summary>
public interface IReactor
{
    bool IsInitializing { get; }

    bool IsInitialized { get; }

    /// <summary>
    /// Initializes once; true when the reactor is initialized.
    /// </summary>
    Task<bool> Initialize();
}
