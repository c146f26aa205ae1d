using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Views.Features;

/// <summary>
/// Each icon type may appear only once; a duplicate key in the initializer throws when the type is
/// first used.
/// </summary>
public static class FontIconGlyphLookup
{
    /// <summary>
    /// Dictionary of enum values and their associated glyphs that will appear in the segoe FontIconFamily.
    /// </summary>
    private static Dictionary<FontIconType, string> _fontLookup = new()
    {
        { FontIconType.Add, "\uE710" },
        { FontIconType.BlockContact, "\uE783" },
        { FontIconType.Calendar, "\uE946" },
        { FontIconType.Chrome, "\uF000" },
        { FontIconType.Cross, "\uE716" },
        { FontIconType.Email, "\uF571" },
        { FontIconType.ExternalMeeting, "\uE9CE" },
        { FontIconType.MercuryLogo, "\uE74A" },
        { FontIconType.More, "\uE7BA" },
        { FontIconType.MinimizeColumn, "\uE930" },
        { FontIconType.Next, "\uE70D" },
        { FontIconType.Previous, "\uE70E" },
        { FontIconType.PreviousPage, "\uE76B" },
        { FontIconType.SkipForward, "\uE76C" },
        { FontIconType.OpenPane, "\uE8A0" },
        { FontIconType.ClosePane, "\uE89F" },
        { FontIconType.Delete, "\uE74D" },
    };

    /// <summary>
    /// Retrieve the glyph for a given font icon type, if nothing is found null is returned.
    /// </summary>
    public static string LookupGlyph(FontIconType fontIconType)
    {
        // An icon type with no entry here returns null rather than throwing, so callers must
        // handle a missing glyph.
        return _fontLookup.GetValueOrDefault(fontIconType);
    }
}
