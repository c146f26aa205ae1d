/*
 * Time zone display choices numbered from one, so zero has no name.
 */
namespace Tortenex.CrmDesktop.ViewModels.Features
{
    public enum TimeZoneDisplayMode
    {
        NoTimeZone = 1,
        UserTimeZone,
        EventTimeZone
    }
}
