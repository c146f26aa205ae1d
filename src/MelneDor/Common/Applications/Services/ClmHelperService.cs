/*
 * Website presentation is supported only for exactly one key message whose flag is set; null gives
 * false.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services;

public class ClmHelperService
{
    public static bool IsWebsitePresentationSupported(IEnumerable<LogicalKeyMessage>? keyMsgs)
    {
        return keyMsgs is not null &&
               keyMsgs.Count() == 1 &&
               keyMsgs.First().IsWebsitePresentationSupported;
    }
}
