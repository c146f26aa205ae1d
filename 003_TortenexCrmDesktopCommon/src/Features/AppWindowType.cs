namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value; the members name window kinds, not instances.
/// </summary>
public enum AppWindowType
{
    None,
    // A start-up splash window; SyncManager hides it before sign-in (where none is registered, Hide does nothing).
    Splash,
    SignIn,
    MediaLibrary,
    ScreenSharing,
    ClmPlayer,
    ClmContent,
    CallMode,
    Dialog,
    DialogModal,
    CalledFailedDialog,
    Root,
    Presentation,
    EndSessionPrompt,
    // WindowProvider reads the sign-in window (which App registers as SignIn) under this name.
    Login = SignIn,
    // The e-mail service brings the main window (Root) to the front under this name.
    Primary = Root,
    // Starting call mode offline brings the main window (Root) to the front under this name.
    Main = Root
}
