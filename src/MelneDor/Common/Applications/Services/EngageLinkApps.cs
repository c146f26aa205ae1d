namespace MelneDor.Common.Applications.Services;

/// <summary>
/// Channels for sending a presentation link.
/// </summary>
public enum EngageLinkApps
{
    CopyURL,
    QRCode,
    WhatsApp,
    LINEWORKS,
    ApprovedEmail,
    // The link app and the business-meeting app, as the engage link setting names them; the call
    // share-link popup offers copy and QR code by them (VmShareLinkShareSelectionModallControl).
    App,
    Virtual_Meeting
}
