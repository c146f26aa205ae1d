/*
 * Choices for when a zip operation overwrites an existing file.
 */
namespace Tortenex.CrmDesktop.Common.Models.Services;

public enum ZipOverwrite
{
    IfNewer, 
    Always, 
    Never
}
