/*
 * Drives the media library's filter panel. It builds filter groups (download status, then product
 * or custom fields) from the current presentations, keeps the label list and a directories view
 * model, and turns the selections into sets of presentation ids. Label, directory and filter-value
 * changes all go through ExecuteApplyFilters and applyFilters. That path snapshots the applied
 * label and filters into _savedLabel and _savedFilters, invokes OnApplyFilters so the host can
 * refilter, and closes the flyout. Rebuilt filter groups read their old selection back from that
 * snapshot, and the host then calls GetFilteredPresentations and UpdateFilterValueVisibility. Init
 * runs once, when SetPresentations first receives a non-empty list, and must come first because it
 * creates the filter fields view model and the status values.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Microsoft.UI.Xaml.Controls;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Infrastructure.Views;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.Services.Models;
using MelneDor.Common.Applications.Services.Utils;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.ViewModels;
using MelneDor.Common.Parameters;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CrmDesktop.Universal;
using MelneDor.Common.Applications.Models.Events;
using SeltaVo.Service;
using Metadata.SeltaVo.Metadata.VaultObject;
using NaturalSort.Extension;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Services.Messaging;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Infrastructure;
using SeltaVo.Settings;
using CommonServiceLocator;

namespace MelneDor.HostApp.Applications.ViewModels;

public class MediaLibraryFiltersViewModel : ReactiveObject, IMediaLibraryFiltersViewModel, IMediaLibraryFiltersViewModelCommon
{
    #region Private Fields

    private IMessageService _messageService;
    private IMetadataProvider _metadata;
    private readonly IFeatureFlags _featureFlags;
    private readonly IDataBaseService _dataBaseService;
    private readonly ISettingsService _settingsService;
    private readonly ILogWrapper _logWrapper;

    /// <summary>
    /// Exposed for binding; nothing in this class adds to or reads from it.
    /// </summary>
    public ObservableCollection<LabelSelectedVM> AddLabelsHelpers { get; } = [];
    /// <summary>
    /// Filter groups currently shown. InitFilters replaces this with a new collection on each
    /// rebuild, so the Filters property raises a property change instead of collection-change
    /// events.
    /// </summary>
    private ObservableCollection<IMediaLibraryFilterItem> _filters = [];
    private readonly IDefaultDirectoryManager _defaultDirectoryManager;
    /// <summary>
    /// Underlying label captured by applyFilters. InitLabelFilter reselects it by name after the
    /// label view models have been rebuilt.
    /// </summary>
    private ClmPresentationLabel _savedLabel;
    /// <summary>
    /// Copy of the filter item list taken at the last apply. getSavedFilterValue reads the selected
    /// values from these items when InitFilters builds new ones, so a selection survives a rebuild.
    /// It is null after resetFilters.
    /// </summary>
    private List<IMediaLibraryFilterItem> _savedFilters;
    /// <summary>
    /// Expanded flag per FilterKey, captured at the start of InitFilters and put back on the new
    /// items of the same key.
    /// </summary>
    private Dictionary<string, bool> _filterIsExpandedState = [];
    /// <summary>
    /// Set by SetPresentations. GetValidPresentationIds and getProductFilter enumerate it directly,
    /// so it has to be assigned before those run.
    /// </summary>
    private IEnumerable<IMediaLibraryClmPresentationViewModel> _presentations;
    private IClmFilterFieldsViewModel _clmFilterFieldsViewModel;
    /// <summary>
    /// Flyout passed to OpenFiltersPopup. closePopup hides it only when one has been given.
    /// </summary>
    private Flyout _filterPopup;
    /// <summary>
    /// Localized download-status names built in Init. Each name is both the display name and the
    /// value of a status filter value, and is matched against a presentation's StatusLabel.
    /// </summary>
    private List<string> _statusValues;
    private bool _isApplyFiltersButtonEnabled;
    private bool _iIsFiltersPopupOpen;
    private ILabelUtils _labelUtils;
    private ITortenexOptionsManager _tortenexOptionsManager;
    private bool _isEditLabelsPopupOpen;
    /// <summary>
    /// Label and directory names recorded when the popup opens and after each apply.
    /// isLabelOrDirUpdated compares the current selection against them to enable the apply button.
    /// </summary>
    private string _initialSelectedLabelName;
    private string _initialSelectedDirName;
    private bool _newLabelCreated;
    private readonly IEventAggregator _eventAggregator;
    /// <summary>
    /// Ensures GetPresentationsCustomFields is invoked only once per Init, unless InitFilters is
    /// forced.
    /// </summary>
    private bool _isPresentationCustomFieldsLoaded;
    protected IEnumerable<string> _validPresentationIds;
    private string _Label_Create_New_Label;
    private string _Label_Labels;
    private string _ResetLabel;
    private string _FiltersLabel;
    private string _ApplyLabel;
    private string __undefinedLabel;
    private string __statusLabel;
    private string _Label_Done;
    private string _Label_Edit;
    private string _label_EditLabels;
    private string _Label_Cancel;
    private string _Label_Save;
    private bool _isAddLabelsPopupOpen;
    /// <summary>
    /// Commands are created lazily and cached, so NotifyCanExecuteChanged reaches the same instance
    /// the UI is bound to.
    /// </summary>
    private CommunityToolkit.Mvvm.Input.RelayCommand _cancelEditCommand;
    private CommunityToolkit.Mvvm.Input.RelayCommand _saveEditCommand;
    private CommunityToolkit.Mvvm.Input.RelayCommand _editLabelsCmd;
    #endregion Private Fields

    #region Internal Properties

    public IClmFilterFieldsViewModel ClmFilterFieldsViewModel => _clmFilterFieldsViewModel;

    public string Label_Create_New_Label
    {
        get => _Label_Create_New_Label;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Create_New_Label, value);
    }

    public string Label_Labels
    {
        get => _Label_Labels;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Labels, value);
    }

    public string ResetLabel
    {
        get => _ResetLabel;
        set => this.RaiseAndSetIfChangedTS(ref _ResetLabel, value);
    }

    public string FiltersLabel
    {
        get => _FiltersLabel;
        set => this.RaiseAndSetIfChangedTS(ref _FiltersLabel, value);
    }

    public string ApplyLabel
    {
        get => _ApplyLabel;
        set => this.RaiseAndSetIfChangedTS(ref _ApplyLabel, value);
    }

    /// <summary>
    /// Localized text for a missing value. It is the display name of the product filter's undefined
    /// entry and is passed to the filter fields view model.
    /// </summary>
    public string _undefinedLabel
    {
        get => __undefinedLabel;
        set => this.RaiseAndSetIfChangedTS(ref __undefinedLabel, value);
    }

    /// <summary>
    /// Localized name of the download status group. getSavedFilterValue finds the saved status
    /// group by this name, so a change of language between applies breaks that match.
    /// </summary>
    public string _statusLabel
    {
        get => __statusLabel;
        set => this.RaiseAndSetIfChangedTS(ref __statusLabel, value);
    }

    public string Label_Done
    {
        get => _Label_Done;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Done, value);
    }

    public string Label_Edit
    {
        get => _Label_Edit;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Edit, value);
    }

    public string Label_EditLabels
    {
        get => _label_EditLabels;
        set => this.RaiseAndSetIfChangedTS(ref _label_EditLabels, value);
    }

    public string Label_Cancel
    {
        get => _Label_Cancel;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Cancel, value);
    }

    public string Label_Save
    {
        get => _Label_Save;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Save, value);
    }

    /// <summary>
    /// True when any filter value or date filter is active, or when a label or directory is
    /// selected.
    /// </summary>
    public bool IsFiltersApplied => IsDataFiltersApplied || SelectedLabel != null || SelectedDirectory != null;

    public bool IsDataFiltersApplied
    {
        get
        {
            // A group counts when it is a date item with its date filter applied or when any of
            // its values is selected. For example, status with "Downloaded" checked makes this
            // true. A null Filters collection gives false.
            return Filters?.Any(x => (x as MediaLibraryDateFilterItem)?.IsDateFilterApplied == true || x.FilterValues.Any(y => y.IsSelected)) == true;
        }
    }

    public bool IsFiltersPopupOpen
    {
        get
        {
            return _iIsFiltersPopupOpen;
        }
        set
        {
            this.RaiseAndSetIfChangedTS(ref _iIsFiltersPopupOpen, value);
        }
    }

    public bool IsApplyFiltersButtonEnabled
    {
        get => _isApplyFiltersButtonEnabled;
        // Set only by this class: false when the popup opens, then recomputed by label and
        // directory changes and forced true by a filter value change.
        private set => this.RaiseAndSetIfChangedTS(ref _isApplyFiltersButtonEnabled, value);
    }

    public bool IsAddLabelsPopupOpen
    {
        get => _isAddLabelsPopupOpen;
        set => this.RaiseAndSetIfChangedTS(ref _isAddLabelsPopupOpen, value);
    }

    public bool IsFiltersPanelVisible
    {
        get => _isFiltersPanelVisible;
        set => this.RaiseAndSetIfChangedTS(ref _isFiltersPanelVisible, value);
    }

    public bool IsLabelsEnabled
    {
        get => _isLabelsEnabled;
        set => this.RaiseAndSetIfChangedTS(ref _isLabelsEnabled, value);
    }

    /// <summary>
    /// Read from the default directory manager on each access. When it is true, status and product
    /// values are built only while a label or directory is selected.
    /// </summary>
    public bool IsHideClmThumbnailsEnabled => _defaultDirectoryManager.IsHideClmThumbnailsEnabled();

    /// <summary>
    /// Host callbacks. OnApplyFilters is expected to refilter using GetFilteredPresentations, and
    /// GetPresentationsCustomFields to load custom field data before filter fields are initialized.
    /// </summary>
    public ApplyFiltersDelegate OnApplyFilters { get; set; }
    public GetPresentationsCustomFieldsDelegate GetPresentationsCustomFields { get; set; }
    public Action OpenCreateLabelPopup { get; set; }
    public ObservableCollection<IMediaLibraryFilterItem> Filters => _filters;
    bool _isFiltersPanelVisible = true;
    bool _isLabelsEnabled = true;
    public BatchObservableCollection<VmClmLabelFilter> Labels { get; } = [];
    /// <summary>
    /// A new command is returned on every read. It has no CanExecute, and each execution applies
    /// the current selection immediately.
    /// </summary>
    public ICommand ApplyFiltersButtonCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteApplyFilters);
    public CommunityToolkit.Mvvm.Input.RelayCommand CancelEditCommand => _cancelEditCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(CancelLabelEdit);
    /// <summary>
    /// Enabled through CanSaveEditLabels. UpdateCanSave and the edit popup setter raise
    /// notifications so the button state is re-evaluated.
    /// </summary>
    public CommunityToolkit.Mvvm.Input.RelayCommand SaveEditCommand => _saveEditCommand ??= new CommunityToolkit.Mvvm.Input.RelayCommand(SaveLabelEdit, CanSaveEditLabels);
    public ICommand ResetFiltersButtonCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(resetFilters);
    public ICommand ToggleFilterPanelCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(
            () =>
            {
                IsFiltersPanelVisible = !IsFiltersPanelVisible;
            });

    public ICommand EditLabelsCmd => _editLabelsCmd ??= new CommunityToolkit.Mvvm.Input.RelayCommand(openLabelsEditPopup);
    public ICommand CreateNewLabelCommand => new CommunityToolkit.Mvvm.Input.RelayCommand(showCreateNewLabelPopup);

    public bool IsEditLabelsPopupOpen
    {
        get => _isEditLabelsPopupOpen;
        set
        {
            this.RaiseAndSetIfChangedTS(ref _isEditLabelsPopupOpen, value);
            // Re-announces the command when the edit popup opens or closes, so bound controls
            // refresh its enabled state.
            this.RaisePropertyChanged(nameof(SaveEditCommand));
        }
    }
    /// <summary>
    /// Prefers the directory name over the label name, matching the precedence used in
    /// GetFilteredPresentations. It is an empty string when neither is selected.
    /// </summary>
    public string SelectedLabelName
    {
        get
        {
            var labelName = string.Empty;
            if (SelectedDirectory != null)
            {
                labelName = SelectedDirectory.Name;
            }
            else if (SelectedLabel != null)
            {
                labelName = SelectedLabel.Name;
            }
            return labelName;
        }
    }

    public bool IsInitialized { get; set; }

    private IDirectoriesFilterViewModel _directoryVM;
    public IDirectoriesFilterViewModel DirectoryVM
    {
        get => _directoryVM;
        set => this.RaiseAndSetIfChangedTS(ref _directoryVM, value);
    }

    /// <summary>
    /// Derived from the IsSelected flags rather than stored. The selection handlers keep at most
    /// one label selected, and this returns the first.
    /// </summary>
    public VmClmLabelFilter SelectedLabel => Labels?.FirstOrDefault(x => x.IsSelected);
    public IDirectoryViewModel SelectedDirectory => DirectoryVM?.SelectedDirectory;

    public string EditLabel_ToolTip => _messageService.GetMessageText("EDIT_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Edit Labels");
    public string AddLabel_ToolTip => _messageService.GetMessageText(MessageCatalogConstants.MSG_ADD_LABEL, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels");

    #region Delegates

    public delegate void ApplyFiltersDelegate();

    public enum FilterType
    {
        Labels = 0,
        Directories = 1,
    }

    public delegate void OpenEditLabelPopupDelegate(bool isCreateNew, string labelName);

    public delegate void GetPresentationsCustomFieldsDelegate();

    #endregion

    #endregion


    #region Constructor
    /// <summary>
    /// Stores the services and subscribes to message catalog updates and label creation. Filters,
    /// labels and directories are not built here; that waits for Init.
    /// </summary>
    public MediaLibraryFiltersViewModel(IMessageService messageService, IMetadataProvider metadata, IFeatureFlags featureFlags, IDataBaseService dataBaseService, ISettingsService settingsService, ILogWrapper logWrapper, ILabelUtils labelUtils, ITortenexOptionsManager tortenexOptionsManager, IDefaultDirectoryManager defaultDirectoryManager, IEventAggregator eventAggregator)
    {
        _messageService = messageService;
        _metadata = metadata;
        _featureFlags = featureFlags;
        _dataBaseService = dataBaseService;
        _settingsService = settingsService;
        _logWrapper = logWrapper;
        _labelUtils = labelUtils;
        _tortenexOptionsManager = tortenexOptionsManager;
        _defaultDirectoryManager = defaultDirectoryManager;
        _eventAggregator = eventAggregator;

        // WhenAnyValue emits the current count on subscribe, so the localized texts are set at
        // construction as well as on every later catalog update. The updates are marshalled to the
        // UI thread.
        _messageService.WhenAnyValue(x => x.MessageUpdateCount).ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ => { UpdateLabelText(); });

        if (eventAggregator != null)
        {
            // When a label is created elsewhere, the flag is set and the save command is
            // re-announced so the edit popup's state refreshes.
            eventAggregator.GetEvent<LabelCreatedEvent>()?.Subscribe(_ =>
            {
                _newLabelCreated = true;
                this.RaisePropertyChanged(nameof(SaveEditCommand));
            });
        }
    }
    #endregion

    #region MediaLibrary Filter functions

    /// <summary>
    /// Order matters. The filter fields view model and status values must exist before InitFilters
    /// uses them. InitDirectories ends with applyFilters, which snapshots the label selection
    /// restored by InitLabels.
    /// </summary>
    public void Init()
    {
        IsInitialized = true;
        // Cleared so that the first InitFilters after a re-init asks the host for custom fields
        // again.
        _isPresentationCustomFieldsLoaded = false;
        _clmFilterFieldsViewModel = new ClmFilterFieldsViewModel(_metadata, _featureFlags, _dataBaseService, _settingsService, _logWrapper, _messageService);
        _statusValues = [
            _messageService.GetMessageText("PRESENTATION_DOWNLOADED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Downloaded"),
            _messageService.GetMessageText("INCORRECT_CONTENT_STRUCTURE_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Incorrect file structure"),
            _messageService.GetMessageText("CONTENT_DOWNLOAD_ERROR_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Content download error"),
            _messageService.GetMessageText("PRESENTATION_DOWNLOAD_REQUIRED_ENGAGE", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Download Required"),
            ];
        InitLabels();
        InitDirectories();
        InitFilters();
    }

    /// <summary>
    /// Initialization happens only the first time a non-empty list arrives. Later calls just swap
    /// the list used by the next rebuild.
    /// </summary>
    public void SetPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations)
    {
        _presentations = presentations;
        if (_presentations?.Any() == true && !IsInitialized)
        {
            Init();
        }
    }

    public void RefreshLabelsAndDirectories()
    {
        InitLabels();
        InitDirectories();
    }

    /// <summary>
    /// Reloads the saved directory, label and filter selections so the popup shows the last applied
    /// state rather than unapplied changes. With a null flyout the state is refreshed but the popup
    /// is not marked open.
    /// </summary>
    public void OpenFiltersPopup(Flyout flyout)
    {
        IsApplyFiltersButtonEnabled = false;
        IsEditLabelsPopupOpen = false;
        InitDirectoryFilters();
        InitLabelFilter();
        InitFilters();
        if (flyout != null)
        {
            _filterPopup = flyout;
            IsFiltersPopupOpen = true;
        }
    }

    /// <summary>
    /// Clears every label selection, then reselects the saved label by exact name if it still
    /// exists. It then records the initial names that isLabelOrDirUpdated compares against.
    /// </summary>
    private void InitLabelFilter()
    {
        InitLabels();
        foreach (var label in Labels)
        {
            label.IsSelected = false;
        }
        if (_savedLabel != null)
        {
            var selectedLabel = Labels.FirstOrDefault(x => x.Name.Equals(_savedLabel.Name));
            if (selectedLabel != null)
            {
                selectedLabel.IsSelected = true;
            }
        }
        _initialSelectedLabelName = SelectedLabel?.Name;
        _initialSelectedDirName = DirectoryVM?.SelectedDirectory?.Name;
        this.RaisePropertyChanged(nameof(IsFiltersApplied));
        this.RaisePropertyChanged(nameof(SelectedLabelName));
    }

    /// <summary>
    /// Builds a fresh VmClmLabelFilter for each stored label, with presentation ids limited to the
    /// current presentations. When the store returns null, the list ends up empty.
    /// </summary>
    public void InitLabels()
    {
        var labels = new List<VmClmLabelFilter>();

        if (_labelUtils.GetAllPresentationLabels() != null)
        {
            var validPresIds = GetValidPresentationIds();
            foreach (var label in _labelUtils.GetAllPresentationLabels())
            {
                AddLabel(labels, validPresIds, label);
            }
            // SelectedLabel still reads the old Labels collection here, because PopulateLabels has
            // not yet run. This is how the current selection is carried over by name onto the new
            // objects.
            if (SelectedLabel != null)
            {
                var selectedLabel = labels.FirstOrDefault(x => x?.Name == SelectedLabel.Name);
                if (selectedLabel != null)
                {
                    selectedLabel.IsSelected = true;
                }
            }
        }

        PopulateLabels(labels);
    }

    private void PopulateLabels(List<VmClmLabelFilter> labels)
    {
        // Natural ordering in the current culture, so "Label 2" sorts before "Label 10".
        Labels.Reset(labels?.OrderBy(l => l.Name, StringComparer.CurrentCulture.WithNaturalSort()).ToList());
    }

    /// <summary>
    /// Unions each presentation's Id and MobileId, so label membership recorded under either form
    /// is counted.
    /// </summary>
    private HashSet<string> GetValidPresentationIds()
    {
        return _presentations.Select(x => x.Presentation.Id)
            .Union(_presentations.Select(x => x.Presentation.MobileId)).ToHashSet();
    }

    /// <summary>
    /// Wires the label's edit, delete-mode, selection and edit-name callbacks back into this view
    /// model.
    /// </summary>
    private void AddLabel(List<VmClmLabelFilter> labels, HashSet<string> validPresIds, ClmPresentationLabel label)
    {
        labels.Add(new VmClmLabelFilter(label,
            showEditLabelPopup,
            updateActiveDeleteMode,
            selectedLabelChanged,
            UpdateCanSave,
            validPresIds,
            _messageService));
    }

    /// <summary>
    /// Returns false if a label with exactly this name (case-sensitive) is already listed.
    /// Otherwise it appends to a copy and re-sorts through PopulateLabels. If the store already has
    /// a label of that name, that object is used so its presentations carry over.
    /// </summary>
    public bool AddNewLabel(string newLabelName)
    {
        if (Labels.Any(x => x.Name == newLabelName))
            return false;

        var labelsCopy = Labels.ToList();
        var newLabel = new ClmPresentationLabel(newLabelName);
        var existingLabel = _labelUtils.GetAllPresentationLabels().FirstOrDefault(x => x.Name == newLabelName);
        if (existingLabel != null)
            newLabel = existingLabel;


        AddLabel(labelsCopy, GetValidPresentationIds(), newLabel);
        PopulateLabels(labelsCopy);

        return true;
    }

    /// <summary>
    /// Refreshes each label's count against the ids that passed the current filters.
    /// </summary>
    public void UpdateLabelCounts(HashSet<string> filteredPresentationIds)
    {
        foreach (var label in Labels)
        {
            label.UpdatePresentationCount(filteredPresentationIds);
        }
    }
    /// <summary>
    /// The filtered sequence is materialized once and then shared by the recursive walk over every
    /// directory tree. It returns early when there are no directories.
    /// </summary>
    public void UpdateDirectoryCounts(IEnumerable<LogicalPresentation> filteredPresentations)
    {
        if (_directoryVM?.Directories == null || !_directoryVM.Directories.Any())
        {
            return;
        }

        var filteredPresentationList = filteredPresentations.ToList();

        foreach (var directory in _directoryVM.Directories)
        {
            UpdateDirectoryAndSubdirectoryCounts(directory, filteredPresentationList);
        }
    }

    /// <summary>
    /// Depth-first walk that updates a directory and then each of its subdirectories. Null entries
    /// are skipped.
    /// </summary>
    private static void UpdateDirectoryAndSubdirectoryCounts(IDirectoryViewModel directory, IReadOnlyList<LogicalPresentation> filteredPresentations)
    {
        if (directory == null)
        {
            return;
        }

        directory.UpdatePresentationCount(filteredPresentations);

        if (directory.SubDirectories?.Any() == true)
        {
            foreach (var subDirectory in directory.SubDirectories)
            {
                UpdateDirectoryAndSubdirectoryCounts(subDirectory, filteredPresentations);
            }
        }
    }

    /// <summary>
    /// Called by label view models when an edit name changes, so CanSaveEditLabels is re-run.
    /// </summary>
    private void UpdateCanSave()
    {
        this.RaisePropertyChanged(nameof(SaveEditCommand));
        SaveEditCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Resets the default directory first. It creates the directories view model only once, with
    /// OnInitialSelectionResolved set to applyFilters for when its initial selection is resolved.
    /// Later calls refresh it with the current presentations.
    /// </summary>
    public void InitDirectories()
    {
        _defaultDirectoryManager.ResetDefaultDirectory();

        if (DirectoryVM == null)
        {
            DirectoryVM = new DirectoriesFilterViewModel(
                _dataBaseService,
                _metadata,
                _messageService,
                _tortenexOptionsManager,
                _settingsService,
                _defaultDirectoryManager,
                _presentations,
                selectedDirectoryChanged)
            {
                OnInitialSelectionResolved = applyFilters
            };

            DirectoryVM.InitDirectoryItems();
        }
        else
        {
            DirectoryVM.RefreshPresentations(_presentations);
        }

        // Applies on every call, so the host refilters after both the first creation and each
        // refresh.
        applyFilters();
    }

    /// <summary>
    /// Restores the saved directory into the view model and announces the derived properties that
    /// depend on it. It does nothing before InitDirectories has run.
    /// </summary>
    public void InitDirectoryFilters()
    {
        if (DirectoryVM != null)
        {
            DirectoryVM.LoadSavedDirectory();

            this.RaisePropertyChanged(nameof(IsFiltersApplied));
            this.RaisePropertyChanged(nameof(SelectedLabelName));
        }
    }

    /// <summary>
    /// Keeps delete mode on at most the named label, turning it off for every other label.
    /// </summary>
    private void updateActiveDeleteMode(string selectedLabel)
    {
        foreach (var label in Labels)
        {
            if (!selectedLabel.Equals(label.Name))
            {
                label.IsDeleteMode = false;                
            }
        }
    }

    /// <summary>
    /// Removes the label from the list and from the store, then applies again. If that label was
    /// selected, _savedLabel becomes null and the host refilters without it.
    /// </summary>
    protected void deleteLabel(string labelName)
    {
        if(string.IsNullOrEmpty(labelName))
        {
            return;
        }

        var labelFilter = this.Labels.FirstOrDefault(x => x.Name.Equals(labelName));
        if (labelFilter != null)
        {
            this.Labels.Remove(labelFilter);
            _labelUtils.DeleteLabel(labelName);

            applyFilters();
        }
    }

    /// <summary>
    /// Label selection is exclusive with directories and other labels. The directory selection is
    /// reset, the other labels are cleared, and the choice is applied at once.
    /// </summary>
    private void selectedLabelChanged(ClmPresentationLabel selectedLabel)
    {
        DirectoryVM?.Reset();

        foreach (var label in Labels?.Where(x => !x.Name.Equals(selectedLabel.Name)))
        {
            label.IsSelected = false;
        }

        IsApplyFiltersButtonEnabled = isLabelOrDirUpdated();
        this.RaisePropertyChanged(nameof(SelectedLabelName));
        ExecuteApplyFilters();
    }

    /// <summary>
    /// The mirror of selectedLabelChanged: it clears every label, selects the directory and applies
    /// immediately.
    /// </summary>
    private void selectedDirectoryChanged(IDirectoryViewModel selectedItem)
    {
        if (Labels != null)
        {
            foreach (var label in Labels)
            {
                label.IsSelected = false;
            }
            this.RaisePropertyChanged(nameof(SelectedLabelName));
        }

        DirectoryVM.SelectDirectory(selectedItem);
        IsApplyFiltersButtonEnabled = isLabelOrDirUpdated();
        this.RaisePropertyChanged(nameof(SelectedLabelName));
        ExecuteApplyFilters();
    }

    /// <summary>
    /// A null name counts as an empty string. For example, with initial label "A" and no label now,
    /// "" against "A" differs, so this returns true.
    /// </summary>
    private bool isLabelOrDirUpdated()
    {
        return string.Compare(SelectedLabel?.Name ?? string.Empty, (_initialSelectedLabelName ?? string.Empty)) != 0 ||
                        string.Compare(SelectedDirectory?.Name ?? string.Empty, (_initialSelectedDirName ?? string.Empty)) != 0;
    }

    /// <summary>
    /// The directory Apply runs first so SelectedDirectory reflects the applied state before the
    /// snapshot. The popup is then closed on the UI thread, and the initial names are updated so
    /// the apply button starts disabled for the next change.
    /// </summary>
    private void applyFilters()
    {
        _directoryVM?.Apply();

        _savedLabel = SelectedLabel?.Label;
        if (_filters != null)
        {
            // A shallow copy: later rebuilds of _filters leave this list unchanged, but the items
            // and their selected values are shared.
            _savedFilters = [.. _filters];
        }

        OnApplyFilters?.Invoke();

        DispatcherHelper.CheckBeginInvokeOnUi(() =>
        {
            closePopup();            
        });

        _initialSelectedDirName = SelectedDirectory?.Name ?? string.Empty;
        _initialSelectedLabelName = SelectedLabel?.Name ?? string.Empty;

        this.RaisePropertyChanged(nameof(IsFiltersApplied));
    }

    /// <summary>
    /// Tells the default directory manager whether the user has left no directory selected, before
    /// the common apply. _directoryVM must already exist.
    /// </summary>
    private void ExecuteApplyFilters()
    {
        _defaultDirectoryManager.IsManuallyReset = _directoryVM.SelectedDirectory == null;

        applyFilters();
    }

    /// <summary>
    /// Each parked filter keeps the values selected at parking time, because resetFilters calls
    /// Reset on those items and would otherwise lose them.
    /// </summary>
    private List<(IMediaLibraryFilterItem filter, List<MediaLibraryFilterValue> selectedValues)> _filtersOnHold;
    private ClmPresentationLabel _labelOnHold;
    private IDirectoryViewModel _directoryOnHold;
    private bool _hasFiltersOnHold;

    /// <summary>
    /// Parks the applied filters (with the values selected in them), the label and the directory,
    /// then clears them as the reset button does, so a find-presentation mode starts unfiltered.
    /// </summary>
    public void ResetAppliedFiltersOnHold()
    {
        // Selected values are copied into lists before resetFilters resets them. A filter whose
        // FilterValues is null is parked with an empty list.
        _filtersOnHold = _savedFilters?.Select(f => (f, f.FilterValues?.Where(v => v.IsSelected).ToList() ?? [])).ToList();
        _labelOnHold = _savedLabel;
        _directoryOnHold = DirectoryVM?.SelectedDirectory;
        // Marks that something is parked, so ResetOriginalAppliedFilters knows to restore; it
        // clears the mark itself.
        _hasFiltersOnHold = true;
        resetFilters();
    }

    /// <summary>
    /// Applies again what ResetAppliedFiltersOnHold parked: the values are selected again and the
    /// filters rebuilt from them (getSavedFilterValue), the label and directory are selected again,
    /// and the presentations filtered. Without anything parked nothing changes.
    /// </summary>
    public void ResetOriginalAppliedFilters()
    {
        if (!_hasFiltersOnHold)
        {
            return;
        }
        // Cleared first so that a second call without a new park returns at once.
        _hasFiltersOnHold = false;

        if (_filtersOnHold != null)
        {
            // The parked values are reselected on their original item objects. Those items then
            // become _savedFilters, so InitFilters picks the selection up through
            // getSavedFilterValue.
            foreach (var (_, selectedValues) in _filtersOnHold)
            {
                foreach (var value in selectedValues)
                {
                    value.IsSelected = true;
                }
            }
            _savedFilters = _filtersOnHold.Select(x => x.filter).ToList();
        }
        _savedLabel = _labelOnHold;

        // InitFilters rebuilds the groups from the restored snapshot, and InitLabelFilter
        // reselects _savedLabel. The directory is selected and applied after both.
        InitFilters();
        InitLabelFilter();
        if (_directoryOnHold != null && DirectoryVM != null)
        {
            DirectoryVM.SelectDirectory(_directoryOnHold);
            DirectoryVM.Apply();
        }

        _filtersOnHold = null;
        _labelOnHold = null;
        _directoryOnHold = null;

        // The host is notified directly rather than through applyFilters, so the popup is not
        // closed and the snapshots are not retaken.
        OnApplyFilters?.Invoke();
        this.RaisePropertyChanged(nameof(IsFiltersApplied));
        this.RaisePropertyChanged(nameof(SelectedLabelName));
    }

    /// <summary>
    /// Resets and drops every saved filter, clears label selection and the saved directory, and
    /// marks the default directory as manually reset. It then notifies the host and closes the
    /// popup. DirectoryVM must exist.
    /// </summary>
    private void resetFilters()
    {
        if (_savedFilters != null)
        {
            foreach (var filter in _savedFilters)
            {
                filter.Reset();
            }
            _savedFilters.Clear();
            _savedFilters = null;
        }

        _savedLabel = null;
        if (Labels != null)
        {
            foreach (var label in Labels)
            {
                label.IsSelected = false;
            }
        }

        DirectoryVM.ResetSavedDirectory();
        _defaultDirectoryManager.IsManuallyReset = true;
        OnApplyFilters?.Invoke();

        closePopup();

        this.RaisePropertyChanged(nameof(IsFiltersApplied));
        this.RaisePropertyChanged(nameof(SelectedLabelName));
    }

    /// <summary>
    /// Does nothing while labels are disabled. Otherwise it clears the new-label flag and opens the
    /// edit popup.
    /// </summary>
    private void openLabelsEditPopup()
    {
        if (!IsLabelsEnabled)
            return;
        _newLabelCreated = false;
        IsEditLabelsPopupOpen = true;
    }

    private void showCreateNewLabelPopup()
    {
        if (!IsLabelsEnabled)
            return;

        showEditLabelPopup(true, null);
    }

    /// <summary>
    /// Both parameters are ignored. It asks the host to open its create-label popup and closes the
    /// filter flyout.
    /// </summary>
    private void showEditLabelPopup(bool isCreateNew, string labelName)
    {
        if (!IsLabelsEnabled)
            return;
        OpenCreateLabelPopup?.Invoke();
        closePopup();
    }

    /// <summary>
    /// IsFiltersPopupOpen is reset only when a flyout is known; otherwise the flag is left as is.
    /// </summary>
    private void closePopup()
    {
        if (_filterPopup != null)
        {
            _filterPopup.Hide();
            IsFiltersPopupOpen = false;
        }
    }

    /// <summary>
    /// Rebuilds the groups into a new collection. With filter fields enabled the order is status
    /// first, then the field items. Otherwise it is product (when available), then status. Before
    /// Init the collection stays empty, and without presentations no groups are added and Filters
    /// is not re-announced.
    /// </summary>
    public void InitFilters(bool forceFetchCustomFields = false)
    {
        // FilterKey values must be distinct, or ToDictionary throws. Items with a null key are not
        // remembered.
        _filterIsExpandedState = _filters.Where(x => x.FilterKey != null).ToDictionary(x => x.FilterKey, x => x.IsExpanded);
        _filters = [];
        if (_clmFilterFieldsViewModel != null)
        {
            if (_clmFilterFieldsViewModel.IsFilterFieldsEnabled && (!_isPresentationCustomFieldsLoaded || forceFetchCustomFields))
            {
                GetPresentationsCustomFields?.Invoke();
                _isPresentationCustomFieldsLoaded = true;
            }
            // The callbacks let the field items apply on change, restore saved selection and reuse
            // the product filter builder.
            _clmFilterFieldsViewModel.InitFilterFields(_presentations, filterValueUpdated,
                _undefinedLabel, getSavedFilterValue, getProductFilter);
            if (_presentations != null)
            {
                if (_clmFilterFieldsViewModel.IsFilterFieldsEnabled)
                {
                    _filters.Add(getDownloadStatusFilter());

                    foreach (var filter in _clmFilterFieldsViewModel.FilterFieldItems)
                    {
                        _filters.Add(filter);
                    }
                }
                else
                {
                    var productFilter = getProductFilter();
                    if (productFilter != null)
                    {
                        _filters.Add(productFilter);
                    }
                    _filters.Add(getDownloadStatusFilter());
                }

                foreach (var filter in _filters)
                {
                    // Put back the expanded flag remembered for the same key, so a rebuild doesn't
                    // collapse groups the user opened.
                    if (filter.FilterName != null && _filterIsExpandedState.ContainsKey(filter.FilterKey))
                    {
                        filter.IsExpanded = _filterIsExpandedState[filter.FilterKey];
                    }
                }

                this.RaisePropertyChanged(nameof(Filters));
            }
        }
    }


    /// <summary>
    /// Refreshes the localized texts so the group name is set, then builds one value per status.
    /// Each value's selection is restored from the saved group of the same name.
    /// </summary>
    private MediaLibraryFilterItem getDownloadStatusFilter()
    {
        UpdateLabelText();

        var statusFilter = new MediaLibraryFilterItem(_messageService)
        {
            FilterName = _statusLabel,
            OnFilterValuesUpdated = filterValueUpdated
        };

        if (_statusLabel != null && _filterIsExpandedState.ContainsKey(statusFilter.FilterKey))
        {
            statusFilter.IsExpanded = _filterIsExpandedState[statusFilter.FilterKey];
        }

        var filterValues = new List<MediaLibraryFilterValue>();

        // With hidden thumbnails and no label or directory selected, the group is created with no
        // values.
        if (!_defaultDirectoryManager.IsHideClmThumbnailsEnabled() || SelectedLabel != null || SelectedDirectory != null)
        {
            foreach (var statusValue in _statusValues)
            {
                filterValues.Add(new MediaLibraryFilterValue(statusValue, statusValue, getSavedFilterValue(statusFilter.FilterName, statusValue), false));
            }
        }

        // Values are sorted by their localized name.
        statusFilter.FilterValues = [.. filterValues.OrderBy(x => x.Name)];
        return statusFilter;
    }

    /// <summary>
    /// Returns null when no presentation has a product or no product label is configured. Values
    /// are product names, taken from GetProductNames in document-model mode or by splitting Product
    /// on ", " otherwise. They are distinct and ordered, and an undefined entry goes last.
    /// </summary>
    private MediaLibraryFilterItem getProductFilter()
    {
            bool isClmDirectoryEnable = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
            List<IMediaLibraryClmPresentationViewModel> presentations = _presentations.ToList();

           bool hasEmptyProducts = presentations.Any(x => string.IsNullOrEmpty(x.Product));
        if (presentations.Where(x => !string.IsNullOrEmpty(x.Product)).Select(x => x.Product).Any())
        {
            string productFilterName = ServiceLocator.Current.GetInstance<IClmConfigService>().ProductLabel;
            if (!string.IsNullOrEmpty(productFilterName))
            {
                var productFilter = new MediaLibraryFilterItem(_messageService)
                {
                    FilterName = productFilterName,
                    FilterFieldApiName = "product__v",
                    OnFilterValuesUpdated = filterValueUpdated
                };

                var productFilterValues = new ObservableCollection<MediaLibraryFilterValue>();
                if (!_defaultDirectoryManager.IsHideClmThumbnailsEnabled() || SelectedLabel != null || SelectedDirectory != null)
                {       
                    // For example, Products "A, B" and "B" yield the values A and B.
                    foreach (var productValue in (isClmDirectoryEnable
                            ? presentations.SelectMany(x => x.Presentation.GetProductNames()).Where(n => !string.IsNullOrEmpty(n))
                            : presentations.Where(x => !string.IsNullOrEmpty(x.Product)).SelectMany(x => x.Product!.Split(", "))).Distinct().OrderBy(x => x))
                    {
                        productFilterValues.Add(new MediaLibraryFilterValue(productValue, productValue, getSavedFilterValue(productFilter.FilterName, productValue), false));
                    }
                    productFilterValues.OrderBy(x => x.Name);

                    if (hasEmptyProducts)
                    {                     
                        // The undefined entry has a null value and IsUndefined set. Its saved
                        // state is matched by the localized undefined text as its name.
                        productFilterValues.Add(new MediaLibraryFilterValue(_undefinedLabel, null, getSavedFilterValue(productFilter.FilterName, _undefinedLabel), true));
                    }
                }
                
                productFilter.FilterValues = new ObservableCollection<MediaLibraryFilterValue>(productFilterValues);

                return productFilter;
            }
        }
        return null;
    }

    /// <summary>
    /// Any value toggle enables the button and applies immediately.
    /// </summary>
    private void filterValueUpdated()
    {
        IsApplyFiltersButtonEnabled = true;
        ExecuteApplyFilters();
    }

    /// <summary>
    /// Finds the saved group by name, then the value by name. An empty value name looks up the
    /// undefined entry. It returns false when nothing is saved or nothing matches.
    /// </summary>
    private bool getSavedFilterValue(string filterName, string filterNameValue)
    {
        if (_savedFilters == null || _savedFilters.Count() == 0)
        {
            return false;
        }

        var savedFilter = _savedFilters.FirstOrDefault(x => x.FilterName.Equals(filterName));
        if (savedFilter != null)
        {
            var value = (string.IsNullOrEmpty(filterNameValue)) ? savedFilter.FilterValues.FirstOrDefault(x => x.IsUndefined) : savedFilter.FilterValues.FirstOrDefault(x => x.Name.Equals(filterNameValue));
            return value?.IsSelected ?? false;
        }
        return false;
    }

    /// <summary>
    /// Works on a copy because deleteLabel removes from Labels and InitLabels replaces its
    /// contents. Renames are written only when names differ ignoring case, so a change of case
    /// alone is not saved. The edit completion is published afterwards.
    /// </summary>
    private void SaveLabelEdit()
    {
        foreach (var label in Labels.ToList())
        {
            if (label.IsDeleted)
            {
                deleteLabel(label.Name);
            }

            if (!string.Equals(label.EditName, label.Name, StringComparison.OrdinalIgnoreCase))
            {
                _labelUtils.RenameLabelInDB(label.Name, label.EditName);

                // While images and videos are being duplicated (Directories filter is enabled), the label renames and deletion performed are not updated in the UI.
                // We update here to avoid manual refresh of the page.
                InitLabels();
            }
        }

        IsEditLabelsPopupOpen = false;
        _eventAggregator.GetEvent<AddLabelsCompletedEvent>()
            .Publish(new AddLabelsCompletedEventParams
            {
                SaveOccurred = true,
                SaveMode = SaveMode.Edit
            });
    }

    /// <summary>
    /// Rules: no label may have an EditName that IsNothing reports. Changed names must be unique
    /// ignoring case and must not match any current name. At least one rename or deletion must
    /// exist. For example, with labels A and B, renaming A to "b" gives ["B"], which hits the
    /// current "B", so saving is refused.
    /// </summary>
    public bool CanSaveEditLabels()
    {
        if (Labels.Any(x => x.EditName.IsNothing()))
        {
            return false;
        }
        var modifiedLabelNames = Labels.Where(x => string.Compare(x.Name, x.EditName, StringComparison.OrdinalIgnoreCase) != 0)
                                    .Select(x => x.EditName).Select(x => x.ToUpper()).ToList();

        if (modifiedLabelNames.Count != modifiedLabelNames.Distinct().Count())
        {
            return false;
        }

        var allLabelNames = Labels.Select(x => x.Name).Select(x => x.ToUpper()).ToList();

        if (modifiedLabelNames.Intersect(allLabelNames).Any())
        {
            return false;
        }

        if (Labels.Any(x => string.Compare(x.Name, x.EditName, StringComparison.OrdinalIgnoreCase) != 0 || x.IsDeleted))
        {
            // Also refuses an empty edit name on any label that isn't marked deleted.
            return Labels.All(x => !string.IsNullOrEmpty(x.EditName) || x.IsDeleted);
        }

        return false;
    }

    /// <summary>
    /// Restores each edit name from its stored label and clears deletion marks, then closes the
    /// popup without saving.
    /// </summary>
    private void CancelLabelEdit()
    {
        foreach (var label in Labels)
        {
            label.EditName = label.Label.Name;
            label.IsDeleted = false;
        }

        IsEditLabelsPopupOpen = false;
    }

    #endregion

    public IDirectoriesFilterViewModel GetDirectoryVM()
    {
        return DirectoryVM;
    }

    /// <summary>
    /// Returns the filter-value ids combined with the directory or label set, the filter-value ids
    /// alone for the UI, and the presentations matching filter values (all of them when none match
    /// or none are selected). For example, values matching {1,2,3} with label {2,4} give {2},
    /// {1,2,3}, and presentations 1 to 3.
    /// </summary>
    public (List<string> filteredIds, List<string> uiFilteredIds, List<IMediaLibraryClmPresentationViewModel> presentations) GetFilteredPresentations(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations)
    {
        var filteredPresentations = new List<IMediaLibraryClmPresentationViewModel>();
        var filteredIds = GetFilteredPresentationIds(presentations);

        if (filteredIds != null && filteredIds.Any())
        {
            var tempFiltered = presentations.Where(x => filteredIds.Contains(x.PresId));
            filteredPresentations.AddRange(tempFiltered);
        }
        else
        {
            // With no id or an empty result, the list of presentations falls back to all of them.
            filteredIds = [];
            filteredPresentations.AddRange(presentations);
        }
        var uiFilteredIds = new List<string>(filteredIds);
        if (SelectedDirectory != null)
        {
            CombineIds(ref filteredIds,
                new HashSet<string>(SelectedDirectory.FilteredPresIds));
        }
        else if (SelectedLabel != null)
        {
            CombineIds(ref filteredIds, new HashSet<string>(SelectedLabel.Label.Presentations));
        }
        return (filteredIds.ToList(), uiFilteredIds, filteredPresentations);
    }

    /// <summary>
    /// Intersects when any data filter is active and otherwise replaces the set. With no filter
    /// values selected, a label holding {2,4} gives exactly {2,4}.
    /// </summary>
    private void CombineIds(ref HashSet<string> toSet, HashSet<string> fromSet)
    {
        if (fromSet == null)
        {
            return;
        }

        if (Filters?.Any(x =>  x is MediaLibraryDateFilterItem { IsDateFilterApplied: true } || x.FilterValues.Any(y => y.IsSelected)  ) == true)
        {
            toSet.IntersectWith(fromSet);
        }
        else
        {
            toSet = fromSet;
        }
    }
    // filterItemToSkip - if filter is OR then skip for segregated lookup counts
    private HashSet<string> GetFilteredPresentationIds(IEnumerable<IMediaLibraryClmPresentationViewModel> presentations, IMediaLibraryFilterItem filterItemToSkip = null)
    {
        var selectedFilterItems = Filters?.Where(x => x is MediaLibraryDateFilterItem { IsDateFilterApplied: true } || x.FilterValues.Any(y => y.IsSelected));
        if (selectedFilterItems != null && selectedFilterItems.Any())
        {
            HashSet<string> filteredIds = null;

            foreach (var filter in selectedFilterItems)
            {
                if (filter != filterItemToSkip)
                {
                    var selectedFilters = new HashSet<string>();

                    // Product values are matched against Product split on ", ". When the undefined
                    // entry is checked, presentations with an empty Product are also included.
                    if ("product__v".Equals(filter.FilterFieldApiName))
                    {
                        var selectedItems = filter.FilterValues.Where(x => x.IsSelected);

                        if (selectedItems.Count() > 0)
                        {
                            var selectedProducts = selectedItems.Where(x => !x.IsUndefined).Select(x => x.Name);
                            if (selectedItems.Any(x => x.IsUndefined))
                            {
                                selectedFilters.UnionWith(presentations.Where(x => string.IsNullOrEmpty(x.Product) || x.Product.Split(", ").Any(selectedProducts.Contains)).Select(x => x.PresId).Distinct());
                            }
                            else
                            {
                                selectedFilters.UnionWith(presentations.Where(x => x.Product.Split(", ").Any(selectedProducts.Contains)).Select(x => x.PresId).Distinct());
                            }
                        }
                    }
                    else
                    {
                        var selectedItems = filter.FilterValues.Where(x => x.IsSelected);

                        bool isExistingDateFilter = filter is MediaLibraryDateFilterItem { IsDateFilterApplied: true };

                        if (selectedItems.Count() > 0 || isExistingDateFilter)
                        {
                            IEnumerable<string> presIds = new List<string>();
                            var selectedValues = selectedItems.Select(x => x.Value);
                            // A group without a field API name is the status group here, so
                            // matching uses each presentation's StatusLabel.
                            if (filter.FilterFieldApiName == null)
                            {
                                presIds = presentations.Where(x => selectedValues.Contains(x.StatusLabel))
                                    .Distinct().Select(x => x.PresId);

                            }
                            else if (filter.FieldDefn?.Type == FieldType.String || filter.FieldDefn?.Type == FieldType.Picklist)
                            {
                                var selectedIdsManual = new HashSet<string>();

                                //handles strings concatenating more than one value in a filter field - re pt_type__c
                                foreach (var presentation in presentations)
                                {
                                    var value = (string)presentation.Presentation.GetValue(filter.FilterFieldApiName);

                                    if (string.IsNullOrEmpty(value) && selectedItems.Any(x => x.IsUndefined))
                                    {
                                        selectedIdsManual.Add(presentation.PresId);
                                        continue;
                                    }

                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        var combinedValues = value.Split(";");

                                        if (selectedValues.Where(x => x != null).Intersect(combinedValues).Any())
                                        {
                                            selectedIdsManual.Add(presentation.PresId);
                                        }

                                    }
                                }

                                presIds = selectedIdsManual.ToList();
                            }

                            else
                            {
                                // Other field types compare the raw field value against the
                                // selected values by equality.
                                presIds = presentations.Where(x => selectedValues.Contains(x.Presentation.GetValue(filter.FilterFieldApiName)))
                                    .Distinct().Select(x => x.PresId);
                            }

                            selectedFilters.UnionWith(presIds);
                        }
                        else
                        {
                            continue;
                        }
                    }

                    // The first group's set seeds the result and each later group narrows it.
                    if (filteredIds == null)
                    {
                        filteredIds = selectedFilters;
                    }
                    else
                    {
                        filteredIds.IntersectWith(selectedFilters);
                    }
                }
            }

           
            return filteredIds;
        }

        return null;
    }

    /// <summary>
    /// For each group, finds the presentations that pass every other group, collects the values
    /// they hold, and hides values not among them unless already selected. A group whose values are
    /// all hidden shows its no-results state.
    /// </summary>
    public void UpdateFilterValueVisibility(List<IMediaLibraryClmPresentationViewModel> validPresentations)
    {
        //copies the data set for the working filters manipulation
        List<IMediaLibraryClmPresentationViewModel> validPresentationsClone = [.. validPresentations];

        foreach (var currentFilterItem in Filters)
        {
            //gets the presentations matching all other filters, leaving out the current one
            var filteredIds = GetFilteredPresentationIds(validPresentationsClone, currentFilterItem);

            if (filteredIds == null)
                filteredIds = validPresentationsClone.Select(x => x.PresId).ToHashSet();

            var filteredPresentations = validPresentationsClone.Where(x => filteredIds.Contains(x.PresId));

            // isProductFilter is true for a group with no field API name, which is the status
            // group, so its values come from StatusLabel.
            bool isProductFilter = string.IsNullOrWhiteSpace(currentFilterItem.FilterFieldApiName);
            bool isProductFilterFieldApi = "product__v".Equals(currentFilterItem.FilterFieldApiName);
            bool isClmDirectoryEnable = ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();


            HashSet<object> selectedValues;

            var filterValues = isProductFilter ? filteredPresentations.Select(x => x.StatusLabel) : (isProductFilterFieldApi ? (isClmDirectoryEnable ? filteredPresentations.SelectMany(x => x.Presentation.GetProductNames().Any(n => !string.IsNullOrEmpty(n)) ? x.Presentation.GetProductNames().Where(n => !string.IsNullOrEmpty(n)) : [string.Empty]) : filteredPresentations.SelectMany(x => string.IsNullOrEmpty(x.Product) ? [string.Empty] : x.Product.Split(", "))) : filteredPresentations.Select(x => x.Presentation.GetValue(currentFilterItem.FilterFieldApiName)));

            selectedValues = filterValues.Distinct().ToHashSet();
            // An empty product stands for a presentation without one. Adding null keeps the
            // undefined entry, whose value is null, visible.
            if (isProductFilterFieldApi && selectedValues.Contains(string.Empty))
            {
                selectedValues.Add(null);
            }
            else if (currentFilterItem.FieldDefn?.Type == FieldType.String || currentFilterItem.FieldDefn?.Type == FieldType.Picklist)
            {
                // Text values are split on ";" as in GetFilteredPresentationIds. Null or empty
                // values are collapsed to null so the undefined entry stays visible.
                var hasNulls = selectedValues.Contains(null);
                var hasEmptyStrings = selectedValues.Contains(string.Empty);
                selectedValues = selectedValues.Where(x => x != null).SelectMany(x => x.ToString().Split(";")).ToHashSet<object>();
                if (hasNulls || hasEmptyStrings) selectedValues.Add(null);
            }

            foreach (var filterValue in currentFilterItem.FilterValues)
            {
                filterValue.IsVisible = filterValue.IsSelected || selectedValues.Contains(filterValue.Value);
            }

            currentFilterItem.IsShowingNoResults = currentFilterItem.FilterValues.All(x => !x.IsVisible);
        }
    }

    #region Localization

    /// <summary>
    /// Reloads every localized text from the message service, with an English fallback for each. It
    /// runs on catalog updates and before each status group is built.
    /// </summary>
    void UpdateLabelText()
    {
        Label_Create_New_Label = _messageService.GetMessageText("CLM_CREATE_NEW_LABEL", MessageCatalogConstants.MSG_CAT_CLM, "Create New Label");
        Label_Labels = _messageService.GetMessageText("CLM_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Labels");
        ResetLabel = _messageService.GetMessageText("RESET", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Reset");
        FiltersLabel = _messageService.GetMessageText("CLM_FILTERS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Filters");
        ApplyLabel = _messageService.GetMessageText("APPLY", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Apply");
        _undefinedLabel = _messageService.GetMessageText("UNDEFINED", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Undefined");
        _statusLabel = _messageService.GetMessageText("DOWNLOAD_STATUS", MessageCatalogConstants.MSG_CAT_REMOTE_MEETING, "Download Status");
        Label_Done = _messageService.GetMessageText("DONE", MessageCatalogConstants.MSG_CAT_COMMON, "Done");
        Label_Edit = _messageService.GetMessageText("Edit", MessageCatalogConstants.MSG_CAT_COMMON, "Edit");
        Label_EditLabels = _messageService.GetMessageText("EDIT_LABELS", MessageCatalogConstants.MSG_CAT_CLM, "Edit Labels");
        Label_Cancel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        Label_Save = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
    }

    #endregion
}
