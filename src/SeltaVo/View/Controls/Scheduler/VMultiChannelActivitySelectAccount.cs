/*
 * Lets the user choose an account for a calendar item's multichannel activity, then builds a call
 * report from it and opens that call. Show fills a lookup view model with account summaries and
 * shows the lookup control in a light-dismiss popup. When the lookup search completes, the account
 * goes through a do-not-call check and presentation validation, then through a record type or call
 * location selector that is given a callback leading to accountSelected, or straight to
 * accountSelected. A single call is validated and opened at once. A group call instead swaps the
 * popup's child to an attendee search, and completing that search validates each chosen attendee
 * before the call opens. Closing the popup detaches every event handler; one VMCLM instance is
 * created lazily and shared by all the validation steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls.CLM;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Windows.UI.Popups;
using static SeltaVo.ViewModel.LookupDataFetcher;

namespace SeltaVo.View.Controls.Scheduler;

internal class VMultiChannelActivitySelectAccount
{
    private Popup _popup;

    private Flyout _parentFlyout;

    private UserControl _view;

    private VAttendeeSearch _attendeeSearch;

    private VMCLM _vmClm;

    private VMCalendarItem _calendarItem;

    /// <summary>
    /// Attendee entities that passed validation in the last attendee search; OpenCall passes them
    /// along when it rebuilds a group call with discussion products.
    /// </summary>
    List<VMCallEntity> childCallEntities = [];

    private VMAccountsLookup _vMAccountsLookup;

    private TortenexAccountsLookup _acctLookup;

    /// <summary>
    /// Resolved through the service locator when the instance is constructed; it is used only to
    /// find the default call object type for the call location selector.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public VMultiChannelActivitySelectAccount(VMCalendarItem calendarItem, Flyout parentFlyout, UserControl view)
    {
        _calendarItem = calendarItem;
        _parentFlyout = parentFlyout;
        _view = view;
    }

    /// <summary>
    /// Runs from popup_Closed and detaches the handlers added in Show and accountSelected, so a
    /// closed popup no longer drives this instance; each subscriber is null-checked because the
    /// attendee search exists only for group calls.
    /// </summary>
    private void cleanUp()
    {
        if (_attendeeSearch != null)
        {
            _attendeeSearch.SearchCompleted -= vAttendeeSearch_SearchCompleted;
        }
        if (_popup != null)
        {
            _popup.Closed -= popup_Closed;
        }
        if (_acctLookup != null)
        {
            _acctLookup.SearchCancelled -= acctLookup_SearchCancelled;
            _acctLookup.SearchCompleted -= acctLookup_SearchCompleted;
        }
    }

    private void hide()
    {
        if (_popup != null)
        {
            // Closing the popup raises its Closed event, so hide also leads to cleanUp.
            _popup.IsOpen = false;
        }
    }

    private void hideParentPopups()
    {
        if (_parentFlyout != null)
        {
            _parentFlyout.Hide();
        }
        // Only a MonthDayPopup host has its own popup to close; any other view is left alone.
        if (_view != null && _view is MonthDayPopup mdp)
        {
            mdp.ClosePopup();
        }
    }

    public void Show()
    {
        // The view model is built and filled before the lookup control is created, because the
        // control receives it in its constructor.
        _vMAccountsLookup = new VMMultiChannelSelectAccountLookup
        {
            Title = MessageManager.getMessageCatalogWithDefault("SELECT_ACCOUNT", MessageCatalogConstants.MSG_CAT_CLM, "Select Account")
        };
        populateInitialAccts();
        _acctLookup = new TortenexAccountsLookup(_vMAccountsLookup);
        _popup = new Popup
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = true,
            Child = _acctLookup
        };
        // Handlers are attached before IsOpen is set, so no completion or close event can be
        // missed.
        _acctLookup.SearchCancelled += acctLookup_SearchCancelled;
        _acctLookup.SearchCompleted += acctLookup_SearchCompleted;
        _popup.Closed += popup_Closed;
        _popup.IsOpen = true;
    }

    private void populateInitialAccts()
    {
        List<LookupData> accountsSummaries = DataFetcher.GetAccountsSummaries();
        // Clearing first means a repeated Show does not duplicate the initial account list.
        _vMAccountsLookup.InitialAccounts.Clear();
        foreach (LookupData lookup in accountsSummaries)
        {
            _vMAccountsLookup.InitialAccounts.Add(new VMAccountLookup
            {
                Account = lookup.MAcct,
                Address = lookup.MAddr,
                Location = lookup.PreferredLocation
            });
        }
    }

    private void initVmCLM()
    {
        // Keeps one VMCLM for this selector, so the CallReport set during validation and the
        // presentation helpers act on the same instance.
        _vmClm ??= new VMCLM();
    }

    private void OpenCall(VMCallReport vmCallReport)
    {
        var navSvc = ServiceLocator.Current.GetInstance<SeltaVo.Service.INavigationService>();

        var requireDiscussionProductsFromMCALs = RecordDetailsUtil.GetRequireDiscussionProductsFromMCALs(_calendarItem.SlideViewMCALs);
        // Both branches navigate to the same page; only group-unique calls whose activity lines
        // require discussion products get rebuilt first, using childCallEntities gathered by the
        // attendee search.
        if (vmCallReport.IsGroupUnique && requireDiscussionProductsFromMCALs.Count > 0)
        {
            vmCallReport = RecordDetailsUtil.CreateRecordDetailsCall(vmCallReport, requireDiscussionProductsFromMCALs, childCallEntities);
            navSvc.Navigate("call2__v", vmCallReport);
        }
        else
        {
            navSvc.Navigate("call2__v", vmCallReport);
        }
    }

    private bool isCallValid(VMCallReport call, VMAccountLookup acctLookup = null, bool showErrorMsg = true)
    {
        var errorMsg = string.Empty;
        // Convenience overload for callers that need only the verdict, so the message is
        // discarded.
        return isCallValid(call, acctLookup, showErrorMsg, out errorMsg);
    }

    /// <summary>
    /// Requires _vmClm to exist, since it assigns the call to _vmClm.CallReport as a side effect;
    /// when the calendar item has no presentation or binder lines, the call is valid with a null
    /// message.
    /// </summary>
    private bool isCallValid(VMCallReport call, VMAccountLookup acctLookup, bool showErrorMsg, out string errorMsg)
    {
        var ids = getCalendarItemActivityLines(_calendarItem);
        if (ids.Count > 0)
        {
            _vmClm.CallReport = call;
            var validCheckMsg = _vmClm.IsCallValidForPreviewPresentations(ids);
            if (!string.IsNullOrEmpty(validCheckMsg))
            {
                if (acctLookup != null)
                {
                    // Clears the lookup row's selection so the rejected account no longer appears
                    // chosen.
                    acctLookup.Selected = false;
                }
                if (showErrorMsg)
                {
                    VMCLM.ShowErrorMessageDialog(validCheckMsg);
                }
                errorMsg = validCheckMsg;
                return false;
            }
        }
        errorMsg = null;
        return true;
    }

    /// <summary>
    /// Per-attendee counterpart of isCallValid that never shows a dialog, so the attendee loop can
    /// gather the failures and report them together.
    /// </summary>
    private bool isCallEntityValid(VMCallEntity callEntity, VMAccountLookup acctLookup, out string errorMsg)
    {
        var ids = getCalendarItemActivityLines(_calendarItem);
        if (ids.Count > 0)
        {
            var validCheckMsg = VMCLM.IsAccountValidForPreviewPresentations(_vmClm.GetPresentationsFromIds(ids), callEntity);
            if (!string.IsNullOrEmpty(validCheckMsg))
            {
                if (acctLookup != null)
                {
                    acctLookup.Selected = false;
                }
                errorMsg = validCheckMsg;
                return false;
            }
        }
        errorMsg = null;
        return true;
    }

    /// <summary>
    /// Keeps only activity lines whose model is an MMultiChannelActivityLine with a presentation or
    /// binder set; if enumeration throws, the error is logged and the lines collected so far are
    /// returned.
    /// </summary>
    private List<MMultiChannelActivityLine> getCalendarItemActivityLines(VMCalendarItem calendarItem)
    {
        List<MMultiChannelActivityLine> acts = [];
        try
        {
            foreach (var line in calendarItem.SlideViewMCALs)
            {
                if (line.Model is MMultiChannelActivityLine mcal)
                {
                    if (mcal.clm_presentation__v.IsSomething(true) || mcal.presentation_binder__v.IsSomething(true))
                    {
                        acts.Add(mcal);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logger.WriteException("getCalendarItemPresentationIds", ex);
        }

        return acts;
    }

    private void acctLookup_SearchCompleted(object sender, EventArgs e)
    {
        VMAccountLookup acctLookup = _vMAccountsLookup.SelectedAccount;
        // A completion with no selected account does nothing and leaves the popup open.
        if (acctLookup?.Account != null)
        {
            MessageDialog doNotCallDialog = AccountUtils.CheckAndGetDoNotCallAccountMessage(acctLookup.Account.id);
            if (doNotCallDialog != null)
            {
                VMCLM.ShowErrorMessageDialog(doNotCallDialog.Content);
            }
            else
            {
                initVmCLM();
                // Reset so the account is checked against the activity lines without a leftover
                // call report from an earlier selection.
                _vmClm.CallReport = null;
                var activityLines = getCalendarItemActivityLines(_calendarItem);
                string messageToShow = _vmClm.IsAccountValidForPreviewPresentations(activityLines, acctLookup.Account, null);
                if (!string.IsNullOrEmpty(messageToShow))
                {
                    VMCLM.ShowErrorMessageDialog(messageToShow);
                    return;
                }

                var isCallLocationSelectorEnabled = CLMCallLocationSelector.IsCallLocationSelectorEnabled(acctLookup.Account, null);
                // The record type selector takes precedence and receives the location-selector
                // flag, so it can handle the location step itself; the location selector alone is
                // used only when record types are not selectable.
                if (CLMRecordTypeSelector.IsRecordTypeSelectorEnabled(acctLookup.Account.object_type__v))
                {
                    // Show record type selector dialog
                    CLMRecordTypeSelector recordTypeSelector = new(acctLookup.Account, null, _popup, null, true,
                        recordTypeSelectorConfirmationDialogConfirmAction, recordTypeSelectorConfirmationDialogConfirmAction,
                        isCallLocationSelectorEnabled, string.Empty);
                }
                else if (isCallLocationSelectorEnabled)
                {
                    // The location selector is given the account type's default call object type,
                    // since no record type was chosen, and the popup to use as its parent.
                    var Arguments = new Dictionary<string, object>
                    {
                        { "object_type__v", _metadataProvider.GetDefaultCallObjectTypeId(acctLookup.Account.object_type__v) },
                        { "ParentPopup", _popup },
                    };

                    new CLMCallLocationSelector(acctLookup.Account, Arguments, recordTypeSelectorConfirmationDialogConfirmAction);
                }
                else
                {
                    accountSelected(acctLookup.Account, null, null);
                }
            }
        }
    }

    private void recordTypeSelectorConfirmationDialogConfirmAction(MAccount acct, string recTypeId,
        MAccount callLocation)
    {
        accountSelected(acct, recTypeId, callLocation);
    }

    private void accountSelected(MAccount acct, string recTypeId, MAccount callLocation)
    {
        // A null result from CreateCallReport ends the flow with the popup still open.
        var call = VMCLM.CreateCallReport(acct, recTypeId, null, callLocation);

        if (call is not null)
        {
            initVmCLM();
            if (!call.IsGroupUnique)
            {
                if (isCallValid(call))
                {
                    _vmClm.AddCallKeyMsgAndClickstreamToCallFromCalItem(call, _calendarItem, false);
                    call.MultiChannelActivity = _calendarItem.ItemData as MMultiChannelActivity;
                    call.MarkAssociatedCallObjectivesAsSelected();
                    call.SetCallDetails();

                    // Both the popup and its parent flyout or month popup are closed before
                    // navigating to the call page.
                    hide();
                    hideParentPopups();

                    OpenCall(call);
                }
            }
            else
            {
                if (isCallValid(call))
                {
                    _attendeeSearch = new VAttendeeSearch(call, true, false, false)
                    {
                        VmClm = _vmClm
                    };
                    _attendeeSearch.SearchCompleted += vAttendeeSearch_SearchCompleted;
                    // The back button restores the account lookup inside the same popup instead of
                    // closing it.
                    _attendeeSearch.BackButtonClick = () => { _popup.Child = _acctLookup; };
                    // The search starts with the account attendees already on the new call.
                    _attendeeSearch.DefaultInitialAccounts = call.Attendees.Where(x => x.IsAccount).Select(x => x.Entity as MAccount).ToList();
                    _popup.Child = _attendeeSearch;
                }
            }
        }
    }

    private void acctLookup_SearchCancelled(object sender, EventArgs e)
    {
        hide();
    }

    private void popup_Closed(object sender, object e)
    {
        cleanUp();
    }

    private void vAttendeeSearch_SearchCompleted(object sender, EventArgs e)
    {
        try
        {
            // The sender's data context supplies both the chosen accounts and the group call being
            // built.
            var vmSearch = (sender as VAttendeeSearch).DataContext as VMAttendeeSearch;
            List<VMAccountLookup> acctLookups = vmSearch.Accounts.Where(x => x.Selected).ToList();
            if (vmSearch != null && vmSearch.CallReport != null && acctLookups.Count > 0 && !(sender as VAttendeeSearch).Cancelled)
            {
                initVmCLM();
                // Cleared so the entities from an earlier search are not passed to OpenCall again.
                childCallEntities.Clear();

                VMCallReport call = vmSearch.CallReport;
                call.UpdateAttendees();
                call.Call.clm__v = true;
                List<MAccount> tmpAccts = [];
                string errorMsg = string.Empty;
                foreach (var acctLookup in acctLookups)
                {
                    var callEntity = call.Attendees.Where(x => acctLookup.Account.id.Equals(x.Entity.id)).FirstOrDefault();
                    // Each chosen account is marked attending and given its own attendee call
                    // before validation; if validation fails, the mark is undone and the account
                    // is added to tmpAccts.
                    callEntity.Attending = true;
                    callEntity.InitAttendeeCall(null);

                    string currErrorMsg = null;
                    if(false == isCallEntityValid(callEntity, acctLookup, out currErrorMsg))
                    {
                        errorMsg = currErrorMsg;
                        vmSearch.CallReport.Attendees.Where(x => x.Entity.id.Equals(acctLookup.Account.id)).FirstOrDefault().Attending = false;
                        tmpAccts.Add(acctLookup.Account);
                    }
                    else
                    {
                        childCallEntities.Add(callEntity);
                    }
                }

                if (tmpAccts.Count > 0)
                {
                    // With one failure, that account's own message is shown; with two or more,
                    // such as accounts A and B, a combined message ending "A, B" replaces it.
                    if (tmpAccts.Count > 1)
                    {
                        errorMsg = string.Format(MessageManager.getMessageCatalogWithDefault("CANNOT_ADD_ATTENDEES", MessageCatalogConstants.MSG_CAT_IPAD, "The following accounts cannot be added as attendees: {0}"), string.Join(", ", tmpAccts.Select(x => x.name__v)));
                    }

                    if (!string.IsNullOrEmpty(errorMsg))
                    {
                        VMCLM.ShowErrorMessageDialog(errorMsg);
                    }
                    // Any rejected attendee stops the flow here, before the hide below, so the
                    // popup stays open for a new choice.
                    return;
                }

                if (isCallValid(call))
                {
                    foreach (var child in childCallEntities)
                    {
                        // Each valid attendee receives the calendar item's key messages and
                        // clickstream, then its attendee call is rebuilt from its own call.
                        _vmClm.AddCallKeyMsgAndClickstreamToCallFromCalItem(child, call, _calendarItem, false);
                        child.InitAttendeeCall(child.AttendeeCall.Call);
                    }

                    hide();
                    hideParentPopups();
                    call.MultiChannelActivity = _calendarItem.ItemData as MMultiChannelActivity;
                    OpenCall(call);
                }
            }

            // Also reached when the search was cancelled or nothing was selected, so those cases
            // simply close the popup.
            hide();
        }
        catch (Exception ex)
        {
            Logger.WriteException("vAttendeeSearch_SearchCompleted", ex);
        }
    }
}
