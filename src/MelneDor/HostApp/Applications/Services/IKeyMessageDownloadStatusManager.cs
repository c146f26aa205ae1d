/*
 * Answers where a key message's files live, whether they are downloaded against a given CRC path,
 * and whether their structure is valid, with a clearable cache.
 */
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.Services {
    public interface IKeyMessageDownloadStatusManager {
        string GetKeyMessageFolderPath(LogicalKeyMessage keyMsg);
        bool IsKeyMessageDownloaded(LogicalKeyMessage keyMsg, string keyMsgCrcPath);
        bool IsKeyMessageFilestructureValid(LogicalKeyMessage keyMsg);
        void ClearCache();
    }
}
