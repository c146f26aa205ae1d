/*
 * Window control: a settable AllowClose flag, a synchronous Close and an awaitable, bool-returning
 * app close.
 */
namespace Tortenex.CrmDesktop.Common.Interfaces.Core;

using System.Threading.Tasks;

public interface IMediaLibraryWindow
{
    bool AllowClose { get; set; }
    void Close();
    Task<bool> CloseAppAsync();
}
