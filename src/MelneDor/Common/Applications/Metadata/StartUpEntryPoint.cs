namespace MelneDor.Common.Applications.Metadata;

/// <summary>
/// How the app was launched: from the command line, through the protocol, or from a web service.
/// </summary>
public enum StartUpEntryPoint
{
    CommandLineMain,
    CommandLineProtocol,
    WebService,
    // A second copy of the app handed its arguments to this, the first instance.
    SecondInstanceLaunch,
    // The host app's own start, once its first window is up (AppInitService).
    RegularStartup
}
