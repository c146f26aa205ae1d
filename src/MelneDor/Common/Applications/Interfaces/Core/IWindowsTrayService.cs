/*
 * Controls a tray icon. Initialize takes a window handle, icon path and bring-to-front command.
 * SetIcon and SetAvailableOptions change the icon and options.
 */
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces;

namespace MelneDor.Common.Applications.Interfaces.Core;

public interface IWindowsTrayService
{
    bool AllowContextMenu { get; set; }
    bool Initialize(nint windowHandle, string iconPath, ICommand bringToFrontCmd);
    bool SetIcon(string iconPath);
    void SetAvailableOptions(IList<WindowsTrayOption> options);
    void Cleanup();
}
