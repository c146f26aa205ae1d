/*
 * Reuses SendPresentationVM unchanged, passing its message, settings, logger and file-system
 * services to the base constructor. It exposes that view model through IVMShareLinkWindow and
 * declares no members of its own.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Controls;
using Tortenex.CrmDesktop.ViewModels.Interfaces;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;

namespace Tortenex.CrmDesktop.ViewModels.Windows;

public class VMShareLinkWindow : SendPresentationVM, IVMShareLinkWindow
{

    public VMShareLinkWindow(IMessageService messageService, 
        ISettingsService settingsService, 
        ILogWrapper logger, 
        IFileSystemService fileSystemService) : base (messageService, 
        settingsService, 
        logger, 
        fileSystemService)
    {
    }
}
