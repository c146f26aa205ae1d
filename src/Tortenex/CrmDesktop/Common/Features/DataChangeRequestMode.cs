namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// Values of the data_change_request_mode__v setting. Disabled (0) turns data change requests off;
/// modes 1 and 2 both let records be requested (DataChangeRequestService treats them alike).
/// </summary>
public enum DataChangeRequestMode
{
    Disabled = 0,
    All = 1,
    CallDiscussionOnly = 2
}
