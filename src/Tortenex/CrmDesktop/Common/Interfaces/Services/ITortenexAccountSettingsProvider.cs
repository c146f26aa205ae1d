using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal.Interfaces;
using Common.Models.Settings;

namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

/// <summary>
/// Get the MAccountNetworkSettings VAN setting and can be used to create the instance
/// After you Refresh it will fire the PropertyChanged event only when one or more of the settings changed.
/// </summary>
public interface ITortenexAccountSettingsProvider : IProvider, IMustBeInitialized
{
    /// <summary>
    /// Get the MAccountNetworkSettings model, it's a singleton so everyone will get the same instance
    /// </summary>
    MAccountNetworkSettings NetworkSettings { get; }

    /// <summary>
    /// Will returns true if we should redirect to the account search screen
    /// </summary>
    bool IsRedirectToAccountSearchRequired { get; }

    /// <summary>
    /// Cache value for Network Account search
    /// </summary>
    bool IsNetworkAccountSearchEnabled { get; }

    /// <summary>
    /// Cache value for Global Account search
    /// </summary>
    bool IsGlobalAccountSearchEnabled { get; }

    /// <summary>
    /// A method rather than a property, so the answer may be computed on each call instead of
    /// cached like the flags above.
    /// </summary>
    bool CanCreateAccount();
    /// <summary>
    /// Filter applied to account object types.
    /// </summary>
    ObjectTypeFilter AccountObjectTypeFilter { get; }

    /// <summary>
    /// Customer master mode flag exposed next to the account search settings.
    /// </summary>
    bool IsNetworkCustomerMasterModeEnabled { get; }

    /// <summary>
    /// Refresh the account settings, the provider will Refresh when one or more of the property changed
    /// </summary>
    /// <returns>Return true if changed and fire event, false otherwise</returns>
    Task<bool> Refresh();
}
