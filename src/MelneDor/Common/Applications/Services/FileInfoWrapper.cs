/*
 * Exposes a FileInfo's name, full path, size and extension through IFileInfo; only Name and
 * FullName tolerate a null FileInfo, returning null.
 */
using System.IO;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace MelneDor.Common.Applications.Services
{
    public class FileInfoWrapper : IFileInfo
    {
        private readonly FileInfo _fi;

        public FileInfoWrapper(FileInfo fi)
        {
            _fi = fi;
        }

        public string Name => _fi?.Name;
        public string FullName => _fi?.FullName;
        public long Length => _fi.Length;
        public string Extension => _fi.Extension;
    }
}
