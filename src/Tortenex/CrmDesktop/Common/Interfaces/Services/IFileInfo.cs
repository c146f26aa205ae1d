/*
 * File abstraction: name, extension, full path and length.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Services;

public interface IFileInfo
{
    string Name { get; }
    string Extension { get; }
    string FullName { get; }
    long Length { get; }
}
