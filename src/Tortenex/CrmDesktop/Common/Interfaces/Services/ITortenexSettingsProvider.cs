using System.Collections.Generic;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Common.Models.Settings;

namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

/// <summary>
/// Get the MTortenexSettings VAN setting and can be used to create the instance
/// After you Refresh it will fire the PropertyChanged event only when one or more of the settings changed.
/// </summary>
public interface ITortenexSettingsProvider : IProvider, IMustBeInitialized
{
    /// <summary>
    /// Each entry is a tuple of two strings around a metadata Field; the tuple items carry no
    /// names, so callers depend on their order.
    /// </summary>
    List<(string, Field, string)> AccountPlanObjectHierarchy { get; }

    // Global Tortenex settings are shared across all profiles
    MTortenexSettings GlobalTortenexSettings { get; }

    // Profile-specific Tortenex settings can differ between user profiles
    MTortenexSettings ProfileTortenexSettings { get; }

    /// <summary>
    /// Refresh the controller settings, the provider will Refresh when one or more of the setting changed(current profile only)
    /// </summary>
    /// <returns>Return true if changed and fire event, false otherwise</returns>
    Task<bool> Refresh();
}
