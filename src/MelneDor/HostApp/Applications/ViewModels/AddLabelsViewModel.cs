/*
 * Drives a dialog that adds labels to, and removes them from, one or more presentations at once.
 * The constructor subscribes UpdateLabelText to the message service's MessageUpdateCount and then
 * calls update(). update() rebuilds two lists: SelectedLabels, the labels attached to any of the
 * presentations plus their directory entries, and MyLabels, the known labels not yet attached to
 * every presentation. Selecting, removing or adding a label applies the change to each
 * presentation through ILabelUtils, then rebuilds both lists and enables Save. Save writes the
 * changes per presentation along with the names removed; Cancel clears the label cache instead.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using MelneDor.Common.Applications.Infrastructure;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Utils;
using MelneDor.Common.Wrappers;
using SeltaVo.Settings;

namespace MelneDor.HostApp.Applications.ViewModels;

public class AddLabelsViewModel : ReactiveObject, IAddLabelsViewModel
{
    private readonly ILogWrapper _logger;
    public delegate void CloseDelegate();
    public delegate void UpdateScrollButtonsDelegate();
    public delegate void SelectLabelDelegate(VMClmLabelItem item);
    public delegate void RemoveLabelDelegate(VMClmLabelItem item);

    /// <summary>
    /// The presentations being edited; every label change is applied to each of them in turn.
    /// </summary>
    private readonly List<MediaLibraryClmPresentationViewModel> _presCynoTec;

    private readonly IMessageService _messageService;
    private string _newLabelValue;
    private bool _isNewLabelButtonEnabled;
    /// <summary>
    /// Loaded from ILabelUtils on the first update() call only and reused afterwards.
    /// </summary>
    private List<ClmPresentationLabel> _allMyLabels;
    private ILabelUtils _labelUtils;
    private CloseDelegate _closeDelegate;

    public UpdateScrollButtonsDelegate UpdateScrollButtons { get; set; }
    public string Label_Cancel
    {
        get => _Label_Cancel;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Cancel, value);
    }

    public string Label_AddLabels
    {
        get => _Label_AddLabels;
        set => this.RaiseAndSetIfChangedTS(ref _Label_AddLabels, value);
    }

    public string Label_Save
    {
        get => _Label_Save;
        set => this.RaiseAndSetIfChangedTS(ref _Label_Save, value);
    }
    public string Label_NewLabel
    {
        get => _Label_NewLabel;
        set => this.RaiseAndSetIfChangedTS(ref _Label_NewLabel, value);
    }
    public string Label_MyLabels
    {
        get => _Label_MyLabels;
        set => this.RaiseAndSetIfChangedTS(ref _Label_MyLabels, value);
    }
    public string Label_LabelName
    {
        get => _Label_LabelName;
        set => this.RaiseAndSetIfChangedTS(ref _Label_LabelName, value);
    }
    public string Label_AddNewLabel
    {
        get => _Label_AddNewLabel;
        set => this.RaiseAndSetIfChangedTS(ref _Label_AddNewLabel, value);
    }

    /// <summary>
    /// Each read builds a new RelayCommand, so the same holds for AddLabelCommand and SaveCommand.
    /// </summary>
    public RelayCommand CancelCmd
    {
        get { return new RelayCommand(cancel); }
    }

    public RelayCommand AddLabelCommand
    {
        get { return new RelayCommand(addLabel); }
    }

    public RelayCommand SaveCommand
    {
        get { return new RelayCommand(save); }
    }

    /// <summary>
    /// Typing here filters MyLabels through updateMyLabels. The add button is enabled only for
    /// non-empty text whose name matches no label in MyLabels or SelectedLabels, ignoring case:
    /// with "urgent" already listed, typing "Urgent" leaves it disabled.
    /// </summary>
    public string NewLabelValue
    {
        get => _newLabelValue;
        set
        {
            _newLabelValue = value;
            this.RaisePropertyChanged(nameof(NewLabelValue));
            this.RaisePropertyChanged(nameof(AddNewLabelButtonText));
            updateMyLabels();
            IsNewLabelButtonEnabled = !string.IsNullOrEmpty(_newLabelValue) &&
                                      !MyLabels.Concat(SelectedLabels).Any(x =>
                                          string.Compare(x.Name, _newLabelValue,
                                              StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }

    public ObservableCollection<VMClmLabelItem> MyLabels
    {
        get => _myLabels;
        set
        {
            _myLabels = value;
            this.RaisePropertyChanged(nameof(MyLabels));
        }
    }

    public bool IsNewLabelButtonEnabled
    {
        get => _isNewLabelButtonEnabled;
        set
        {
            _isNewLabelButtonEnabled = value;
            this.RaisePropertyChanged(nameof(IsNewLabelButtonEnabled));
        }
    }

    /// <summary>
    /// Label_AddNewLabel serves as a format string, so its "{0}" receives the typed text, or an
    /// empty string when none is typed.
    /// </summary>
    public string AddNewLabelButtonText
    {
        get
        {
            return string.Format(Label_AddNewLabel, NewLabelValue ?? string.Empty);
        }
    }

    public bool IsSaveEnabled
    {
        get => _isSaveEnabled;
        private set
        {
            _isSaveEnabled = value;
            this.RaisePropertyChanged(nameof(IsSaveEnabled));
        }
    }
    
    public ObservableCollection<VMClmLabelItem> SelectedLabels
    {
        get => _selectedLabels;
        set
        {
            _selectedLabels = value;
            this.RaisePropertyChanged(nameof(SelectedLabels));
        }
    }
    /// <summary>
    /// Directory-enabled presentations contribute directory items, taking each distinct directory
    /// id once with the first directory seen for that id. Two presentations in directory 7 and one
    /// in directory 9 therefore yield two entries.
    /// </summary>
    bool IsDirectoryEnabledForPres => _presCynoTec.Any(t => t.IsDirectoryEnabledForPres);
    protected List<directory__v> PresentationDirectories =>
        _presCynoTec
            .Where(t => t.IsDirectoryEnabledForPres)
            .Select(t => t.PresentationDirectory)
            .GroupBy(p => p.id)
            .Select(grp => grp.FirstOrDefault())
            .ToList();

    private readonly List<string> _removedLabels = new List<string>();
    private ObservableCollection<VMClmLabelItem> _myLabels;
    private bool _isSaveEnabled;
    private ObservableCollection<VMClmLabelItem> _selectedLabels;
    private string _Label_Cancel;
    private string _Label_AddLabels;
    private string _Label_Save;
    private string _Label_NewLabel;
    private string _Label_MyLabels;
    private string _Label_LabelName;
    private string _Label_AddNewLabel;
    public AddLabelsViewModel(List<MediaLibraryClmPresentationViewModel> pres, ILabelUtils labelUtils,
        IMessageService messageService, CloseDelegate closeDelegate, ILogWrapper logger)
    {
        _presCynoTec = pres;
        _labelUtils = labelUtils;
        _messageService = messageService;
        _closeDelegate = closeDelegate;
        _logger = logger;
        _messageService.WhenAnyValue(x => x.MessageUpdateCount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                UpdateLabelText();
            });

        update();
    }

    /// <summary>
    /// Removed names are discarded and the dialog closes without saving them. Any exception is
    /// logged and not rethrown.
    /// </summary>
    void cancel()
    {
        try
        {
            _labelUtils.ClearCache();
            _removedLabels.Clear();
            _closeDelegate?.Invoke();
        }
        catch (Exception e)
        {
            _logger.Error(e);
        }
    }

    /// <summary>
    /// The full removed-name list goes with every presentation's save. Because it is a List, a name
    /// removed twice appears twice.
    /// </summary>
    void save()
    {
        foreach (var p in _presCynoTec)
        {
            _labelUtils.SavePresentationLabelChangesInDB(p.PresId, _removedLabels);
        }

        _removedLabels.Clear();
        _closeDelegate?.Invoke();
    }

    /// <summary>
    /// The button state is checked again alongside IsNewLabelValid, so the command does nothing for
    /// empty or duplicate text. The label is created first and then attached to each presentation.
    /// Clearing the text goes through the NewLabelValue setter, which re-filters MyLabels and
    /// disables the button before update() rebuilds everything.
    /// </summary>
    void addLabel()
    {
        if (IsNewLabelButtonEnabled && _labelUtils.IsNewLabelValid(NewLabelValue))
        {
            _labelUtils.AddLabel(NewLabelValue);
            foreach (var p in _presCynoTec)
            {
                _labelUtils.AddLabelToPresentation(NewLabelValue, p.PresId);
            }
            
            clearNewLabel();
            update();
            enableSave();
        }
    }

    void enableSave()
    {
        IsSaveEnabled = true;
    }

    void clearNewLabel()
    {
        NewLabelValue = null;
    }

    /// <summary>
    /// Unites the labels of all presentations in a HashSet, so a label shared by several
    /// presentations is listed once as far as the label type's equality allows.
    /// </summary>
    HashSet<ClmPresentationLabel> GetAllSelectedLabels()
    {
        var output = new HashSet<ClmPresentationLabel>();
        foreach (var p in _presCynoTec)
        {
            var labels = _labelUtils.GetPresentationLabels(p.PresId, p.Presentation?.MobileId);
            foreach (var label in labels)
            {
                output.Add(label);
            }
        }

        return output;
    }

    /// <summary>
    /// A cached label qualifies when its Presentations list lacks the id of at least one
    /// presentation. A label already on all of them is excluded, because it is fully selected.
    /// </summary>
    HashSet<ClmPresentationLabel> GetAllMyLabels()
    {
        var output = new HashSet<ClmPresentationLabel>();
        foreach (var pres in _presCynoTec)
        {
            foreach (var label in _allMyLabels.Where(x => !x.Presentations.Any(y => pres.PresId.Equals(y))))
            {
                output.Add(label);
            }
        }

        return output;
    }

    /// <summary>
    /// Both collections are replaced with new instances rather than edited in place, and
    /// UpdateScrollButtons runs afterwards so the view can measure the new content.
    /// </summary>
    void update()
    {
        if (_allMyLabels == null)
        {
            _allMyLabels = new List<ClmPresentationLabel>();
            var allLabels = _labelUtils.GetAllPresentationLabels();

            foreach (var label in allLabels)
            {
                _allMyLabels.Add(label);
            }
        }

        var updatedSelectedLabels = new List<VMClmLabelItem>();
        var selectedLabels = GetAllSelectedLabels();

        foreach (var label in selectedLabels)
        {
            updatedSelectedLabels.Add(new VMClmLabelItem(label, IsLabelPartialShared(label), _logger,
                selectLabel, removeLabel));
        }

        // Only the labels are sorted; directory items are appended after this, so they always
        // follow the sorted labels.
        updatedSelectedLabels = updatedSelectedLabels.OrderBy(x => x.Name).ToList();
        if (IsDirectoryEnabledForPres)
        {
            var directories = PresentationDirectories;
            if (directories?.Count > 0)
            {
                foreach (var directory in PresentationDirectories)
                {
                    updatedSelectedLabels.Add(new VMClmDirectoryLabelItem(directory, IsDirectoryPartialShared(directory)));
                }
            }
        }
        List<VMClmLabelItem> updatedMyLabels = new List<VMClmLabelItem>();
        var myLabels = GetAllMyLabels().OrderBy(x => x.Name);

        foreach (var label in myLabels)
        {
            updatedMyLabels.Add(new VMClmLabelItem(label, IsLabelPartialShared(label), _logger, selectLabel,
                removeLabel));
        }

        MyLabels = new ObservableCollection<VMClmLabelItem>(updatedMyLabels);
        SelectedLabels = new ObservableCollection<VMClmLabelItem>(updatedSelectedLabels);

        UpdateScrollButtons?.Invoke();
    }

    /// <summary>
    /// Exact, case-sensitive name comparison. A presentation whose label list comes back null is
    /// skipped rather than counted as missing the label.
    /// </summary>
    private bool IsLabelPartialShared(ClmPresentationLabel label)
    {
        foreach (var pres in _presCynoTec)
        {
            var presentations = _labelUtils.GetPresentationLabels(pres.PresId, pres.Presentation?.MobileId);
            if (presentations?.Any(t => t.Name == label.Name) == false)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A presentation with no directory also counts as differing, so the directory is marked
    /// partial unless every presentation has that same id.
    /// </summary>
    private bool IsDirectoryPartialShared(directory__v directory)
    {
        if (_presCynoTec.Any(t => t.PresentationDirectory?.id != directory.id))
        {
            return true;
        }
        return false;
    }

    public void NewLabelValueUpdated()
    {
        this.RaisePropertyChanged(nameof(AddNewLabelButtonText));
    }

    /// <summary>
    /// Passed into each VMClmLabelItem as its select callback. The label is attached to every
    /// presentation, including ones that already have it.
    /// </summary>
    private void selectLabel(VMClmLabelItem label)
    {

        foreach (var pres in _presCynoTec)
        {
            _labelUtils.AddLabelToPresentation(label.Name, pres.PresId);
        }

        update();
        updateMyLabels();
        enableSave();
    }

    /// <summary>
    /// The name is also recorded in _removedLabels so that save() can hand it to
    /// SavePresentationLabelChangesInDB.
    /// </summary>
    private void removeLabel(VMClmLabelItem label)
    {

        foreach (var pres in _presCynoTec)
        {
            _labelUtils.RemoveLabelFromPresentation(label.Name, pres.PresId);
        }
        _removedLabels.Add(label.Name);

        update();
        updateMyLabels();
        enableSave();
    }

    /// <summary>
    /// Relies on MyLabels having been built by update(). Items that do not match the typed text are
    /// dropped through Update and IsValidToShow.
    /// </summary>
    void updateMyLabels()
    {
        var myLabels = GetAllMyLabels().OrderBy(x => x.Name);

        List<VMClmLabelItem> list = new List<VMClmLabelItem>();
        foreach (var label in myLabels)
        {
            var item = new VMClmLabelItem(label, IsLabelPartialShared(label), _logger, selectLabel,
                removeLabel);
            item.Update(NewLabelValue);
            if (item.IsValidToShow)
            {
                list.Add(item);
            }
        }

        // Narrowing the filter is done in place when the new list is smaller and all its names are
        // already shown. For example, [A,B,C] filtered to [A,C] just removes B. Any other change
        // replaces the whole collection.
        if (MyLabels.Count() > list.Count && list.All(x => MyLabels.Any(y => y.Name == x.Name)))
        {
            // The loop walks backwards so that RemoveAt does not shift items that have not yet
            // been checked. Surviving items are refreshed with the current text.
            for (var i = MyLabels.Count() - 1; i >= 0; i--)
            {
                if (!list.Select(x => x.Name).Contains(MyLabels[i].Name))
                {
                    MyLabels.RemoveAt(i);
                }
                else
                {
                    MyLabels[i].Update(NewLabelValue);
                }
            }
        }
        else
        {
            MyLabels = new ObservableCollection<VMClmLabelItem>(list);
        }
    }

    private void UpdateLabelText() {
        Label_Cancel = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        Label_Save = _messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
        Label_NewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_NEW_LABEL, MessageCatalogConstants.MSG_CAT_CLM, "New Label");
        Label_MyLabels = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_MY_LABELS, MessageCatalogConstants.MSG_CAT_CLM, "My Labels");
        Label_LabelName = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_LABEL_NAME, MessageCatalogConstants.MSG_CAT_CLM, "Label Name");
        Label_AddNewLabel = _messageService.GetMessageText(MessageCatalogConstants.MSG_CLM_ADD_NEW_LABEL,
            MessageCatalogConstants.MSG_CAT_CLM, "Add new label \"{0}\"");
        // A single presentation whose Id is in mobile-id format gets the generic title; otherwise
        // its name goes into the title. Several presentations show their count, for example "Add
        // Labels to 3 Items". With none, Label_AddLabels keeps its previous value.
        if (_presCynoTec?.Count == 1) 
        {
            var id = _presCynoTec?.FirstOrDefault()?.Presentation.Id;
         
            if (_labelUtils.IsMobileIdFormat(id))
            {
                Label_AddLabels = _messageService.GetMessageText(MessageCatalogConstants.MSG_ADD_LABEL, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels");
            }
            else
            {
                var labelText = _messageService.GetMessageText(MessageCatalogConstants.MSG_ADD_LABELS_TO_SINGLE, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels to \"{0}\"");
                Label_AddLabels = string.Format(labelText, _presCynoTec?.FirstOrDefault()?.Presentation.Name);
            }
        } 
        else if (_presCynoTec?.Count > 1)
        {
            var labelText = _messageService.GetMessageText(MessageCatalogConstants.MSG_ADD_LABELS_TO_MANY, MessageCatalogConstants.MSG_CAT_CLM, "Add Labels to {0} Items");
        Label_AddLabels = string.Format(labelText, _presCynoTec?.Count);
        }
    }
}
