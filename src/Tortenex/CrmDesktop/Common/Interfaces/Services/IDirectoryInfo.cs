/*
 * Folder abstraction exposing a name and a full path; IFileSystemService returns it.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

public interface IDirectoryInfo
{
    string Name { get; }
    string FullName { get; }
}
