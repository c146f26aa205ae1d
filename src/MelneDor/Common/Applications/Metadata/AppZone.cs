namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// Scope of an app-level setting or action.
/// </summary>
public enum AppZone
{
    Unknown,
    AppWide,
    // The app's start, where AppStateProvider records its first state.
    Startup,
    PopUp,
    // The app's own windows (VaultLogInVM marks them inactive while the sign-in browser is open).
    AppWindow,
    // The signed-in user's zone (the app's start records its start-up and log-in states there).
    User,
    // The host app's call-mode banner and remote meetings (CallModeVM, AppInitService).
    CALL_MODE,
    RemoteMeeting
}
