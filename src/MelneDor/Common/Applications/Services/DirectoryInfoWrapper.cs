/*
 * Exposes a DirectoryInfo's name and full path through IDirectoryInfo; a null DirectoryInfo yields
 * null for both properties instead of throwing.
 */
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace MelneDor.Common.Applications.Services
{
    public class DirectoryInfoWrapper : IDirectoryInfo
    {
        private readonly DirectoryInfo _di;

        public DirectoryInfoWrapper(DirectoryInfo di)
        {
            _di = di;
        }
        
        public string Name => _di?.Name;
        public string FullName => _di?.FullName;
        
    }
}
