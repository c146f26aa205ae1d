/*
 * Builds and maintains the directory filter tree for presentations from rows of the local
 * directory__v table. FetchDirectories reads and sorts the rows and links each row to its
 * children, and Folders caches that result until RefreshPresentations clears it.
 * InitDirectoryItems wraps the top-level rows and a synthetic "unassociated" node in
 * DirectoryViewModel instances and fills Directories. It then restores the saved or default
 * selection through the dispatcher at low priority. RefreshPresentations updates that tree in
 * place, while SelectDirectory, Reset, Apply and LoadSavedDirectory move the selection between
 * Directories and the default directory manager, which holds the saved choice.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Services.MediaLibrary;
using Tortenex.CrmDesktop.ViewModels.ModalPopups;
using Tortenex.CrmDesktop.ViewModels.ModalPopups.Directories;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Infrastructure.Helpers;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.HostApp.Applications.Models;
using MelneDor.HostApp.Applications.Services;
using MelneDor.HostApp.Applications.Services.ServicesWrapper;
using MelneDor.HostApp.Presentation.Extensions;
using Metadata.SeltaVo.Metadata.VaultObject;
using NaturalSort.Extension;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels;

/// <summary>
/// Every DirectoryViewModel built here receives the same selection-changed delegate, so a selection
/// in any node is reported through that one callback.
/// </summary>
public class DirectoriesFilterViewModel(
    IDataBaseService dataBaseService,
    IMetadataProvider metadata,
    IMessageService messageService,
    ITortenexOptionsManager tortenexOptionsManager,
    ISettingsService settingsService,
    IDefaultDirectoryManager defaultDirectoryManager,
    IEnumerable<IMediaLibraryClmPresentationViewModel> allPresentations,
    DirectoriesFilterViewModel.SelectionChangedDelegate selectionChangedDelegate)
    : ReactiveObject, IDirectoriesFilterViewModel
{
    /// <summary>
    /// Id of the synthetic node that is not a database row; lookups by Directory.id can match it
    /// like any other folder.
    /// </summary>
    internal const string FolderHierarchyUnassocFolderId = "Unassociated_Folder";

    private readonly IDataBaseService _dataBaseService = dataBaseService;
    private readonly IMetadataProvider _metadata = metadata;
    private IMessageService _messageService = messageService;
    private ITortenexOptionsManager _tortenexOptionsManager = tortenexOptionsManager;

    private readonly ISettingsService _settingsService = settingsService;
    private readonly IDefaultDirectoryManager _defaultDirectoryManager = defaultDirectoryManager;

    private IEnumerable<IMediaLibraryClmPresentationViewModel> _allPresentations = allPresentations;

    /// <summary>
    /// Reads _allPresentations on each access, so lambdas and calls made after RefreshPresentations
    /// reassigns the field see the new set.
    /// </summary>
    private IEnumerable<IMediaLibraryClmPresentationViewModel> _presentations =>
        _allPresentations;

    private readonly SelectionChangedDelegate _selectedDirectoryChanged = selectionChangedDelegate;

    private IEnumerable<directory__v>? _folders;

    /// <summary>
    /// Fetches lazily and caches the list. An empty result is cached too, because only a null field
    /// triggers a new fetch; RefreshPresentations sets it to null to force a re-read.
    /// </summary>
    public IEnumerable<directory__v> Folders
    {
        get
        {
            if (_folders == null)
            {
                _folders = FetchDirectories();
            }

            return _folders;
        }
    }

    private ObservableCollection<IDirectoryViewModel> _directories = null!;

    public ObservableCollection<IDirectoryViewModel> Directories
    {
        get => _directories;
        set => this.RaiseAndSetIfChangedTS(ref _directories, value);
    }

    public IDirectoryViewModel? SelectedDirectory { get; set; }

    public Action? OnInitialSelectionResolved { get; set; }

    /// <summary>
    /// Holds every top-level node, including those with IsValidToShow false, whereas Directories
    /// holds only the visible ones. It stays null until the first InitDirectoryItems, and
    /// RefreshPresentations uses that null to decide whether to build from scratch.
    /// </summary>
    private List<DirectoryViewModel>? _allTopLevelCynoTec;
    private DirectoryViewModel? _unassociatedDirVM;

    public delegate void SelectionChangedDelegate(IDirectoryViewModel? selectedItem);

    public List<directory__v> FetchDirectories()
    {
        // A missing table yields an empty list instead of a failing query.
        if (!_dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, "directory__v"))
            return [];

        List<directory__v> directoriesList = [];

        Field? displayOrder = _metadata.GetFieldDefn("directory__v",
            "display_order__v", true);

        // Ordering by display_order__v only happens when the metadata defines that field with a
        // non-empty label.
        string orderByClause = displayOrder == null || string.IsNullOrEmpty(displayOrder.Label)
            ? string.Empty
            : "ORDER BY display_order__v";

        string query = $"SELECT * FROM directory__v {orderByClause}";


        IEnumerable<directory__v> result = _dataBaseService.Query<directory__v>(
            _dataBaseService.MainDbConn, query);

        // The UI flags are cleared on each fetched row before it is added to the list.
        foreach (directory__v directory in result)
        {
            directory.IsSelected = false;
            directory.IsOpen = false;

            directoriesList.Add(directory);
        }

        IEnumerable<directory__v> directories = new List<directory__v>(directoriesList);
        // With a display order field, a second query returns the ids of non-deleted rows whose
        // order is null. Without that field, directories stays a copy of every row, so
        // SortDirectories puts all of them in its name-sorted group.
        if (displayOrder != null && !string.IsNullOrEmpty(displayOrder.Label))
        {
            string queryNullDisplayOrder =
                "SELECT id FROM directory__v WHERE display_order__v IS NULL AND IsDeleted = 'false'";

            directories = _dataBaseService.Query<directory__v>(
                _dataBaseService.MainDbConn, queryNullDisplayOrder);
        }

        IEnumerable<directory__v> sortedDirectories =
            SortDirectories(directoriesList, directories?.Select(x => x.id));

        // Each row is compared with every row, and children are added in sorted order. Child rows
        // also stay in the flat list that is returned, so callers pick top-level entries by
        // parent_directory__v.
        foreach (directory__v parent in sortedDirectories)
        {
            if (!string.IsNullOrEmpty(parent.id))
            {
                foreach (directory__v child in sortedDirectories)
                {
                    string? parentDirectoryId = (string?)child.GetValue("parent_directory__v");
                    if (!string.IsNullOrEmpty(parentDirectoryId) && parent.id.Equals(parentDirectoryId))
                    {
                        parent.ChildDirectories.Add(child);
                    }
                }
            }
        }

        return sortedDirectories.ToList();
    }


    /// <summary>
    /// Rows whose id is in the null-order set go last, sorted by name; the rest are sorted by
    /// display_order__v and then by name. The natural sort puts "Folder 2" before "Folder 10". A
    /// null directories argument gives an empty result, and a null id set counts as empty.
    /// </summary>
    protected IEnumerable<directory__v> SortDirectories(IEnumerable<directory__v>? directories,
        IEnumerable<string>? directoriesWithNullDisplayOrder)
    {
        if (directories == null) return [];
        if (directoriesWithNullDisplayOrder == null) directoriesWithNullDisplayOrder = [];

        List<directory__v> foldersWithNoDisplayByOrder = directories
            .Where(x => directoriesWithNullDisplayOrder.Contains(x.id))
            .OrderBy(x => x.name__v, StringComparer.CurrentCulture.WithNaturalSort()).ToList();

        return directories
            .Where(x => !foldersWithNoDisplayByOrder.Contains(x)).OrderBy(x => x.display_order__v)
            .ThenBy(x => x.name__v, StringComparer.CurrentCulture.WithNaturalSort()).ToList()
            .Concat(foldersWithNoDisplayByOrder).ToList();
    }

    public void InitDirectoryItems()
    {
        // A top-level row has no parent and a level that is not greater than 1.
        _allTopLevelCynoTec = Folders.Where(x =>
                string.IsNullOrEmpty(x.parent_directory__v) && !(x.level__v > 1))
            .Select(x =>
            {
                return new DirectoryViewModel(x, _selectedDirectoryChanged, _presentations?
                    .Select(y => y.Presentation));
            }).ToList();

        // A new unassociated node is created on each full build. The cast relies on
        // GetUnAssociatedDir returning a DirectoryViewModel.
        _unassociatedDirVM = (DirectoryViewModel)GetUnAssociatedDir();

        IEnumerable<IDirectoryViewModel> topLevelVisible =
            _allTopLevelCynoTec.Where(x => x.IsValidToShow);
        IEnumerable<IDirectoryViewModel> unassociatedVisible = _unassociatedDirVM.IsValidToShow
            ? [_unassociatedDirVM]
            : Enumerable.Empty<IDirectoryViewModel>();

        // Only visible top-level nodes are included, and the unassociated node, when visible,
        // comes last.
        Directories = new ObservableCollection<IDirectoryViewModel>(
            topLevelVisible.Concat(unassociatedVisible));

        // The snapshot makes the deferred callback act on this exact collection even if
        // Directories is replaced before it runs. Visibility is cleared now and marked again later
        // on the UI queue at low priority.
        ObservableCollection<IDirectoryViewModel> directoriesSnapshot = Directories;
        foreach (IDirectoryViewModel item in directoriesSnapshot)
        {
            (item as DirectoryViewModel)?.ClearVisibleInTree();
        }

        DispatcherHelper.ForceBeginInvokeOnUi(() =>
        {
            foreach (IDirectoryViewModel item in directoriesSnapshot)
            {
                (item as DirectoryViewModel)?.MarkVisibleInTree();
            }
        }, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);

        // Initial selection is only restored when there are presentations.
        if (_allPresentations.Any())
        {
            _defaultDirectoryManager.InitManager(Directories.ToList(), _folders!.ToList());

            if (_defaultDirectoryManager.SelectedDirectory != null)
            {
                // The saved node may belong to an earlier tree, so a node with the same id is
                // looked up among the new top-level nodes. If none matches, the saved instance
                // itself is reused.
                string? savedId = _defaultDirectoryManager.SelectedDirectory.Directory.id;
                IDirectoryViewModel? refreshedDir =
                    Directories.FirstOrDefault(d => d.Directory.id == savedId)
                    ?? _defaultDirectoryManager.SelectedDirectory;

                DispatcherHelper.ForceBeginInvokeOnUi(() =>
                {
                    refreshedDir.IsSelected = true;
                    _defaultDirectoryManager.SelectedDirectory = refreshedDir;
                    SelectDirectory(refreshedDir);
                    OnInitialSelectionResolved?.Invoke();
                }, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
            }
            else
            {
                // With no saved selection, the manager's default directory is applied unless the
                // user has manually reset the selection. OnInitialSelectionResolved is only
                // invoked on a path that actually selects something.
                IDirectoryViewModel? defaultDir = _defaultDirectoryManager.GetDefaultDirectory();
                if (defaultDir != null && !_defaultDirectoryManager.IsManuallyReset)
                {
                    DispatcherHelper.ForceBeginInvokeOnUi(() =>
                    {
                        defaultDir.IsSelected = true;
                        SelectDirectory(defaultDir);
                        _defaultDirectoryManager.InitDefaultDirectory(defaultDir);
                        OnInitialSelectionResolved?.Invoke();
                    }, Microsoft.UI.Dispatching.DispatcherQueuePriority.Low);
                }
            }
        }
    }

    /// <summary>
    /// Incrementally updates the existing DirectoryViewModel tree: new folders
    /// are appended, removed folders are swept, and the Directories observable
    /// collection is synchronized with the remaining folders. Before the tree is first
    /// built, the call falls back to <see cref="InitDirectoryItems"/>.
    /// </summary>
    /// <param name="allPresentations">
    /// The complete list of all logical presentations.
    /// </param>
    public void RefreshPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> allPresentations)
    {
        // Before the first build there is nothing to update, so a full build runs instead.
        if (_allTopLevelCynoTec == null)
        {
            _allPresentations = allPresentations;
            InitDirectoryItems();
            return;
        }

        _allPresentations = allPresentations;
        // Clearing the cache makes the next Folders access re-query the database.
        _folders = null;

        // ToDictionary throws if two rows share an id or an id is null.
        Dictionary<string, directory__v> foldersById = Folders.ToDictionary(x => x.id);

        HashSet<string?>? currentTopLevelIds = Folders
            .Where(x => string.IsNullOrEmpty(x.parent_directory__v) &&
                        !(x.level__v > 1))
            .Select(x => x.id).ToHashSet();

        // Nodes that are still top-level take the freshly fetched row data in place, which keeps
        // their view model instances.
        foreach (DirectoryViewModel dvm in
                 _allTopLevelCynoTec!.Where(d => currentTopLevelIds.Contains(d.Directory.id)))
        {
            if (foldersById.TryGetValue(dvm.Directory.id!, out directory__v? updated))
            {
                dvm.UpdateDirectoryData(updated);
            }
        }

        // Top-level rows with no existing node get a new DirectoryViewModel appended to the full
        // list.
        HashSet<string?>? knownIds = _allTopLevelCynoTec.Select(d => d.Directory.id).ToHashSet();
        List<DirectoryViewModel>? newDvms = Folders
            .Where(x => string.IsNullOrEmpty(x.parent_directory__v) &&
                        x.level__v <= 1 &&
                        !knownIds.Contains(x.id))
            .Select(x => new DirectoryViewModel(x, _selectedDirectoryChanged,
                _presentations?.Select(y => y.Presentation))).ToList();
        _allTopLevelCynoTec.AddRange(newDvms);

        // Removes top-level folders that no longer exist. ToList copies the matches first, so
        // _allTopLevelCynoTec can be changed while looping.
        foreach (DirectoryViewModel dvm in _allTopLevelCynoTec.Where(d => !currentTopLevelIds.Contains(d.Directory.id))
                     .ToList())
        {
            _allTopLevelCynoTec.Remove(dvm);
            if (Directories.Contains(dvm))
            {
                Directories.Remove(dvm);
            }

            dvm.ClearVisibleInTreeRecursive();
        }

        // The unassociated node is rebuilt from fresh data, so its localized name is re-read from
        // the message service.
        _unassociatedDirVM!.UpdateDirectoryData(BuildUnassociatedDirectoryData());


        // Every node, including the unassociated one, receives the complete presentation list.
        List<LogicalPresentation> allPresList =
            _presentations?.Select(x => x.Presentation).ToList() ?? [];

        foreach (DirectoryViewModel dvm in _allTopLevelCynoTec)
            dvm.UpdatePresentations(allPresList);

        _unassociatedDirVM.UpdatePresentations(allPresList);

        // Directories is synchronized against every top-level node plus the unassociated node. The
        // callbacks mark nodes reported as added as visible in the tree and clear nodes reported
        // as removed, recursively.
        DirectoryTreeSync.SyncMembership(
            Directories,
            [.._allTopLevelCynoTec, _unassociatedDirVM],
            added => added.MarkVisibleInTree(),
            removed => removed.ClearVisibleInTreeRecursive());

        // The manager is re-initialized with the updated collection and the freshly fetched
        // folders.
        _defaultDirectoryManager.InitManager(Directories.ToList(), _folders!.ToList());
    }

    private directory__v BuildUnassociatedDirectoryData()
    {
        return new directory__v
        {
            id = FolderHierarchyUnassocFolderId,
            level__v = 1,
            name__v = _messageService.GetMessageText("UNASSOCIATED_PRESENTATIONS",
                MessageCatalogConstants.MSG_CAT_CLM, "Unassociated")
        };
    }

    private IDirectoryViewModel GetUnAssociatedDir()
    {
        return new DirectoryViewModel(BuildUnassociatedDirectoryData(),
            _selectedDirectoryChanged, _presentations.Select(x => x.Presentation));
    }

    /// <summary>
    /// A node is kept as the selection only if its IsSelected flag is already true, so passing a
    /// deselected node clears SelectedDirectory. Each top-level node then receives the surviving
    /// selection, or null, through UnSelect.
    /// </summary>
    public void SelectDirectory(IDirectoryViewModel? selectedItem)
    {
        if (selectedItem == null) return;
        SelectedDirectory = selectedItem.IsSelected ? selectedItem : null;
        foreach (IDirectoryViewModel vm in Directories)
            vm.UnSelect(SelectedDirectory);
    }

    /// <summary>
    /// Clears only the pending selection here; the manager's saved directory is left unchanged.
    /// </summary>
    public void Reset()
    {
        SelectedDirectory = null;

        // Directories is null until the first build, so there is nothing to collapse yet.
        if (Directories == null) return;

        foreach (IDirectoryViewModel vm in Directories)
        {
            vm.Collapse();
            vm.UnSelect(null);
        }
    }

    /// <summary>
    /// Commits the pending selection as the saved one. ResetSavedDirectory clears the saved
    /// selection and then the pending one.
    /// </summary>
    public void Apply()
    {
        _defaultDirectoryManager.SelectedDirectory = SelectedDirectory;
    }

    public void ResetSavedDirectory()
    {
        _defaultDirectoryManager.SelectedDirectory = null;
        Reset();
    }


    /// <summary>
    /// The pending selection wins over the saved one, and when neither has an id the filter is
    /// reset.
    /// </summary>
    public void LoadSavedDirectory()
    {
        string? selectedDirectoryId = string.Empty;
        if (SelectedDirectory != null)
        {
            selectedDirectoryId = SelectedDirectory.Directory.id;
        }
        else
        {
            selectedDirectoryId = _defaultDirectoryManager.SelectedDirectory?.Directory?.id;
        }

        if (string.IsNullOrEmpty(selectedDirectoryId))
        {
            Reset();
            return;
        }

        IDirectoryViewModel? directory;
        // Top-level nodes are checked first; only then is each subtree searched.
        directory = Directories.FirstOrDefault(d => d.Directory.id == selectedDirectoryId);
        if (directory != null)
        {
            directory.IsSelected = true;
        }
        else
        {
            foreach (IDirectoryViewModel vm in Directories)
            {
                // The search assumes SubDirectories is not null on every top-level node.
                List<IDirectoryViewModel> list =
                    vm.SubDirectories!.SelectNestedChildren(t => t.SubDirectories).ToList();
                directory = list.FirstOrDefault(d => d.Directory.id == selectedDirectoryId);
                if (directory != null)
                {
                    directory.IsSelected = true;
                    string? parentDirectoryId = directory.Directory?.parent_directory__v;
                    // The top-level node is added to the list so the ancestor walk can reach and
                    // expand it too. For example, for C under B under top-level A, C is selected,
                    // B and then A are expanded, and the walk stops at A's empty parent id.
                    list.Add(vm);
                    while (!string.IsNullOrEmpty(parentDirectoryId))
                    {
                        IDirectoryViewModel? parentDirectory =
                            list.FirstOrDefault(d => d.Directory.id == parentDirectoryId);
                        if (parentDirectory != null)
                        {
                            parentDirectory.IsExpanded = true;
                            parentDirectoryId = parentDirectory.Directory?.parent_directory__v;
                        }
                        else
                        {
                            parentDirectoryId = null;
                        }
                    }
                    // The search stops at the first subtree that contains the id.
                    break;
                }
            }
        }

        // If the id was not found, directory is null and SelectDirectory returns without changing
        // anything.
        SelectDirectory(directory);
    }
}
