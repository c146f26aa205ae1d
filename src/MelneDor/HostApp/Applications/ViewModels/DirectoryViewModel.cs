/*
 * Tree node view model for one directory record. It counts the presentations filed under the
 * record's id and shows only the child nodes that have presentations at or below them. Child view
 * models are built lazily the first time SubDirectories is read. UpdatePresentations and
 * UpdateDirectoryData push new data down the built part of the tree, then re-sync each bound child
 * collection through DirectoryTreeSync.SyncMembership. Property-change notifications are raised
 * only while a node is flagged as visible in the tree: expanding a node flags its direct children,
 * while collapsing or removal clears the flags through the whole subtree.
 */
using System.Collections.ObjectModel;

using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using ReactiveUI.Fody.Helpers;

using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.HostApp.Applications.Resources;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Services.LocalServer;
using MelneDor.HostApp.Applications.Views;
using Tortenex.CrmDesktop.Common.Utilities;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public class DirectoryViewModel : ReactiveUI.ReactiveObject, IDirectoryViewModel
    {
        /// <summary>
        /// Directory id of the pseudo-folder that collects presentations with a null or empty
        /// Directory; GetFilteredPresentations switches its match rule on it.
        /// </summary>
        private const string FolderHierarchyUnassocFolderId = "Unassociated_Folder";
        private directory__v _directory;
        private readonly DirectoriesFilterViewModel.SelectionChangedDelegate _selectionChanged;
        /// <summary>
        /// Presentation list this node counts against and hands to its children;
        /// UpdatePresentations replaces it as a whole.
        /// </summary>
        private IEnumerable<LogicalPresentation> _presentations;

        // Cached IsVisible-fed state.
        private bool _isVisibleInTree;
        /// <summary>
        /// Count text set only through UpdatePresentationCount, so it stays null until that method
        /// is called.
        /// </summary>
        private string _presCountLabel;
        /// <summary>
        /// Own presentation count for _presentations; null means it is recomputed on the next
        /// PresCount read, which UpdatePresentations forces by resetting it.
        /// </summary>
        private int? _presCount;
        private bool _isExpanded;
        private bool _isSelected;

        // Lazy backing store for the UI-bound ObservableCollection. Built on
        // demand by the SubDirectories getter (the only UI entry point).
        private List<DirectoryViewModel> _allSubDirectoryCynoTec;
        /// <summary>
        /// Children actually shown: the subset of _allSubDirectoryCynoTec whose IsValidToShow is
        /// true, kept in step by DirectoryTreeSync.SyncMembership after updates. Once this is
        /// non-null the full list is too, since the getter builds both together.
        /// </summary>
        private ObservableCollection<IDirectoryViewModel> _subDirectories;

        public string Name
        {
            get
            {
                return Directory.name__v;
            }
            
        }
        
        public directory__v Directory
        {
            get
            {
                return _directory;
            }
        }

        public string PresCountLabel
        {
            get
            {
                return _presCountLabel;
            }
            private set
            {
                if (_presCountLabel == value) return;          // change-only gate
                _presCountLabel = value;
                NotifyIfVisible(nameof(PresCountLabel));
            }
        }

        /// <summary>
        /// The change notification is handed to DispatcherHelper.ForceBeginInvokeOnUi at Low
        /// priority rather than raised inline, and only while this node is flagged visible.
        /// </summary>
        private void NotifyIfVisible(string propertyName)
        {
            if (!_isVisibleInTree) return;                     // off-tree: no PCs, no handlers, no listeners
            try
            {
                DispatcherHelper.ForceBeginInvokeOnUi(() =>
                    this.RaisePropertyChangedTS(propertyName),
                    Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
            }
            catch
            {
                // UI dispatcher not ready (e.g. very early in construction).
                // Swallow — the value is already stored in the backing field.
            }
        }

        /// <summary>
        /// Called when this VM appears in a rendered UI subtree. From then on property updates
        /// raise PropertyChanged.
        /// </summary>
        public void MarkVisibleInTree() => _isVisibleInTree = true;

        /// <summary>
        /// Called when this VM leaves the rendered UI subtree. Subsequent property updates become
        /// PropertyChanged-free writes to the backing fields.
        /// </summary>
        public void ClearVisibleInTree() => _isVisibleInTree = false;
        
        public int PresCount
        {
            get
            {
                // Filled lazily from _presentations and kept until UpdatePresentations clears it.
                if (!_presCount.HasValue)
                {
                    _presCount = GetPresCount(_presentations);
                }
                return _presCount.Value;
            }
        }

        public void UpdatePresentationCount(IEnumerable<LogicalPresentation> filteredPresentations)
        {
            // Counts the supplied list, not _presentations, so the label can reflect a filtered
            // set while PresCount keeps the full count; three matches give the text "3".
            PresCountLabel = $"{GetPresCount(filteredPresentations)}";
        }

        /// <summary>
        /// A node is shown if it has presentations of its own or if any shown descendant has some;
        /// PresCount 0 with two presentations under a shown child gives true. Reading this builds
        /// SubDirectories for the node.
        /// </summary>
        public bool IsValidToShow => PresCount > 0 || GetAllSubDirectorysPresCount() > 0;

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value) return;              // change-only gate
                _isExpanded = value;
                NotifyIfVisible(nameof(IsExpanded));
                
                // Reading SubDirectories here builds the children on first expand. Expanding flags
                // only the direct children, and each deeper level is flagged when its own parent
                // expands; collapsing clears the flags through each child's whole subtree.
                foreach (var subdirectory in SubDirectories)
                {
                    if (value)
                    {
                        (subdirectory as DirectoryViewModel)?.MarkVisibleInTree();
                    }
                    else
                    {
                        (subdirectory as DirectoryViewModel)?.ClearVisibleInTreeRecursive();
                    }
                }
            }
        }

        public bool IsSelected
        {
            set
            {
                // There is no change gate here, so each set notifies while visible, even with the
                // same value.
                _isSelected = value;
                NotifyIfVisible(nameof(IsSelected));
            }
            get
            {
                return _isSelected;
            }
        }

        public ObservableCollection<IDirectoryViewModel> SubDirectories
        {
            get
            {
                // The first read builds the full child list and filters it once by IsValidToShow;
                // later membership changes come from SyncMembership, not from this getter.
                if (_subDirectories == null)
                {
                    EnsureAllSubDirectoryCynoTecBuilt();
                    _subDirectories = new ObservableCollection<IDirectoryViewModel>(
                        _allSubDirectoryCynoTec.Where(x => x.IsValidToShow));
                }
                return _subDirectories;
            }
        }

        // Pure model-side accessor. Does NOT touch the UI value chain or _subDirectories.
        private void EnsureAllSubDirectoryCynoTecBuilt()
        {
            if (_allSubDirectoryCynoTec != null) return;
            // A null ChildDirectories gives an empty list, so later code can rely on
            // _allSubDirectoryCynoTec being non-null once built.
            _allSubDirectoryCynoTec = _directory.ChildDirectories == null
                ? new List<DirectoryViewModel>()
                : _directory.ChildDirectories.Select(x => new DirectoryViewModel(x, _selectionChanged, _presentations)).ToList();
        }

        public void UpdatePresentations(IEnumerable<LogicalPresentation> allPresentations)
        {
            // A null list becomes an empty one, and ToList takes a snapshot so later changes in
            // the caller's sequence do not shift the counts.
            _presentations = allPresentations?.ToList() ?? new List<LogicalPresentation>();
            // Drops the cached own count so the next PresCount read uses the new list.
            _presCount = null;

            // No-op until ChildDirectory<->VM build has eventually run somewhere.
            if (_allSubDirectoryCynoTec == null) return;

            // Children are updated first so their cached counts are fresh before SyncMembership
            // reads IsValidToShow on them.
            foreach (var subVm in _allSubDirectoryCynoTec)
            {
                subVm.UpdatePresentations(_presentations);
            }

            // _subDirectories is non-null here because the full list is built only by the
            // SubDirectories getter, which creates both.
            DirectoryTreeSync.SyncMembership(_subDirectories, _allSubDirectoryCynoTec,
                onAdded: added =>
                {
                    // A newly shown child gets the flag only if it would be visible now, meaning
                    // this node is expanded and itself visible; this matches what the IsExpanded
                    // setter does.
                    if (IsExpanded && _isVisibleInTree)
                        added.MarkVisibleInTree();
                },
                onRemoved: removed =>
                {
                    // Only the visibility flags are cleared; the detached child's own
                    // collections are left as they are.
                    removed.ClearVisibleInTreeRecursive();
                });
        }

        public void UpdateDirectoryData(directory__v newData)
        {
            // The record is swapped first so the Name notification and the recursion below read
            // the new data.
            _directory = newData;
            NotifyIfVisible(nameof(Name));                                  // Name reads Directory.name__v

            // No-op until the UI value chain has touched this dvm's subtree.
            if (_allSubDirectoryCynoTec == null) return;

            // A null child list is treated as empty, so every existing child is then dropped
            // below.
            var newChildren = (newData.ChildDirectories ?? new List<directory__v>());

            // recurse into existing children
            var newChildIds = newChildren.Select(x => x.id).ToHashSet();
            // Children are matched by id; a matched child takes the new record and recurses into
            // its own built subtree.
            foreach (var existingChild in _allSubDirectoryCynoTec)
            {
                var matched = newChildren.FirstOrDefault(x => x.id == existingChild.Directory.id);
                if (matched != null)
                    existingChild.UpdateDirectoryData(matched);
            }

            // create CynoTec for brand-new children
            var existingChildIds = _allSubDirectoryCynoTec.Select(c => c.Directory.id).ToHashSet();
            // Ids not yet known get new view models built with this node's current presentations,
            // so their counts are right before the sync.
            var added = newChildren
                .Where(x => !existingChildIds.Contains(x.id))
                .Select(x => new DirectoryViewModel(x, _selectionChanged, _presentations))
                .ToList();
            _allSubDirectoryCynoTec.AddRange(added);

            // drop CynoTec for children that are no longer present
            foreach (var goneChild in _allSubDirectoryCynoTec
                         .Where(c => !newChildIds.Contains(c.Directory.id))
                         .ToList())
            {
                _allSubDirectoryCynoTec.Remove(goneChild);
                // Removed from the bound collection directly, because the sync below only walks
                // _allSubDirectoryCynoTec and would never see it.
                if (_subDirectories != null && _subDirectories.Contains(goneChild))
                    _subDirectories.Remove(goneChild);
                goneChild.ClearVisibleInTreeRecursive();
            }

            // SyncMembership then adds newly created children that have presentations and removes
            // existing ones that no longer qualify. With old children a, b and new records b, c: b
            // is updated, c is created, a is dropped, then b and c are checked.
            if (_subDirectories != null)
            {
                DirectoryTreeSync.SyncMembership(_subDirectories, _allSubDirectoryCynoTec,
                    onAdded: added => { if (IsExpanded && _isVisibleInTree) added.MarkVisibleInTree(); },
                    onRemoved: removed => removed.ClearVisibleInTreeRecursive());
            }
        }

        public ICommand ExpandCollapseCommand
        {
            get
            {
                // Each read returns a new command instance wrapping ExpandCollapse.
                return new RelayCommand(ExpandCollapse);
            }
        }

        public ICommand SelectCommand
        {
            get
            {
                return new RelayCommand(Select);
            }
        }
        
        public IEnumerable<string> FilteredPresIds
        {
            get
            {
                // Ids of this node's own presentations from _presentations, not those of its
                // descendants.
                return GetFilteredPresentations(_presentations).Select(p => p.Id);
            }
        }
        
        public DirectoryViewModel(directory__v directory, DirectoriesFilterViewModel.SelectionChangedDelegate selectionChanged, IEnumerable<LogicalPresentation> presentations)
        {
            _directory = directory;
            _selectionChanged = selectionChanged;

            // presentations must be non-null here, since ToList on null throws
            // ArgumentNullException.
            _presentations = presentations.ToList();
        }
        
        public void Init(string selectedDirectory)
        {
            // A null or empty id leaves the whole subtree untouched, which also keeps the Equals
            // calls below from receiving null.
            if (string.IsNullOrEmpty(selectedDirectory)) return;
            
            // The matching node is expanded and selected, while an ancestor of it is only
            // expanded, so the path down to the match opens.
            if (selectedDirectory.Equals(Directory.id))
            {
                Expand();
                IsSelected = true;
            }
            else if (SubDirectorysContainsDirectory(selectedDirectory))
            {
                Expand();
            }

            // Recursion covers only shown children, so a target under a hidden child is not
            // reached.
            foreach (var subdirectory in SubDirectories)
            {
                subdirectory.Init(selectedDirectory);
            }
        }

        public int GetPresCount(IEnumerable<LogicalPresentation> filteredPresentations)
        {
            return GetFilteredPresentations(filteredPresentations).Count();
        }

        private IEnumerable<LogicalPresentation> GetFilteredPresentations(IEnumerable<LogicalPresentation> presentations)
        {
            var filteredPresentations = new List<LogicalPresentation>();

            if (presentations != null)
            {
                // The pseudo-folder matches presentations with no directory, and any other node
                // matches an exact id. Node "A" with presentations filed under "A", "A", "B" and
                // "" yields two.
                if (FolderHierarchyUnassocFolderId.Equals(Directory.id)) //Unassociated folder
                {
                    filteredPresentations = presentations.Where(x => string.IsNullOrEmpty(x.Directory)).ToList();
                }
                else
                {
                    filteredPresentations = presentations.Where(x => Directory.id.Equals(x.Directory)).ToList();
                }
            }

            return filteredPresentations;
        }

        private int GetAllSubDirectorysPresCount()
        {
            // Counts presentations filed directly under any shown descendant, but not this node's
            // own. With descendants "B" and "C" and presentations under "A", "B", "C", the result
            // is 2.
            var dirIds = GetAllSubDirectoryIds().ToList();
            return _presentations.Count(x => dirIds.Contains(x.Directory));
        }

        public IEnumerable<string> GetAllSubDirectoryIds()
        {
            // The lazy sequence yields the direct shown children first, then appends each child's
            // own descendant ids in turn.
            var subdirectories = SubDirectories.Select(x => x.Directory.id);
            foreach (var subdirectory in SubDirectories)
            {
                subdirectories = subdirectories.Concat(subdirectory.GetAllSubDirectoryIds());
            }

            return subdirectories;
        }

        public void ExpandCollapse()
        {
            if (IsExpanded)
            {
                Collapse();
            }
            else
            {
                Expand();
            }
        }

        public void Select()
        {
            // Selection is reported to the owner through the delegate; IsSelected is not changed
            // here.
            _selectionChanged?.Invoke(this);
        }

        public void Collapse()
        {
            IsExpanded = false;
            // Setting IsExpanded to false already clears the visibility flags below; this call
            // also marks every shown descendant collapsed, so they reopen closed.
            CollapseSubDirectories();
        }

        public void ClearVisibleInTreeRecursive()
        {
            ClearVisibleInTree();
            if (_allSubDirectoryCynoTec == null) return;       // no UI wiring => no flag to cascade
            foreach (var child in _allSubDirectoryCynoTec)
            {
                child.ClearVisibleInTreeRecursive();
            }
        }

        public void Expand()
        {
            IsExpanded = true;
        }
        
        public void UnSelect(IDirectoryViewModel selectedDirectory)
        {
            // Nodes are compared by directory id. Only the match ends up selected and every other
            // shown node is cleared; a null argument clears all of them.
            if (selectedDirectory != null && Directory?.id == selectedDirectory.Directory?.id)
            {
                IsSelected = true;
            }
            else
            {
                IsSelected = false;
            }

            foreach (var subdirectory in SubDirectories)
            {
                subdirectory.UnSelect(selectedDirectory);
            }
        }

        public void CollapseSubDirectories()
        {
            foreach (var subdirectory in SubDirectories)
            {
                // The IsExpanded setter clears the flags for that child's subtree; the recursive
                // call then collapses the deeper levels.
                subdirectory.IsExpanded = false;
                (subdirectory as DirectoryViewModel)?.CollapseSubDirectories();
            }
        }

        public bool SubDirectorysContainsDirectory(string id)
        {
            // Depth-first search over shown children only, so ids under hidden children are not
            // found.
            foreach (var subdirectory in SubDirectories)
            {
                if (id.Equals(subdirectory.Directory.id))
                {
                    return true;
                }

                if (subdirectory.SubDirectorysContainsDirectory(id))
                {
                    return true;
                }
            }

            return false;
        }

        public List<IDirectoryViewModel> GetAllSubdirectories()
        {
            var subdirectories = new List<IDirectoryViewModel>();
            foreach (var directory in SubDirectories)
            {
                // Builds a pre-order list in which each shown child is followed by all of its
                // shown descendants.
                subdirectories.Add(directory);
                subdirectories = subdirectories.Concat(directory.GetAllSubdirectories()).ToList();
            }

            return subdirectories;
        }
    }
}
