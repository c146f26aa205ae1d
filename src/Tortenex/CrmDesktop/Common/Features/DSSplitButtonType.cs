namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// TextOnly is the zero value, so an unset button shows text only.
/// </summary>
public enum DSSplitButtonType
{
    TextOnly,
    IconBefore,
    IconAfter,
    IconOnly,
    // The names DSSplitButton reads its layouts under, matched by what each case shows.
    Default = TextOnly,
    Text = IconOnly,
    Icon = IconBefore,
    TextIcon = IconAfter
}
