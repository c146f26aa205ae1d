using SeltaVo.Resources;

namespace SeltaVo.View.Controls.Email;

/// <summary>
/// None is the default, so a new alert has no type.
/// </summary>
public enum EmailAlertType
{
    None,
    AccountProductRestriction,
    AccountSegmentRestriction
}

/// <summary>
/// Error is the default level, not None.
/// </summary>
public enum EmailAlertLevel
{
    Error,
    Warning,
    None
}
