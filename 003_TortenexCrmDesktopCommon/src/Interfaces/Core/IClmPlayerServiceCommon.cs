namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

/// <summary>
/// View is the zero value.
/// </summary>
public enum FieldPermission
{
    View,
    Edit
}

public interface IClmPlayerServiceCommon
{
    bool IsEditModePending { get; }
    /// <summary>
    /// doSwitch asks the player to act as well as check.
    /// </summary>
    bool CheckIfShowingAccountSelector(bool doSwitch);
    /// <summary>
    /// Returns true if a popup is open in present mode.
    /// </summary>
    bool CheckIfAnyPopupIsOpenInPresentMode(bool doSwitch);
}
