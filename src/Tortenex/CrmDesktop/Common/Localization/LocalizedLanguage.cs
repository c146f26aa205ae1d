/*
 * Language codes, with region variants joined by underscores; Unknown is the default value.
 */
namespace Tortenex.CrmDesktop.Common.Localization;

public enum LocalizedLanguage
{
    Unknown,
    en,
    bg,
    cs,
    da,
    de,
    el,
    es,
    es_MX,
    fi,
    fr,
    hu,
    id,
    /// <summary>
    /// The @ prefix lets the keyword in serve as a member name.
    /// </summary>
    @in,
    it,
    iw,
    ja,
    ko,
    nl,
    pl,
    pt_BR,
    ro,
    ru,
    sk,
    sv,
    th,
    tr,
    uk,
    vi,
    zh_CN,
    zh_TW,
    zh_HK,
}
