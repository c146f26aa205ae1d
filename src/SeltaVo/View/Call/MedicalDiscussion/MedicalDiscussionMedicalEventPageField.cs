/*
 * Lets a medical discussion link to a medical event through a lookup popup limited to active
 * events tied to the call's account. Each time the lookup view model is built, attendee records
 * are scanned for the account, and the call's own event is added to the candidate ids. After the
 * popup closes, or after the search text changes, the discussion's medical_event__v is set from
 * the lookup's selection or cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.View.Controls.GenericView.Lookup;

using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.View.Call.MedicalDiscussion;

public class MedicalDiscussionMedicalEventPageField : TortenexLinkLabelMVVM
{
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    public MedicalDiscussionMedicalEventPageField(DescribeFieldConfig descr) : base(descr)
    {
        // The field's enabled state comes from the call's medical_event__v through EmptyToBoolean.
        // FallbackValue true keeps the field enabled when that path can't be resolved.
        EnableBinding = new Binding { Path = new PropertyPath("CallReport.Call.medical_event__v"), Converter = new EmptyToBoolean(), FallbackValue = true };
    }

    protected override void popup_Closed(object sender, object e)
    {
        base.popup_Closed(sender, e);
        
        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        
        // A chosen item sets the event id and the Clear action empties it. Closing the popup with
        // neither leaves the current value unchanged.
        if (_lookupVM.SelectedItem != null)
        {
            discussionVM.Discussion.medical_event__v = _lookupVM.SelectedItem.Id;
        }
        else if (_lookupVM.ClearClicked)
        {
            discussionVM.Discussion.medical_event__v = null;
        }
    }
    
    protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
        // The previous lookup view model is cleaned up before a new one replaces it.
        _lookupVM?.Cleanup();

        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        _lookupVM = new VMLookup(sobjName, discussionVM.Model, null,
            GetControllingFieldPredicate(sobjName));
        _lookupVM.Initialize(GetLookupItems(), getMedicalEvents(), initialFilter);
        var descField = _metadataProvider.GetFieldDefn("medical_discussion__v", "medical_event__v", true);
        if (descField != null)
        {
            _lookupVM.Title = descField.Label;
        }
        return _lookupVM;
    }
    
    private List<SObject> getMedicalEvents()
    {
        var allResults = new List<SObject>();
        var relatedIds = new HashSet<string>();
        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        // Returns null when there is no discussion view model, and an empty list when the call
        // report or its account is missing.
        if (discussionVM == null)
        {
            return null;
        }
        
        var cr = discussionVM.CallReport;
        if (cr?.Account == null)
        {
            return allResults;
        }

        relatedIds.Add(cr.Account.id);
        // Reads every attendee row, then keeps the rows whose person, account or user equals the
        // account id. For example, attendees of events E1 and E2 linked to account A1, plus the
        // call's event E3, give candidate ids E1, E2 and E3.
        var attendees = DataServiceUtils.GetObjectsByQuery("event_attendee__v", new List<string>{"id", "medical_event__v", "user__v", "account__v", "person__v"}, "id <> ''").Cast<MEventAttendee>();
        var medicalEvents =
            attendees.Where(x => relatedIds.Contains(x.person__v) || relatedIds.Contains(x.account__v) || relatedIds.Contains(x.user__v))
                .Select(x => x.medical_event__v).ToList();
        // The call's own event is added so that it stays selectable even when no attendee row
        // matches it.
        if (!string.IsNullOrEmpty(cr.Call.medical_event__v))
        {
            medicalEvents.Add(cr.Call.medical_event__v);
        }
            
        var rellatedEventsString = StringUtils.ToCommaSeperated(medicalEvents);
        
        // With no candidate ids the query is skipped and the list stays empty; otherwise only
        // candidate events with active__v = 'true' are returned.
        if (!string.IsNullOrEmpty(rellatedEventsString))
        {
            var results = DataServiceUtils.GetObjectsByQuery("medical_event__v", new List<string>
                {
                    "id",
                    "name__v"
                }, $"(id in {rellatedEventsString}) AND active__v = 'true'");
            allResults.AddRange(results);
        }
        return allResults;

    }
    protected override void SearchTextChanged(string searchText)
    {
        // A fresh lookup view model is built before the base search runs, so the candidates are
        // reloaded each time the search text changes.
        GetVMLookup(_refName);
        base.SearchTextChanged(searchText);
        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        // Keeps the discussion's event id equal to the lookup selection: a missing selection
        // clears it, and a different id overwrites it.
        if (_lookupVM.SelectedItem == null || _lookupVM.SelectedItem.Id != discussionVM.Discussion.medical_event__v)
        {
            if (_lookupVM.SelectedItem == null)
            {
                discussionVM.Discussion.medical_event__v = null;
            }
            else
            {
                discussionVM.Discussion.medical_event__v = _lookupVM.SelectedItem.Id;
            }
        }
    }

    /// <summary>
    /// A single hyperlink column showing name__v, 700 wide.
    /// </summary>
    protected override List<LookupItem> GetLookupItems()
    {
        var items = new List<LookupItem>()
        {
            new LookupItem() { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v", ControlWidth = 700 }
        };

        return items;
    }
}
