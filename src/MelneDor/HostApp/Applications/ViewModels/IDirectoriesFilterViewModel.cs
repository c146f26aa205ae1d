/*
 * Directory filter view model. It fetches folder records, builds directory items, refreshes them
 * against all presentations, and selects, applies, resets, loads or clears a saved directory.
 */
using MelneDor.Common.Applications.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IDirectoriesFilterViewModel {
        IEnumerable<directory__v> Folders { get; }
        ObservableCollection<IDirectoryViewModel> Directories { get; set; }
        IDirectoryViewModel SelectedDirectory { get; set; }

        List<directory__v> FetchDirectories();
        void InitDirectoryItems();
        void RefreshPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> allPresentations);
        void SelectDirectory(IDirectoryViewModel selectedDirectory);
        void Reset();
        void Apply();
        void LoadSavedDirectory();
        void ResetSavedDirectory();
        /// <summary>
        /// Callback slot that callers assign, named for the moment the initial directory selection
        /// is resolved.
        /// </summary>
        Action OnInitialSelectionResolved { get; set; }
    }
}
