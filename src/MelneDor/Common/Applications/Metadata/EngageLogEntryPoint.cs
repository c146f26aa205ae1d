/*
 * The place in the app an engage log entry started from.
 */
namespace MelneDor.Common.Applications.Metadata;

public enum EngageLogEntryPoint
{
    Unknown,
    StartMeeting,
    ViewMediaLibrary,
    StartMedia,
    DatabaseRefresh,
    StartCallReport,
    PresenterView
}
