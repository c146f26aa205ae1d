/*
 * Visual styles for a split button: default, custom, accent or borderless.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public enum DSSplitButtonStyle
{
    Default,
    Custom,
    Accent,
    Borderless
}
