/*
 * Date picker field for a call report that, when the call is being created or is in call mode,
 * checks a newly chosen date against the call's selected objectives, uncompleted action items and,
 * for group calls, attendee calls. CreateControlInstance hooks CallBackFunc into the picker. When
 * attendee call dates can be updated, CallBackFunc shows a Yes/No prompt that leads to
 * AllCallObjectivesPrompt or mainCallObjectivePrompt. Otherwise it gives the picker
 * MainCallAlertToRefreshMessage as its confirmation source. Each path that accepts the date sets
 * the picker's Date itself, and only AllCallObjectivesPrompt also moves the child call dates.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SQLite;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utils;
using Tortenex.CrmDesktop.ValroNor.Interfaces;

namespace SeltaVo.View.Call
{
    internal class CallDateOrDateTimePageField : TortenexPageField
    {
        /// <summary>
        /// Kept from CreateControlInstance so the prompt methods can set the picker's Date and
        /// anchor their dialogs to it; it stays null until the control is created.
        /// </summary>
        private FrameworkElement _picker;
        public CallDateOrDateTimePageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// Null when the field has no parent page or the page's DataContext is not a call report.
        /// </summary>
        internal VMCallReport CallReport => Parent?.ParentPage?.DataContext is VMCallReport callReport? callReport : null;

        internal override FrameworkElement CreateControlInstance()
        {
            _picker = base.CreateControlInstance();

            // The callback is wired only for editable fields whose control is a
            // TortenexDateTimePicker on a call report page, so CallBackFunc can rely on CallReport
            // and _picker being set.
            if (!VMField.ReadOnly && _picker is TortenexDateTimePicker picker && CallReport != null)
            {
                picker.CallBack = x => CallBackFunc(x);
            }

            return _picker;
        }

        /// <summary>
        /// Returns true only after the Yes/No dialog has been shown, in which case the dialog
        /// handlers apply the date; every other path returns false.
        /// </summary>
        public bool CallBackFunc(DateTime? range)
        {
            if (!range.HasValue)
            {
                return false;
            }
            // Outside INSERT and CALLMODE nothing is checked and no confirmation function is
            // installed.
            if (CallReport.VMState is eObjectState.INSERT or eObjectState.CALLMODE)
            {
                //Two part alert
                if (CallReport.GroupUniqueCallWithAttendee &&
                    CallReport.CanUpdateChildCallDates(range) &&
                    VMCallUtils.IsCallBackDatingValid(range.Value))
                {
                    // The localized title falls back to the given English text when the catalog
                    // has no entry.
                    string title = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_CALLREPORT_DATETIME_COPY,
                        MessageCatalogConstants.MSG_CAT_CALLREPORT,
                        "Update Datetime of Attendee Calls?");
                    // The first handler updates the main call and the attendee calls; the second
                    // updates only the main call.
                    new TortenexWarningYesNo(title, 
                        (_, _) =>
                        {
                            AllCallObjectivesPrompt(range.Value);
                        },
                        (_, _) =>
                        {
                            mainCallObjectivePrompt(range.Value);
                        }).Show(_picker);

                    return true;
                }
                (_picker as TortenexDateTimePicker).ConfirmationMessageFunc = x => MainCallAlertToRefreshMessage(x);
                // Reached when the attendee update does not apply; the confirmation function
                // installed just before lets the picker ask MainCallAlertToRefreshMessage for a
                // warning about the main call only.
                return false;
            }
            return false;

        }

        /// <summary>
        /// Sets the picker's Date and copies the date to child calls, first asking the user for
        /// confirmation when the date would leave selected objectives or open action items out of
        /// range.
        /// </summary>
        public void AllCallObjectivesPrompt(DateTime newDateTime)
        {
            if (_picker is not TortenexDateTimePicker dateTimePicker)
            {
                return;
            }

            // An objective is out of range when its from date is after the new day or its to date
            // is before it, compared by date only. For example, an objective running from day 5 to
            // day 10 is invalid for day 12. In group calls, any attendee with an invalid objective
            // also counts.
            bool hasInvalidObjectives =
                CallReport.CallObjectives.Any(x =>
                    x?.Objective != null
                    && x.Selected
                    && ((x.Objective.from_date__v.HasValue && x.Objective.from_date__v.Value.Date > newDateTime.Date)
                        || (x.Objective.to_date__v.HasValue && x.Objective.to_date__v.Value.Date < newDateTime.Date)))
                || (CallReport.IsGroupUnique
                    && CallReport.Attendees.Any(x => x.HasInvalidCallObjectives(newDateTime)));

            // Only uncompleted, selected action items are checked, and only when the call has an
            // action item view model. An item is out of range when it starts after the new day or
            // is due before it.
            bool hasInvalidCallTasks =
                CallReport.VMCallActionItems != null
                && CallReport.VMCallActionItems.UncompletedSelectedActionItems.Any(callActionItem =>
                    (callActionItem.ActionItem.start_date__v.HasValue
                        && callActionItem.ActionItem.start_date__v.Value.Date > newDateTime.Date)
                    || (callActionItem.ActionItem.due_date__v.HasValue
                        && callActionItem.ActionItem.due_date__v.Value.Date < newDateTime.Date));

            if (hasInvalidObjectives || hasInvalidCallTasks)
            {

                // Plural labels come from object metadata, with the API name as a fallback, and
                // are joined action items first, for example "Action Items, Call Objectives".
                string title = VaultCrmCommonMessageManager.RemoveMessage;
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
                
                var listOfObjects = new List<string>();
                if (hasInvalidCallTasks)
                    listOfObjects.Add(metadataProvider.GetDescribeObjectResult("action_item__v")?.LabelPlural ?? "action_item__v");
                if (hasInvalidObjectives)
                    listOfObjects.Add(metadataProvider.GetDescribeObjectResult("call_objective__v")?.LabelPlural ?? "call_objective__v");

                string message = CoreMessageManager.FormatAlertToRefreshListCriteriaMessage(
                    string.Join(", ", listOfObjects));

                // Cancelling leaves both the picker and the child calls unchanged.
                new TortenexWarningContinueCancel(title, message,
                    (_, _) =>
                    {
                        dateTimePicker.Date = newDateTime;
                        CallReport.UpdateChildCallDates(newDateTime);
                    },
                    (_, _) => 
                    {
                        // DO NOTHING 

                    }).Show(_picker);
            }
            else
            {
                // With nothing out of range, the date is applied and copied to child calls without
                // any prompt.
                dateTimePicker.Date = newDateTime;
                CallReport.UpdateChildCallDates(newDateTime);
            }
        }

        /// <summary>
        /// Builds the warning content for a date change on the main call alone, or returns null
        /// when nothing would be out of range. Unlike AllCallObjectivesPrompt, it ignores attendee
        /// objectives.
        /// </summary>
        public TortenexWarningContentHolder MainCallAlertToRefreshMessage(DateTime range)
        {
            // Uses the same date-only range rules as AllCallObjectivesPrompt.
            bool hasInvalidObjective = CallReport.CallObjectives.Any(x =>
                x?.Objective != null
                && x.Selected
                && ((x.Objective.from_date__v.HasValue && x.Objective.from_date__v.Value.Date > range.Date)
                    || (x.Objective.to_date__v.HasValue && x.Objective.to_date__v.Value.Date < range.Date)));

            bool hasInvalidCallTask = CallReport.VMCallActionItems != null
                && CallReport.VMCallActionItems.UncompletedSelectedActionItems.Any(callActionItem =>
                    (callActionItem.ActionItem.start_date__v.HasValue
                        && callActionItem.ActionItem.start_date__v.Value.Date > range.Date)
                    || (callActionItem.ActionItem.due_date__v.HasValue
                        && callActionItem.ActionItem.due_date__v.Value.Date < range.Date));

            if (hasInvalidObjective || hasInvalidCallTask)
            {

                string title = VaultCrmCommonMessageManager.RemoveMessage;
                var metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

                var listOfObjects = new List<string>();
                if (hasInvalidCallTask)
                    listOfObjects.Add(metadataProvider.GetDescribeObjectResult("action_item__v")?.LabelPlural ?? "action_item__v");
                if (hasInvalidObjective)
                    listOfObjects.Add(metadataProvider.GetDescribeObjectResult("call_objective__v")?.LabelPlural ?? "call_objective__v");

                string message = CoreMessageManager.FormatAlertToRefreshListCriteriaMessage(
                    string.Join(", ", listOfObjects));

                return new TortenexWarningContentHolder()
                {
                    Title = title,
                    Message = message,
                    PrimaryButtonLabel = CommonMessageManager.ContinueMessage,
                    SecondaryButtonLabel = CommonMessageManager.CancelMessage
                };
            }
            else
            {
                // A null result tells callers that no confirmation is needed.
                return null;
            }
        }

        /// <summary>
        /// Applies the date to the main call only, asking first when MainCallAlertToRefreshMessage
        /// returns warning content; child call dates are never touched here.
        /// </summary>
        public void mainCallObjectivePrompt(DateTime newDateTime)
        {
            if (_picker is not TortenexDateTimePicker dateTimePicker)
            {
                return;
            }

            var contentHolder = MainCallAlertToRefreshMessage(newDateTime);

            if (contentHolder != null)
            {
                new TortenexWarning(contentHolder,
                    (_, _) =>
                    {
                        dateTimePicker.Date = newDateTime;
                    },
                    (_, _) =>
                    {
                        // DO NOTHING 
                    }).Show(_picker);
            }
            else
            {
                dateTimePicker.Date = newDateTime;
            }
        }
    }
}
