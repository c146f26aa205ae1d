namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

/// <summary>
/// View is the zero value.
/// </summary>
public enum FieldPermission
{
    View,
    Edit,

    // The names the metadata checks are called with elsewhere. IMetadataProvider.Verify tells two
    // cases apart: an editable field (ReadWrite) and a field that exists (everything else).
    Read = View,
    READ = View,
    READABLE = View,
    CanRead = View,
    Queryable = View,
    isVisible = View,
    None = View,
    ReadWrite = Edit,
    WRITABLE = Edit,
    isEditable = Edit,
    Create = Edit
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
