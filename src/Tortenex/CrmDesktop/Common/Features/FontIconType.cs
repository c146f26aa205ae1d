namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value; Unknown is a separate member.
/// </summary>
public enum FontIconType
{
    None,
    Add,
    ChevronDown,
    ChevronLeft,
    ChevronRight,
    ChevronUp,
    ClosePane,
    Completed,
    Delete,
    Error,
    Info,
    KnowledgeArticle,
    OpenPane,
    People,
    PrintAllPages,
    Unknown,
    Up,
    Warning,
    // Icons that FontIconGlyphLookup has glyphs for; added after the first ones so those keep their values.
    BlockContact,
    Calendar,
    Chrome,
    Cross,
    Email,
    ExternalMeeting,
    MercuryLogo,
    MinimizeColumn,
    More,
    Next,
    Previous,
    PreviousPage,
    SkipForward,
    // Icons InfoLine asks for; FontIconGlyphLookup has no glyph for them, so LookupGlyph gives null.
    Caution,
    ErrorWarning,
    Information,
    // Icons the SeltaVo views ask for (EMEventRelatedList, OrderLineRelatedList, VOrderPage,
    // TortenexRelatedList, VMCallOtherAttendees); no glyph for them shows in the code, so LookupGlyph gives null.
    MoreOverflow,
    expand_arrows,
    collapse_arrows,
    caret_up,
    caret_down,
    remove,
    AlertTriangle,
    New,
    SYMBOLE_UP,
    SYMBOLE_DOWN
}
