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
    ApprovedEmail
}
