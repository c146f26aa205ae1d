/*
 * Decides which layout actions a medical event page shows and builds them into UI.
 * InitVMActionFlyout runs each describe button through DisplayButton, then BuildAppBarButton, and
 * stores the sorted survivors as the view model's ActionFlyoutVM. ConstructTitlebar reads that
 * ActionFlyoutVM to decide whether to add the three-dots button, so the flyout must be built first
 * for that button to appear. The view model in DataContext is the shared state. A pair of timer
 * fields holds a message that is added to the record errors after a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ConnectedMode;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.MedicalEvent;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MedicalEvent;

/// <summary>
/// Medical event variant of TortenexPage that filters and rearranges the generic describe-driven
/// actions.
/// </summary>
internal class VMedicalEventPage : TortenexPage, INotifyBuildTortenexPageFinished
{
    /// <summary>
    /// Key of the Go Online item and its message catalog key; unlike the constants below, it is not
    /// a layout action name.
    /// </summary>
    private const string GO_ONLINE = "GO_ONLINE";
    /// <summary>
    /// These constants are compared against DescribeLayoutAction.Name to pick per-action rules.
    /// </summary>
    private const string MANAGE_ATTENDEES = "manage_attendees__v";
    private const string ADD_MY_ATTENDANCE = "add_my_attendance__v";
    private const string NEW_KEY_MEDICAL_INSIGHT = "new_key_medical_insight__v";
    private const string EDIT = "edit__v";
    private const string SEND_APPROVED_EMAIL = "send_approved_email__v";
    private const string RECORD_CALL = "record_call__v";
    private const string DELETE = "delete__v";
    private const string SIGNIN = "signin__v";
    private const string SUBMIT = "submit__v";
    private const string MED_INSIGHT = "medical_insight__v";
    /// <summary>
    /// Resolved from the service locator when the page is constructed.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Timer and pending message, set together by SetTimerForGreenPillToDisappear and consumed by
    /// _dispatcher_Tick.
    /// </summary>
    private DispatcherTimer _dispatcher;
    private string _dispatcherErr;

    public VMedicalEventPage(DescribePageConfigBase descr) : base(descr)
    {
    }

    /// <summary>
    /// Returning null drops the action, and InitVMActionFlyout skips null results; otherwise the
    /// base-built button is returned, sometimes after being stored on the view model.
    /// </summary>
    protected override ButtonBase BuildAppBarButton(TortenexButton tortenexBtn)
    {
        var btn = base.BuildAppBarButton(tortenexBtn);

        if (tortenexBtn.DescribeLayoutAction.Name == ADD_MY_ATTENDANCE)
        {
            var vmActionsForMedicalEvent = DataContext as VMMedicalEvent;
            // Add My Attendance is removed when the context is not a medical event or is an EM
            // event stub.
            if (vmActionsForMedicalEvent?.Model is not MMedicalEvent mModel) return null;
            if (EMUtils.IsMedicalEventAnEmEventStub(mModel)) return null;

            // Keeps a reference to the built button on the view model.
            vmActionsForMedicalEvent.AddMyAttendanceBtn = btn;
        }

        if (tortenexBtn.DescribeLayoutAction.Name == SIGNIN)
        { // signin__v sign_request_signature__v sign_insert_date__v; 
            var vmActionsForMedicalEvent = DataContext as VMMedicalEvent;
            if (vmActionsForMedicalEvent != null) vmActionsForMedicalEvent.SignInSheetBtn = btn;
        }

        if (tortenexBtn.DescribeLayoutAction.Name == EDIT)
        {
            // A locked event gets no Edit action.
            if (DataContext is VMMedicalEvent { Model: MMedicalEvent { IsLocked: true } })
            {
                return null;
            }
        }

        if (tortenexBtn.DescribeLayoutAction.Name == SEND_APPROVED_EMAIL)
        {
            // Offered only if some attendee has an account; for example, two attendees both with
            // empty account__v yield null.
            var attendees = RepoMedicalEvents.getEventAttendees((DataContext as VMMedicalEvent).Model.id);
            if (!attendees.Any() || attendees.All(x => string.IsNullOrEmpty(x.account__v)))
            {
                return null;
            }
        }

        return btn;
    }

    /// <summary>
    /// Returns false without a model. In view mode it applies per-action rules, and in edit mode it
    /// hides custom actions. Early true returns for Record Call skip both the submit check and
    /// base.DisplayButton.
    /// </summary>
    internal override bool DisplayButton(DescribeLayoutAction detail)
    {
        var vmActionsForMedicalEvent = DataContext as VMMedicalEvent;
        if (vmActionsForMedicalEvent?.Model == null)
            return false;

        if (ViewMode)
        {
            var mEvent = vmActionsForMedicalEvent.Model as MMedicalEvent;
            if (detail.Name == MANAGE_ATTENDEES)
            {
                // Manage Attendees needs the button on the layout for this object type and
                // permission to add attendees.
                if (!ViewUtils.IsButtonDefinedForLayout("medical_event__v", mEvent.object_type__v, "Manage_Attendees_vod") ||
                    !DescribeMedEventPage.CanAddEventAttendee())
                    return false;
            }

            if (detail.Name == ADD_MY_ATTENDANCE)
            {
                if (!DescribeMedEventPage.CanAddEventAttendee()) return false;
            
                // Hidden once the current user is already an attendee.
                if (detail.Name == ADD_MY_ATTENDANCE && RepoMedicalEvents.IsUserAdded(mEvent.id))
                    return false;
            }

            if (detail.Name == RECORD_CALL)
            {
                // With no account, the action shows only if the record type is available and
                // call2__v is creatable. With an account it always shows.
                if (string.IsNullOrEmpty(mEvent.account__v))
                {
                    if (RepoMedicalEvents.isMedicalEventRecordTypeAvailable() &&
                        _metadataProvider.CanCreate("call2__v", true))
                    {
                        return true;
                    }

                    return false;
                }
                else
                { // when an acc has been set, show a new call button
                    return true;
                }
            }

            if (detail.Name == SIGNIN) // sign_request_signature__v/sign_insert_date__v is desc field of signin__v - read value from db
            {
                // For an EM-linked event only the signature setting matters; otherwise the event
                // must also have at least one attendee.
                if (EMSwitches.IsEMAttendeeBehavior() && !string.IsNullOrEmpty(mEvent.em_event__v))
                {
                    if (!DescribeMedEventPage.SignatureDateTimeonRL(mEvent.object_type__v)) return false;
                }
                else if (!DescribeMedEventPage.SignatureDateTimeonRL(mEvent.object_type__v) ||
                    !RepoMedicalEvents.hasAtLeastOneAttendee(mEvent.id)) return false;
            }

            if (detail.Name == NEW_KEY_MEDICAL_INSIGHT)
            {
                // The insight object must be described, retrievable and creatable.
                var medInsightdescr = _metadataProvider.GetDescribeObjectResult(MED_INSIGHT);
                if (medInsightdescr == null || !medInsightdescr.Retrieveable || !_metadataProvider.CanCreate(MED_INSIGHT, true))
                {
                    return false;
                }
            }
        }
        else
        { // edit mode
            // Edit mode shows no custom actions.
            if (detail.IsCustom) return false;
        }

        // Hide submit_mi_draft button in ME page on web
        if (detail.Name == SUBMIT && !detail.IsCustom) return false;

        return base.DisplayButton(detail);
    }

    internal override void InitVMActionFlyout()
    {
        // The flyout is built only in view mode.
        if (!ViewMode)
            return;

        var actionItems = new List<ActionItem>();
        // For example, a locally created record with a shorter id gets a Go Online item first.
        if (DataContext != null && DataContext.Model != null && DataContext.Model.id.Length < 20) // server Id always has length 20
        {
            ActionItem action = new ActionItem
            {
                Key = GO_ONLINE,
                DisplayName = MessageManager.getMessageCatalogWithDefault(GO_ONLINE, MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"),
                CommandPath = "GoOnlineCommand",
                CommandParameter = "PlacementTargetButton",
                DSButtonStyle = DSButtonStyle.Flyout,
                DSButtonType = DSButtonType.PrimaryButtonS
            };
            actionItems.Add(action);
        }
        foreach (TortenexButton btnControl in DescribePage.TortenexButtons)
        {
            if (!DisplayButton(btnControl.DescribeLayoutAction))
                continue;
            // Null here means BuildAppBarButton vetoed the action after DisplayButton allowed it.
            var btn = BuildAppBarButton(btnControl);
            if (btn == null)
                continue;

            btn.DataContext = DataContext;
            ActionItem actionItem = new ActionItem
            {
                Key = btnControl.DescribeLayoutAction.Name,
                DisplayName = btnControl.DescribeLayoutAction.Label,
                DSButtonStyle = DSButtonStyle.Flyout,
                DSButtonType = DSButtonType.PrimaryButtonS
            };
            // New Key Medical Insight binds through a command path on the view model. Other items
            // keep the built button in ActionTag, and actionItem_Clicked invokes it.
            if (btnControl.DescribeLayoutAction.Name == NEW_KEY_MEDICAL_INSIGHT)
            {
                actionItem.CommandParameter = "PlacementTargetButton";
                actionItem.CommandPath = "Command" + btnControl.DescribeLayoutAction.Name;
            }
            else
            {
                actionItem.ActionTag = btn;
                actionItem.ActionItemClick = actionItem_Clicked;
            }
            // Delete is matched case-insensitively and shown in red.
            actionItem.IsRedColor = btnControl.DescribeLayoutAction.Name.ToLower() == DELETE;
            actionItems.Add(actionItem);
        }
        var sortedEnterpriseActions = new ActionItemsOrdering(actionItems).ItemsInOrder();
        // An empty list leaves ActionFlyoutVM null, which ConstructTitlebar treats as no
        // three-dots menu.
        DataContext.ActionFlyoutVM = sortedEnterpriseActions.Count == 0 ? null : new VMActionItems(DataContext, sortedEnterpriseActions);
    }

    // Simulates a click on the original button held in the Tag property of the clicked action item.
    private void actionItem_Clicked(object actionItemButton, RoutedEventArgs e)
    {
        Button mi = actionItemButton as Button;
        if (mi == null)
            return;

        // Invoking the button through its automation peer runs the button's own click handling, so
        // the flyout item behaves like the original button.
        Button b = mi.Tag as Button;
        if (b != null)
        {
            IInvokeProvider invokeProvider = new ButtonAutomationPeer(b).GetPattern(PatternInterface.Invoke) as IInvokeProvider;
            invokeProvider?.Invoke();
        }
    }

    internal override void ConstructTitlebar(TortenexTitlebar titlebar)
    {
        base.ConstructTitlebar(titlebar);
        // The title bar actions are rebuilt only for a viewed record.
        if (IsEditMode || DataContext == null)
        {
            return;
        }
        var editFlyoutVM = new List<ActionItem>();
        foreach (TortenexButton btnControl in DescribePage.TortenexButtons)
        {
            // Buttons without a name or command binding cannot be placed in the title bar.
            if (string.IsNullOrEmpty(btnControl?.DescribeLayoutAction?.Name) || btnControl.CommandBinding == null)
                continue;
            if (btnControl.DescribeLayoutAction.Name == RECORD_CALL)
            { // move it from flyout to title bar

                // Record Call appears as an accent plus button only when the view model says a
                // call can be created for this event.
                var mMedicalEvent = DataContext?.Model as MMedicalEvent;
                if (mMedicalEvent != null && VMMedicalEvent.IsValidToCreateCall(mMedicalEvent))
                {
                    ActionItem action = new ActionItem
                    {
                        CommandPath = "Command" + btnControl.DescribeLayoutAction.Name,
                        DSButtonStyle = DSButtonStyle.Accent,
                        DSButtonType = DSButtonType.PrimaryButtonS,
                        DSIconType = DSIconType.PlusM
                    };

                    editFlyoutVM.Add(action);
                }
            }
        }
        // The more button is added only if InitVMActionFlyout produced items.
        if (DataContext?.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
        { // 3 dots menu
            var actionItem = buildTitleMoreButton();
            editFlyoutVM.Add(actionItem); // remain all other actions
        }

        // The list is stored on the view model and also set as the right panel's data context,
        // after which the panel's existing buttons are cleared.
        titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, editFlyoutVM);
        titlebar.ClearButonsFromRightPlanel();
    }

    /// <summary>
    /// Required by INotifyBuildTortenexPageFinished; nothing is done when the page build finishes.
    /// </summary>
    public void TortenexBuildPageFinishedNotified(object parameter)
    {
    }

    /// <summary>
    /// Outside Event Management the base rule applies unchanged.
    /// </summary>
    internal override bool HasRecordErrorsButton()
    {
        if (!EMSwitches.IsEventManagementBehavior())
            return base.HasRecordErrorsButton();

        return IsEmDisconnectedStub() || base.HasRecordErrorsButton();
    }

    /// <summary>
    /// Always false, so HasRecordErrorsButton currently returns the base result in both branches.
    /// </summary>
    private bool IsEmDisconnectedStub()
    {
        return false;
    }

    /// <summary>
    /// The interval is whole seconds; for example, 3 makes the message appear as a record error
    /// after three seconds.
    /// </summary>
    private void SetTimerForGreenPillToDisappear(string errMsg, int timeInterval)
    {
        _dispatcherErr = errMsg;
        _dispatcher = new DispatcherTimer();
        _dispatcher.Tick += _dispatcher_Tick;
        _dispatcher.Interval = new TimeSpan(0, 0, timeInterval);
        _dispatcher.Start();
    }

    private void _dispatcher_Tick(object sender, object e)
    {
        // Ignores a tick that arrives after the timer was already handled.
        if (_dispatcher == null)
        {
            return;
        }
        // Stopping, detaching and clearing make the timer fire at most once per call.
        _dispatcher.Stop();
        _dispatcher.Tick -= _dispatcher_Tick;
        _dispatcher = null;

        var vmMedEvent = DataContext as VMMedicalEvent;
        // An empty message or a non-medical-event context adds nothing.
        if (vmMedEvent != null && !string.IsNullOrEmpty(_dispatcherErr))
        {
            vmMedEvent.RecordErrors.Add(_dispatcherErr);
        }
    }
}
