/*
 * Maps key messages to local folder names. A cache from group hash to folder supports add, try-get
 * and clear. Lookups work by key message id, CDN path and CRC, by group hash, or by a list of key
 * messages.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;

namespace MelneDor.HostApp.Applications.ViewModels.Sync
{
    public interface IGroupHash2FolderCache
    {
        void Add(string groupHash, string folder);
        bool TryGetValue(string groupHash, out string folder);
        void Clear();
    }
    public interface IKeyMessageFolderNaming
    {
        string LookupFolder(string kmId, string kmCDNPath, string kmCRC);
        string LookupFolder(string groupHash);
        string LookupFolder(List<LogicalKeyMessage> kmts);
        void ClearFolderCache();
    }
}
