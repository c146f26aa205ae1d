namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// The member order here differs from DSButtonType, so their numbers do not line up.
/// </summary>
public enum DSToggleButtonType
{
    TextOnly,
    IconOnly,
    IconBefore,
    // The names DSToggleButton reads its layouts under, in the same order.
    Icon = TextOnly,
    IconAndText = IconOnly,
    TextAndIcon = IconBefore
}
