using System.Threading.Tasks;

namespace Tortenex.CrmDesktop.Universal.Interfaces;

/// <summary>
///     initialization interface
/// </summary>
public interface IMustBeInitialized
{
    /// <summary>
    ///     Returns if the control is initializing or not
    /// </summary>
    bool IsInitializing { get; }

    /// <summary>
    ///     Returns if the control is initialized or not
    /// </summary>
    bool IsInitialized { get; }

    /// <summary>
    ///     Initializes this instance.
    /// </summary>
    /// <returns>
    ///     Result
    /// </returns>
    Task<bool> Initialize();
}
