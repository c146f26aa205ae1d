/*
 * Resolves a key message's media folder name and paths, and separates a standard root-folder
 * naming convention from an alternate one so callers can check which applies.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.Services {
    public interface IMediaService {
        string GetKeyMsgMediaRootFolderPath(LogicalKeyMessage keyMsg);
        bool IsKeyMsgUsingStandardNamingConvention(LogicalKeyMessage keyMsg);
        string GetStandardNamingConventionRootFolder(LogicalKeyMessage keyMsg);
        string GetAlternateNamingConventionRootFolder(LogicalKeyMessage keyMsg);
        string GetKeyMsgMediaFolderName(LogicalKeyMessage keyMsg);
        string GetKeyMsgFolderPath(LogicalKeyMessage keyMsg);
    }
}
