using System;
using System.IO;
using System.Reflection;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    /// <summary>
    /// The file calls that the feature-flag and debug-option repositories make, on a temp folder. The
    /// program's FileSystemService prefixes every path with the Windows long-path marker \\?\, which
    /// Linux paths do not take.
    /// </summary>
    public class TempFolderFiles : DispatchProxy
    {
        private string _root;

        public static IFileSystemService In(string root)
        {
            var files = Create<IFileSystemService, TempFolderFiles>();
            ((TempFolderFiles)(object)files)._root = root;
            return files;
        }

        public static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "melnedor-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            nameof(IFileSystemService.GetFeatureFlagsFolderPath) => _root,
            nameof(IFileSystemService.FileExists) => File.Exists((string)args[0]),
            nameof(IFileSystemService.ReadFileContents) => File.ReadAllText((string)args[0]),
            nameof(IFileSystemService.WriteToFile) => Write((string)args[0], (string)args[1]),
            _ => throw new NotSupportedException(method.Name),
        };

        private static bool Write(string path, string text)
        {
            File.WriteAllText(path, text);
            return true;
        }
    }
}
