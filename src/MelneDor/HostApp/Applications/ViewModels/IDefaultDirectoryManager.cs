/*
 * Picks the default directory. It is initialised from all directory view models and their folder
 * records, and it holds the selection, a default, a manual-reset flag and the hide-thumbnails
 * setting.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;


namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IDefaultDirectoryManager {
        IDirectoryViewModel SelectedDirectory { get; set; }

        void InitManager(List<IDirectoryViewModel> allDirectories, List<directory__v> folders);
        void InitDefaultDirectory(IDirectoryViewModel directory);
        IDirectoryViewModel GetDefaultDirectory();
        bool IsManuallyReset { get; set; }
        bool IsHideClmThumbnailsEnabled();
        void ResetDefaultDirectory();
    }
}
