/*
 * Drives the account profiling sheet screen: it holds every loaded row and exposes a filtered,
 * sorted view of them as ProfilingRows. InitInstance takes the sheet model and its template from
 * the init parameters, loads all rows once, subscribes to their error changes and builds the first
 * view. After that, each change to the applied search, the picklist filters, the edited-only flag
 * or the sort rebuilds the view through RefreshProfilingRows. Change and error totals always cover
 * all rows, not just the visible ones.
 */
using System.ComponentModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.Interfaces;
using ServiceLocator = CommonServiceLocator.ServiceLocator;

namespace SeltaVo.ViewModel.AccountProfiling;

public class VMProfilingSheet: VMBase
{
    // Only start filtering if the user has submitted at least this many characters
    private const int MinimumSearchLength = 1;
    
    /// <summary>
    /// With no attribute and ascending set, RefreshProfilingRows sorts by FormattedName from A to
    /// Z.
    /// </summary>
    private SortInfo _sortInfo = new(null, true);
    private readonly Dictionary<string, HashSet<TortenexPicklistEntry>> _filters = new();
    
    public string Title => _vmProfilingTemplate?.Name!;
    public IEnumerable<VMProfilingRow> ChangedRows => _allProfilingRows?.Where(row => row.HasChanged) ?? [];
    public bool HasErrors => _allProfilingRows?.Any(row => row.HasErrors) ?? false;
    /// <summary>
    /// Counts field errors, not rows: two rows with two failing fields each give "4".
    /// </summary>
    public string ErrorMessage =>
        CoreMessageManager.FormatProfilingErrorMessage((_allProfilingRows?.Sum(row => row.Errors.Count()) 
            ?? 0).ToString());
    public string EmptyListMessage => CoreMessageManager.NoAccountsDisplayMessage + " - " + CoreMessageManager.TryAdjustFiltersMessage;

    private List<VMProfilingRow>? _profilingRows;
    public List<VMProfilingRow>? ProfilingRows
    {
        get => _profilingRows;
        set
        {
            // Compared by reference; each refresh assigns a fresh list from ToList, so every
            // refresh notifies.
            if (!ReferenceEquals(value, _profilingRows))
            {
                _profilingRows = value;
                RaisePropertyChanged(nameof(ProfilingRows));
            }
        }
    }

    public SortInfo SortInfo
    {
        get => _sortInfo;
        set
        {
            // Record struct equality compares Attribute and IsAscending, so choosing the same
            // column and direction again does nothing.
            if (_sortInfo != value)
            {
                _sortInfo = value;
                RefreshProfilingRows();
            }
        }
    }
    
    private bool _onlyShowEdited;
    public bool OnlyShowEdited
    {
        get => _onlyShowEdited;
        set
        {
            if (_onlyShowEdited != value)
            {
                _onlyShowEdited = value;
                RaisePropertyChanged(nameof(OnlyShowEdited));
                RefreshProfilingRows();
            }
        }
    }
    
    public string OnlyShowEditedMessage { get; private set; } = MessageManager.getMessageCatalogWithDefault(
        "only_show_edited__v",
        MessageCatalogConstants.MSG_CAT_CORE2,
        "Only Show Edited",
        []);
    
