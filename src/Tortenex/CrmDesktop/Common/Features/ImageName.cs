/*
 * Names the SVG and PNG images; each member except Blank has a Description attribute that gives
 * its group, such as Core, Logos or MediaLibrary.
 */
using System.ComponentModel;

namespace Tortenex.CrmDesktop.Common.Features;

public enum SvgImageName
{
    Blank,
    [Description("Core")]
    TrashCan,
    [Description("Logos")]
    Engage,
    [Description("Logos")]
    MicrosoftTeams
}

public enum PngImageName
{
    Blank,
    [Description("Core")]
    BusySpinner,
    [Description("MediaLibrary")]
    CheckGreenRound42
}
