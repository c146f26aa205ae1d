/*
 * Holds one process-wide, settable content source, which stays null until some caller assigns it.
 */
namespace Tortenex.CrmDesktop.Common.Features;

public static class ClmIocController
{
    public static ClmContentSource? ContentSource { get; set; }
}
