/*
 * Error is 0 and the default level; None is last at 2.
 */
using SeltaVo.Resources;

namespace SeltaVo.View.Controls.Email;

public enum EmailAlertLevel
{
    Error,
    Warning,
    None
}