    public string SearchWatermark { get; private set; } = MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_COMMON_SEARCH,
        MessageCatalogConstants.MSG_CAT_COMMON,
        "Search");
    
    public string? _searchText;
    /// <summary>
    /// SearchText keeps the raw text for binding, while _appliedSearchText holds the trimmed text
    /// the rows are filtered by. Example: typing " abc " applies "abc" and refreshes. Changing it
    /// to "abc  " trims to the already applied "abc", so there is no refresh. Clearing it to ""
    /// falls below MinimumSearchLength and takes the clearing branch.
    /// </summary>
    public string? SearchText
    {
        get => _searchText;
        set
        {
            // Ignore duplicate requests to search the same string.
            if (_searchText == value)
            {
                return;
            }
            
            _searchText = value;
            RaisePropertyChanged(nameof(SearchText));
            string? newSearchText = _searchText?.Trim();
            
            // Reject searching for the same thing twice in a row
            if (newSearchText == _appliedSearchText)
            {
                return;
            }
            
            // When it comes back empty, it always means "clear the filters"
            if (newSearchText?.Length is null or < MinimumSearchLength) 
            {
                if (_appliedSearchText.IsSomething(true))
                {
                    _appliedSearchText = string.Empty;
                    RefreshProfilingRows();
                }
                
                return;
            }
            
            _appliedSearchText = newSearchText;
            RefreshProfilingRows();
        }
    }
    
    public string _appliedSearchText = string.Empty;

    public VMProfilingSheet()
    {
        SObjectName = "profiling_sheet__v";
    }

    public void SaveModel()
    {
        DataSvc.Save(Model);
        ServiceLocator.Current.GetInstance<IAutoSyncTrigger>().TriggerAutoSend();
    }
    
    /// <summary>
    /// Entries come from the first loaded row's field for the attribute, so that row's choices are
    /// offered for every row. A null attribute or no rows gives an empty sequence.
    /// </summary>
    public IEnumerable<VMProfilingPicklistEntry> GetPicklistEntries(MProfilingAttribute attribute)
    {
        if (attribute is null)
        {
            return [];
        }
        
        VMProfilingRow? firstRow = _allProfilingRows.FirstOrDefault();
        
        if (firstRow == null)
        {
            return [];
        }
        
        return firstRow.Fields[attribute.id!]?.PicklistEntries ?? [];
    }

    public bool HasAnyFilter => _filters.Any();

    /// <summary>
    /// An empty selection removes the filter and refreshes only if one existed. A non-empty
    /// selection refreshes only when it is new or unequal under SetEquals, so the same entries in
    /// another order do nothing.
    /// </summary>
    public void SetFilter(string attributeId, HashSet<TortenexPicklistEntry> entries)
    {
        if (!entries.Any())
        {
            if (_filters.Remove(attributeId))
            {
                RaisePropertyChanged(nameof(HasAnyFilter));
                RefreshProfilingRows();
            }
        }
        else if (!_filters.ContainsKey(attributeId) || !entries.SetEquals(_filters[attributeId]))
        {
            _filters[attributeId] = entries;
            RaisePropertyChanged(nameof(HasAnyFilter));
            RefreshProfilingRows();
        }
    }

    public void ClearAllFilters()
    {
        if (_filters.Any())
        {
            _filters.Clear();
            RaisePropertyChanged(nameof(HasAnyFilter));
            RefreshProfilingRows();
        }
    }

    public HashSet<TortenexPicklistEntry> GetFilter(string attributeId)
    {
        return _filters.TryGetValue(attributeId, out var entries) ? entries : [];
    }

    /// <summary>
    /// Boxed numbers of different types can't be compared through CompareTo; an int against a
    /// double throws ArgumentException. Converting all numbers to decimal lets 3 and 2.5 sort as
    /// 2.5, 3. Other values are used only if they are comparable, and are null otherwise.
    /// </summary>
    private static IComparable? NormalizeForSort(object? value)
    {
        return value switch
        {
            int or long or float or double or decimal => Convert.ToDecimal(value),
            _ => value as IComparable
        };
    }

    private void RefreshProfilingRows()
    {
        // The repository supplies the ids of accounts matching the applied text. A row stays only
        // if its Id is among them and, when OnlyShowEdited is on, it reports HasChanged.
        HashSet<string> accountIdSet = ServiceLocator.Current.GetInstance<RepoAccountProfiling>().GetProfilingAccountIds(_appliedSearchText);
        var query = _allProfilingRows.AsQueryable().Where(row => accountIdSet.Contains(row.Id!) && (!OnlyShowEdited || row.HasChanged));
        foreach (var (attributeId, selectedEntries) in _filters)
        {
            // Each filtered attribute adds its own Where, so filters use AND across attributes and
            // OR within one. With {A: [x, y], B: [z]}, a row stays if its A value is x or y and
            // its B value is z. A row lacking the field is dropped.
            query = query.Where(row => row.Fields.GetValueOrDefault(attributeId) != null && selectedEntries.Select(entry => entry.Value).Contains(row.Fields.GetValueOrDefault(attributeId)!.CurrentValue));
        }
        
        // Rows missing the sort field get a null key, which the default comparer puts first when
        // ascending and last when descending.
        if (SortInfo.Attribute != null && SortInfo.IsAscending)
        {
            query = query.OrderBy(row => row.Fields.ContainsKey(SortInfo.Attribute.id!) ? NormalizeForSort(row.Fields[SortInfo.Attribute.id!].CurrentValue) : null);
        }
        else if (SortInfo.Attribute != null && !SortInfo.IsAscending)
        {
            query = query.OrderByDescending(row => row.Fields.ContainsKey(SortInfo.Attribute.id!) ? NormalizeForSort(row.Fields[SortInfo.Attribute.id!].CurrentValue) : null);
        }
        else if (SortInfo.IsAscending)
        {
            query = query.OrderBy(row => row.FormattedName);
        }
        else
        {
            query = query.OrderByDescending(row => row.FormattedName);
        }
        
        ProfilingRows = query.ToList();
    }
    
    internal override void InitInstance(Dictionary<string, object> initParams)
    {
        base.InitInstance(initParams);

        // These are the keys GetOrCreateProfilingSheet supplies. The template is dereferenced
        // below, so it has to be present.
        initParams.TryGetValue("Model", out var init);
        initParams.TryGetValue(nameof(VMProfilingTemplate), out var vmProfilingTemplate);
        Model = init as SObject;
        _vmProfilingTemplate = vmProfilingTemplate as VMProfilingTemplate;

        // Loaded once with the applied search text as it stands now. Later searches only narrow
        // this list through RefreshProfilingRows.
        _allProfilingRows = ServiceLocator.Current.GetInstance<RepoAccountProfiling>()
            .GetProfilingRows(_vmProfilingTemplate.ProfilingTemplate!, _appliedSearchText);

        foreach (VMProfilingRow row in _allProfilingRows)
        {
            row.PropertyChanged += OnRowPropertyChanged;
        }

        RefreshProfilingRows();
    }
    
    private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(VMProfilingRow.HasErrors))
        {
            RaisePropertyChanged(nameof(HasErrors));
            RaisePropertyChanged(nameof(ErrorMessage));
        }
    }
    
    private VMProfilingTemplate? _vmProfilingTemplate;
    
    private List<VMProfilingRow>? _allProfilingRows;
}
