namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// Optional moves to Confirmed or Declined through the update service.
/// </summary>
public enum AppUpdateState
{
    None,
    Required,
    Optional,
    OptionalConfirmed,
    OptionalDeclined
}
