/*
 * One node in a directory tree. It wraps a directory record with its name, presentation count and
 * label, expand and select state, and child nodes.
 */
using System.Collections.Generic;
using System.Windows.Input;
using MelneDor.Common.Applications.Models;
using System.Collections.ObjectModel;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IDirectoryViewModel {
        ICommand ExpandCollapseCommand { get; }
        ICommand SelectCommand { get;  }
        string Name { get; }
        directory__v Directory { get; }
        string PresCountLabel { get; }
        int PresCount { get;  }
        bool IsValidToShow { get; }
        bool IsExpanded { get; set; }
        bool IsSelected { get; set; }
        ObservableCollection<IDirectoryViewModel> SubDirectories { get; }

        /// <summary>
        /// Init receives the selected directory as a string, while UnSelect below receives it as a
        /// node.
        /// </summary>
        void Init(string selectedDirectory);
        void ExpandCollapse();
        void Select();
        void Collapse();
        void Expand();
        void CollapseSubDirectories();
        void UnSelect(IDirectoryViewModel selectedDirectory);
        /// <summary>
        /// Walk the sub-directories to collect nodes or ids, or to test whether an id appears among
        /// them.
        /// </summary>
        List<IDirectoryViewModel> GetAllSubdirectories();
        bool SubDirectorysContainsDirectory(string id);
        IEnumerable<string> GetAllSubDirectoryIds();
        IEnumerable<string> FilteredPresIds { get; }
        /// <summary>
        /// UpdatePresentations takes the full presentation set and UpdatePresentationCount a
        /// filtered one, and FilteredPresIds exposes the ids of the presentations kept after
        /// filtering.
        /// </summary>
        void UpdatePresentationCount(IEnumerable<LogicalPresentation> filteredPresentations);
        void UpdatePresentations(IEnumerable<LogicalPresentation> allPresentations);
    }
}
