/*
 * Detail page for an advanced coaching report survey target that decides which report actions to
 * offer and places them in the title bar and the action flyout. ConstructTitlebar computes the
 * actions, caches them in _coachingReportActions and adds a more-actions button only when there is
 * at least one action. InitVMActionFlyout reuses that cache or computes the list again.
 * GetCoachingReportActionItems asks IsButtonVisible about each candidate action, which checks the
 * survey target's report status, whether the signed-in user is the report's employee, and what the
 * layout and field metadata allow.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.CoachingReports;

#nullable disable

namespace SeltaVo.View.CoachReporting
{
    public class VCoachReportDetailPage : TortenexPage
    {
        /// <summary>
        /// Lists the candidate actions tested by IsButtonVisible. GetCoachingReportActionItems adds
        /// them in the order Save, SaveComment, SendToEmployee, Complete, Clone, Recall.
        /// </summary>
        private enum ButtonType
        {
            SendToEmployee,
            Save,
            SaveComment,
            Recall,
            Complete,
            Clone
        }

        /// <summary>
        /// Null until ConstructTitlebar runs. It stays null after that call when the data context
        /// is not the survey page view model or has no survey target.
        /// </summary>
        private List<ActionItem> _coachingReportActions = null;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VCoachReportDetailPage(DescribePageConfigBase descr)
        :
        base(descr)
        {
        }

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            // Returns without touching the title bar unless its DataContext is a
            // VMTortenexTitlebar that has a parent view model.
            if (titlebar == null ||
                titlebar.DataContext == null ||
                !(titlebar.DataContext is VMTortenexTitlebar) ||
                (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
            {
                return;
            }

            titlebar.CleanTitlebar();
            var title = buildTitleForTitleBar(titlebar);
            titlebar.LeftPanel.Children.Add(title);

            // The cancel item is always first. A null or empty action list gives no more-actions
            // button, because the null-conditional comparison then evaluates to false.
            List<ActionItem> rightPlanelActions = new List<ActionItem>();
            rightPlanelActions.Add(buildTitleCancelItem());
            _coachingReportActions = GetCoachingReportActionItems();
            if (_coachingReportActions?.Count > 0)
            {
                var moreActionsButton = buildTitleMoreButton();
                rightPlanelActions.Add(moreActionsButton);
            }

            // The same VMActionItems instance becomes both the page view model's
            // TitleBarRightPanelActionsVM and the right panel control's DataContext.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, rightPlanelActions);
            titlebar.ClearButonsFromRightPlanel();
        }

        internal override void InitVMActionFlyout()
        {
            // Base setup runs first, and then ActionFlyoutVM is replaced with the coaching report
            // actions. A list computed here is not stored in the cache.
            base.InitVMActionFlyout();

            List<ActionItem> currObjActions = _coachingReportActions == null ? GetCoachingReportActionItems() : _coachingReportActions;
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, currObjActions);
        }

        /// <summary>
        /// Returns null when there is no survey page view model or survey target. Returns an empty
        /// list when no object type is found for coaching_report__v and survey_target__v. Save and
        /// SaveComment take their labels from the message catalog, with Save as the fallback. The
        /// other actions take the label of the matching survey_target__v layout action and are
        /// skipped when that action is missing; Clone's label comes from the copy__v layout action.
        /// </summary>
        private List<ActionItem> GetCoachingReportActionItems()
        {
            var pageActions = new List<ActionItem>();

            if (!(this.DataContext is VMAdvCoachingReportSurveyPage pageContext) || pageContext.SurveyTargetModel == null)
            {
                return null;
            }
            var objType = _metadataProvider.GetObjectTypeByApiName("coaching_report__v", "survey_target__v");
            if (objType == null)
            {
                return pageActions;
            }
            if (IsButtonVisible(ButtonType.Save))
            {
                pageActions.Add(new ActionItem() { Key = "Save", DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save"), CommandPath = "SaveCommand", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
            }

            if (IsButtonVisible(ButtonType.SaveComment))
            {
                pageActions.Add(new ActionItem() { Key = "SaveComment", DisplayName = MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save"), CommandPath = "SaveCommentCommand", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
            }

            if (IsButtonVisible(ButtonType.SendToEmployee))
            {
                var layoutAction = _metadataProvider.GetDescribeLayoutAction("survey_target__v", objType.Id, "send_to_employee__v");
                if (layoutAction != null)
                {
                    pageActions.Add(new ActionItem() { Key = "SendToEmployee", DisplayName = layoutAction.Label, CommandPath = "Commandsend_to_employee__v", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
                }
            }

            if (IsButtonVisible(ButtonType.Complete))
            {
                var layoutAction = _metadataProvider.GetDescribeLayoutAction("survey_target__v", objType.Id, "complete__v");
                if (layoutAction != null)
                {
                    pageActions.Add(new ActionItem() { Key = "Complete", DisplayName = layoutAction.Label, CommandPath = "Commandcomplete__v", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
                }
            }

            if (IsButtonVisible(ButtonType.Clone))
            {
                 var layoutAction = _metadataProvider.GetDescribeLayoutAction("survey_target__v", objType.Id, "copy__v");
                if (layoutAction != null)
                {
                    pageActions.Add(new ActionItem() { Key = "Clone", DisplayName = layoutAction.Label, CommandPath = "Commandclonethis__v", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
                }
            }

            if (IsButtonVisible(ButtonType.Recall))
            {
                var layoutAction = _metadataProvider.GetDescribeLayoutAction("survey_target__v", objType.Id, "recall__v");
                if (layoutAction != null)
                {
                   pageActions.Add(new ActionItem() { Key = "Recall", DisplayName = layoutAction.Label, CommandPath = "Commandrecall__v", DSButtonStyle = DSButtonStyle.Attention, DSButtonType = DSButtonType.Round });
                }
            }
            return pageActions;
        }

        private bool IsButtonVisible(ButtonType buttonType)
        {
            if (!(this.DataContext is VMAdvCoachingReportSurveyPage pageContext) || pageContext.SurveyTargetModel == null)
            {
                return false;
            }
            // Every button is hidden while the survey target has an error or a warning, before any
            // status check runs.
            if (pageContext.SurveyTargetModel.HasError || pageContext.SurveyTargetModel.HasWarning)
            {
                return false;
            }
            switch (buttonType)
            {
                case ButtonType.Save:
                    if (pageContext.SurveyTargetModel.report_status__v == "in_progress__v")
                    {
                        return true;
                    }
                    break;
                // SaveComment needs all of the following: status under_employee_review__v, both
                // employee comment fields present on survey_target__v, employee_comment__v on the
                // layout for the target's object type, the signed-in user as the report's
                // employee, and comments set to optional or required.
                case ButtonType.SaveComment:
                    var allowEmployeeCommentsSection = _metadataProvider.IsFieldOnLayout("survey_target__v", pageContext.SurveyTargetModel.object_type__v,
                    "employee_comment__v");
                    var employeeCommentFieldExists = _metadataProvider.GetObjectField("employee_comment__v", "survey_target__v") != null;
                    var enableEmployeeCommentField = _metadataProvider.GetObjectField("enable_employee_comment__v", "survey_target__v") != null;

                    var isOwner = pageContext.SurveyTargetModel.employee__v == _metadataProvider.GetUserInfo().userId;
                    if (pageContext.SurveyTargetModel.report_status__v == "under_employee_review__v"
                        &&
                        employeeCommentFieldExists
                        &&
                        enableEmployeeCommentField
                        &&
                        allowEmployeeCommentsSection
                        &&
                        isOwner)
                        {
                            if (pageContext.SurveyTargetModel.enable_employee_comment__v == "comment_optional__v"
                            ||
                            pageContext.SurveyTargetModel.enable_employee_comment__v == "comment_required__v")
                            {
                                return true;
                            }
                        }
                    break;
                // Unlike the other layout checks, this one uses the object name and type of
                // pageContext.Model rather than those of SurveyTargetModel.
                case ButtonType.SendToEmployee:
                    if (pageContext.SurveyTargetModel.report_status__v == "in_progress__v" &&
                    AdvCoachingReportUtils.HasButtonOnLayout(pageContext.Model.SObjName, "send_to_employee__v", pageContext.Model.object_type__v))
                    {
                        return true;
                    }
                    break;
                // Recall is for someone other than the report's employee, while the report is
                // under employee review and has no recalled time yet.
                case ButtonType.Recall:
                    if (pageContext.SurveyTargetModel.report_status__v ==  "under_employee_review__v")
                    {
                        if (pageContext.SurveyTargetModel.recalled_datetime__v == null)
                        {
                            if (AdvCoachingReportUtils.HasButtonOnLayout(pageContext.SurveyTargetModel.SObjName, "recall__v", pageContext.SurveyTargetModel.object_type__v)
                                && pageContext.SurveyTargetModel.employee__v != _metadataProvider.GetUserInfo().userId)
                            {
                                return true;
                            }
                        }
                    }
                    break;
                // Clone is offered on completed or recalled reports to users other than the
                // employee, when copy__v is on the layout and the parent survey is published and
                // current. Both date comparisons allow equality, so a survey whose start day or
                // end day is today still counts as current.
                case ButtonType.Clone:
                    var now = UserDateUtils.UserToday;
                    if (pageContext.SurveyTargetModel.report_status__v == "completed__v" || pageContext.SurveyTargetModel.report_status__v == "recalled__v")
                    {
                        if (pageContext.SurveyTargetModel.employee__v != _metadataProvider.GetUserInfo().userId &&
                            AdvCoachingReportUtils.HasButtonOnLayout(pageContext.SurveyTargetModel.SObjName, "copy__v", pageContext.SurveyTargetModel.object_type__v) &&
                            pageContext.ParentSurvey.survey_status__v == "published__v" &&
                            pageContext.ParentSurvey.start_date__v.Value.Date.CompareTo(now) <= 0 &&
                            now.CompareTo(pageContext.ParentSurvey.end_date__v.Value.Date) <= 0)
                        {
                            return true;
                        }
                    }
                    break;
                // Complete needs the same review status as Recall and the complete__v button on
                // the layout, but only the report's own employee sees it.
                case ButtonType.Complete:
                    if (pageContext.SurveyTargetModel.report_status__v == "under_employee_review__v" && AdvCoachingReportUtils.HasButtonOnLayout(pageContext.SurveyTargetModel.SObjName, "complete__v", pageContext.SurveyTargetModel.object_type__v) && pageContext.SurveyTargetModel.employee__v == _metadataProvider.GetUserInfo().userId)
                    {
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Always reports true to the base page.
        /// </summary>
        internal override Boolean HasRecordErrorsButton()
        {
            return true;
        }

    }
}
