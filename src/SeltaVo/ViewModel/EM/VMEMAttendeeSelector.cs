// EM - Attendee Selector
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SQLite;
using Tortenex.CrmDesktop.Common.Core.Forms;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Models.Database;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ConnectedMode;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM.Event;
using SeltaVo.ViewModel.EM.PLE;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.EM;

/// <summary>
/// Provides the ViewModel for the Select/Manage Attendees Page.
/// </summary>
public partial class VMEMAttendeeSelector : VMEMRecordSelector
{
#region Constructors

public static readonly Type PageType = typeof(SeltaVo.View.EM.EMAttendeeSelectorPage);

/// <summary>
/// Initializes a new instance of the <see cref="VMEMAttendeeSelector"/> class.
/// </summary>
public VMEMAttendeeSelector(MEMEvent @event)
    : base(@event)
{
    // The manager receives ItemSelectionChanged so that toggling a row updates the base selection
    // state.
    _manager = new EMAttendeeManager(@event, _database, _metadata, ItemSelectionChanged);

    FilterGroups = [
        new(EMMessageManager.ViewsMessage, GenerateEventSpecificViews()),
        new(CommonMessageManager.AccountViewMessage, GenerateAccountViews()),
        new(CommonMessageManager.ListsMessage, GenerateAccountLists())];

    (CurrentFilterView = FilterGroups[0].Items[0]).OnSelect();

    // Chips are built from all items, so records that are already attendees show as chips when the
    // page opens.
    AddChipsForItems(_manager.Items);
}

#endregion

#region Properties

[ObservableProperty]
private EMLabeledCount _currentFilterView;

public EMLabeledCountGroup[] FilterGroups;
private readonly EMAttendeeManager _manager;

#endregion

#region RowActions

private EMRowFlyoutAction[] _attendeeRowMoreActions;

public EMRowFlyoutAction[] AttendeeRowMoreActions
{
    get
    {
        return _attendeeRowMoreActions ??=
        [
            new() { Label = CommonMessageManager.ViewDetailsMessage, Command = ViewDetailsCommand },
        ];
    }
}

#endregion

#region Methods

private readonly IEMDialogService _dialogService = ServiceLocator.Current.GetInstance<IEMDialogService>();

protected override string GetObjectLabel(int count)
{
    DescribeObjectResult describe = _metadata.GetDescribeObjectResult("em_attendee__v");
    // The plural label applies to every count other than 1, including 0.
    return count == 1
        ? describe?.Label ?? "Attendee"
        : describe?.LabelPlural ?? "Attendees";
}

/// <summary>
/// Load the item metadata.
/// </summary>
private EMLabeledCount[] GenerateEventSpecificViews()
{
    return
    [
        new(MyAccountsMessageManager.AllAccountsMessage, _manager.Accounts.Length,
            () => SwitchToView(_manager.Accounts, _manager.AccountColumns)),
        new(IPadMessageManager.AllBusinessAccountsMessage, _manager.BusinessAccounts.Length,
            () => SwitchToView(_manager.BusinessAccounts, _manager.AccountColumns)),
        new(IPadMessageManager.AllPersonAccountsMessage, _manager.PersonAccounts.Length,
            () => SwitchToView(_manager.PersonAccounts, _manager.AccountColumns)),
        new(EMMessageManager.AllPersonsMessage, _manager.Persons.Length,
            () => SwitchToView(_manager.Persons, _manager.PersonColumns)),
        new(ManageAttendeesMessageManager.AllUsersMessage, _manager.Users.Length,
            () => SwitchToView(_manager.Users, _manager.UserColumns))
    ];
}

private void SwitchToView(Item[] items, Column[] columns)
{
    // Only the first column is sorted, ascending. The others have their sort cleared so that a
    // sort left over from the previous view is not carried over.
    columns[0].IsSortAscending = true;
    columns.Skip(1).ForEach(c => c.IsSortAscending = null);

    Columns = columns;
    SearchText = string.Empty;
    VisibleItems.Source = items;
    ClearSearch();
}

private EMLabeledCount[] GenerateAccountViews()
{
    IServiceLocator locator = ServiceLocator.Current;

    // Populate and return the account views we found
    string ownerId = _metadata.GetUserInfo()?.userId ?? string.Empty;
    // Only views owned by the current user are offered. If there is no user info, the owner id is
    // empty and matches only views with an empty owner. A count of -1 means the size is not known
    // until the view runs.
    return locator.GetInstance<IDbCrudService<view__v>>()
        .LoadItems(_ => true)
        .Where(v => v.ownerid__v == ownerId)
        .OrderBy(v => v.name__v)
        .Select(v => new EMLabeledCount(v.name__v, -1, () => SelectView(v)))
        .ToArray();
}

private EMLabeledCount[] GenerateAccountLists()
{
    List<MAccountList> lists = _database.GetAllObjects<MAccountList>("account_list__v");
    List<MAccountListItem> listItems = _database.GetAllObjects<MAccountListItem>("account_list_item__v");
    // GroupJoin keeps lists that have no items, and these show a count of 0.
    return lists
        .OrderBy(list => list.name__v)
        .GroupJoin(listItems, list => list.id, item => item.account_list__v, (list, itemGroup) => new { list, itemGroup })
        .Select(a => new { a.list, ids = a.itemGroup.Select(i => i.account__v).ToArray() })
        .Select(a => new EMLabeledCount(a.list.name__v, a.ids.Length, () => SelectView(a.ids)))
        .ToArray();
}

internal override void Cleanup()
{
    base.Cleanup();

    // Emptying the item arrays after base cleanup releases the loaded records held for this page.
    _manager.Accounts = [];
    _manager.BusinessAccounts = [];
    _manager.PersonAccounts = [];
    _manager.Persons = [];
    _manager.Users = [];
}

/// <summary>
/// Return nav bar title.
/// </summary>
/// <returns></returns>
public override string GetNavTitle()
{
    return EMMessageManager.SelectAttendeeMessage;
}

[RelayCommand]
private async Task ViewDetailsAsync(EMRowActionContext context)
{
    // Show the details dialog...
    var item = (EMAttendeeManager.AttendeeItem)context.Item;
    if (await _dialogService.ShowAttendeeModalDetailDialogAsync(item, Event))
    {
        // ...and toggle selection if the user clicked the checkbox
        item.IsSelected = !item.IsSelected;
        ItemSelectionChanged(item);
    }
}

internal void OnViewSelected(EMLabeledCount view)
{
    // Choosing the view that is already current does nothing, so the search text is kept.
    if (!ReferenceEquals(view, CurrentFilterView))
    {
        view.OnSelect();
        // The label count is replaced with the real row count after loading. This also fills in
        // the -1 placeholder used by account views.
        view.Count = VisibleItems.Count;

        CurrentFilterView = view;
        SearchText = string.Empty;
    }
}

private void SelectView(view__v view)
{
    AccountViewDefn defn = AccountViewDefn.GetAcctViewDefn(view.id, false, false);

    // If the view definition is invalid or has no data service, an empty account table is shown
    // instead.
    if (defn.IsValidView)
    {
        IDataService dataService = defn.GetAccountDataService();
        if (dataService is not null)
        {
            const bool isInit = false;
            dataService.Execute(isInit);

            SelectView(dataService.GetSObjects().Select(a => a.id).ToArray());

            // The query results are released once the ids have been copied.
            dataService.CleanupResult();

            return;
        }
    }

    // Show no results if we could not get the query results.
    SwitchToView([], _manager.AccountColumns);
}

private void SelectView(string[] accountIDs)
{
    // The join keeps only accounts already loaded by the manager, so ids outside that set are
    // dropped. The order follows _manager.Accounts.
    var items = _manager.Accounts.Join(accountIDs, a => a.Account.id, id => id, (a, id) => a);
    SwitchToView(items.ToArray<Item>(), _manager.AccountColumns);
}

protected override string FormatSelectingDuplicateRecordErrorMessage()
{
    string label = _metadata.GetDescribeObjectResult("em_event_speaker__v")?.Label ?? "Event Speaker";
    return EMMessageManager.FormatSelectingDuplicateRecordErrorMessage(label, []);
}

/// <summary>
/// Runs as async void: nothing awaits it, so an exception thrown after the first await is not
/// returned to a caller. The early returns leave every selection pending, and nothing has been
/// written at that point.
/// </summary>
protected override async void Save()
{
    // NOTE: do not modify the IEnumerable of items, we expect it to be sorted
    IEnumerable<EMAttendeeManager.AttendeeItem> allItems = _manager.Items;
    // Adds are selected items with no attendee record yet, and deletes are unselected items that
    // still have one. Items whose state matches their record are ignored. Both arrays are ordered
    // by label so the error lines come out in that order.
    var addItems = allItems.Where(i => i.IsSelected && i.Attendee is null).OrderBy(i => i.Label).ToArray();
    var deleteItems = allItems.Where(i => !i.IsSelected && i.Attendee is not null).OrderBy(i => i.Label).ToArray();
    
    // Check if we are exceeding the total number of changes
    if (addItems.Length > MaximumChanges || deleteItems.Length > MaximumChanges)
    {
        await ShowMaximumChangesError(addItems.Length, deleteItems.Length);
        return;
    }

    // Check for locked event
    if (TryGetEventLockError(addItems, deleteItems, out string lockedErrorMessage))
    {
        ShowErrorMessage(lockedErrorMessage);
        return;
    }

    // Adds run before deletes. A failure in one list does not stop the other, and each list
    // reports its own failure count and error lines.
    AddAttendees(addItems, out int failedAddCount, out List<string> addErrors);
    DeleteAttendees(deleteItems, out int failedDeleteCount, out List<string> deleteErrors);

    // Update net changes and SaveCommand state
    _netChangeCount = _manager.Items.Count(i => i.IsChanged);
    SaveCommand.NotifyCanExecuteChanged();

    int successfulAdds = addItems.Length - failedAddCount;
    int successfulDeletes = deleteItems.Length - failedDeleteCount;

    // Show completion message summary and navigate back if there were adds or deletes
    if (addItems.Length > 0 || deleteItems.Length > 0)
    {
        HandleSaveCompletion(successfulAdds, successfulDeletes, 
            failedAddCount, addErrors, failedDeleteCount, deleteErrors);
    }
}

private MObjectType GetAttendeeObjectType()
{
    // Determine the matching object_type for the attendee
    var mapper = new EvtAttendeeRecordtypeMapper();
    ObjectType eventObjectType = ServiceLocator.Current.GetInstance<IMetadataProvider>()
        .GetObjectTypeById(this.Event.object_type__v, "em_event__v", ObjectTypeFilter.None);
    string eventRecordTypeLabel = eventObjectType?.Label ?? string.Empty;
    string eventRecordTypeName = eventObjectType?.ApiName ?? string.Empty;
    return mapper.GetMatchingRecordTypeByName("em_attendee__v", eventRecordTypeLabel, eventRecordTypeName);
}

private void AddAttendees(EMAttendeeManager.AttendeeItem[] addItems, out int failedAddCount, out List<string> addErrors)
{
    var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();

    failedAddCount = 0;
    addErrors = [];

    // Determine the matching object_type for the attendee
    MObjectType attendeeObjType = GetAttendeeObjectType();

    // First validate all records before attempting to save any. If any one of the AttendeeItems fails to validate
    // we need the entire transaction to fail and prevent any of the model objects from saving to the database later on
    var viewModels = new List<(EMAttendeeManager.AttendeeItem item, VMBase vm)>();
    // Nothing is saved during this pass. Items that fail validation are left out and add their
    // record errors, so only the items that pass are saved in the next loop.
    foreach (EMAttendeeManager.AttendeeItem item in addItems)
    {
        Dictionary<string, object> param = BuildAttendeeParameters(item, attendeeObjType.id);
        var vm = viewModelBuilder.CreateInstance(string.Empty, "em_attendee__v", string.Empty, eObjectState.New, param);
        if (vm.Validate())
        {
            viewModels.Add((item, vm));
            continue;
        }

        // On validation failure, create the error for the validation summary message
        ++failedAddCount;
        // Each validation error becomes one bullet line prefixed with the item label. One item can
        // add several lines but counts as only one failure.
        addErrors.AddRange(vm.RecordErrors.Select(error => $" • {item.Label}: {error}"));
    }
    
    // Now that we've validated all the records, it should be safe to save all of them
    foreach ((EMAttendeeManager.AttendeeItem item, VMBase vm) in viewModels)
    {
        vm.DoSave();
        // Storing the saved model on the item makes it count as an existing attendee. A later save
        // will not add it again, and deselecting it will offer it for delete.
        item.Attendee = (MEMAttendee)vm.Model!;
    }
}

private void DeleteAttendees(EMAttendeeManager.AttendeeItem[] deleteItems, out int failedDeleteCount, out List<string> deleteErrors)
{
    failedDeleteCount = 0;
    deleteErrors = [];

    var pageLayoutEngine = ServiceLocator.Current.GetInstance<IPageLayoutEngine>();
    var dataService = DataServiceFactory.GetInstance();
    foreach (EMAttendeeManager.AttendeeItem item in deleteItems)
    {
        // This check covers items whose attendee record was cleared after the delete list was
        // built.
        if (item.Attendee is null)
        {
            // Don't do anything here if the attendee record doesn't exist
            continue;
        }

        // WARNING: There is no page layout specified for the em_attendee record besides master which allows the 
        // delete button to be visible; however, certain standard profiles (like SFE EM Admin) have sharing rules
        // that allow them to delete an attendee when they otherwise wouldn't be able to. This check is to prevent
        // the user from deleting a record when the sharing rule says they should be allowed, but the PLE says they
        // should not be.
        PLECriteria? criteria = pageLayoutEngine.CreatePLECriteria(item.Attendee);
        // The delete is refused only when criteria exist and the Delete button is hidden. If no
        // criteria can be built, the delete goes ahead.
        if (criteria.HasValue && !pageLayoutEngine.IsButtonVisible(PLEButton.Delete, criteria.Value))
        {
            ++failedDeleteCount;
            deleteErrors.Add($" • {item.Label}: {CommonMessageManager.NotAllowedToDeleteMessage}");
            continue;
        }

        dataService.Delete(item.Attendee);
        // Clearing the record makes the item count as unattached, so selecting it again creates a
        // new attendee.
        item.Attendee = null;
    }
}

/// <summary>
/// Event id and object type are always set. The model type decides which single reference field
/// (account__v, person__v or user__v) and which attendee_type__v are added. A model of any other
/// type gets neither.
/// </summary>
private Dictionary<string, object> BuildAttendeeParameters(Item item, string objectTypeId)
{
    // Define the data common to all attendee types
    var param = new Dictionary<string, object>
    {
        { "event__v", Event.id },
        { "object_type__v", objectTypeId },
    };

    // Define values for the attendee types that need to be truncated
    var attendeeTruncatedValues = new Dictionary<string, string>();

    // Add the appropriate attribute based on the item's metadata type
    switch (item.Model)
    {
        case MAccount account:
            attendeeTruncatedValues.Add("attendee_name__v", account.formatted_name__v);
            attendeeTruncatedValues.Add("first_name__v", account.first_name_cda__v);
            attendeeTruncatedValues.Add("last_name__v", account.last_name_cda__v);
            param.Add("account__v", account.id);
            param.Add("attendee_type__v", "account__v");
            // This dereferences account.ObjectType, so an account without an object type throws
            // here and the save of this batch stops.
            param.Add("attendee_account_type__v", account.ObjectType.name__v);
            param.Add("credentials__v", account.credentials__v);
            param.Add("title__v", account.persontitle__v);
            param.Add("furigana__v", account.furigana__v);
            break;

        case MPerson person:
            attendeeTruncatedValues.Add("attendee_name__v", person.name__v);
            attendeeTruncatedValues.Add("first_name__v", person.first_name__sys);
            attendeeTruncatedValues.Add("last_name__v", person.last_name__sys);
            param.Add("person__v", person.id);
            param.Add("attendee_type__v", "person__v");
            break;

        case MUser user:
            attendeeTruncatedValues.Add("attendee_name__v", user.name__v);
            attendeeTruncatedValues.Add("first_name__v", user.first_name__sys);
            attendeeTruncatedValues.Add("last_name__v", user.last_name__sys);
            param.Add("user__v", user.id);
            param.Add("attendee_type__v", "user__v");
            break;
    }

    // Certain param values needed to be truncated due to db size restrictions; truncate them and then add them to the parameters
    Dictionary<string, string> truncatedValues = EMUtils.TruncateStringValuesToMaxLength(attendeeTruncatedValues, "em_attendee__v");
    foreach (KeyValuePair<string, string> truncatedValue in truncatedValues)
    {
        param.Add(truncatedValue.Key, truncatedValue.Value);
    }

    return param;
}

#endregion
}
