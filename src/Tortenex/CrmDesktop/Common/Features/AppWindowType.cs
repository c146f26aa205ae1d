namespace Tortenex.CrmDesktop.Common.Features;

/// <summary>
/// None is the zero value; the members name window kinds, not instances.
/// </summary>
public enum AppWindowType
{
    None,
    SignIn,
    MediaLibrary,
    ScreenSharing,
    ClmPlayer,
    ClmContent,
    CallMode,
    Dialog,
    DialogModal,
    CalledFailedDialog,
    // A start-up splash window; SyncManager hides it before sign-in (where none is registered, Hide does nothing).
    Splash,
    // The application's root window, whichever kind SetRootZone last named (WindowProvider looks it up as that kind).
    Root,
    // WindowProvider reads the sign-in window (which App registers as SignIn) under this name.
    Login = SignIn,
    // The e-mail service brings the main window (Root) to the front under this name.
    Primary = Root,
    // Starting call mode offline brings the main window (Root) to the front under this name.
    Main = Root,
    // A built-in CLM media action brings the CLM player window, which shows the presentation, to the front under this name.
    Presentation = ClmPlayer,
    // The remote CLM player hides its end-session prompt, a prompt window WindowProvider registers as Dialog, under this name.
    EndSessionPrompt = Dialog
}
