/*
 * Builds the titlebar and actions menu for a survey target page. The titlebar gets a title on the
 * left and, on the right, a cancel button plus a "more" button, which appears only when at least
 * one action applies. The Save, Submit and Update actions are chosen by IsButtonVisible from the
 * survey target model's state. That state includes error and warning flags, view or edit mode,
 * record type, account and target type. The list built while constructing the titlebar is kept and
 * reused for the actions flyout, and is built again if it is still null.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Survey;

namespace SeltaVo.View.Surveys
{
    public class VSurveyTargetPage : TortenexPage
    {
        /// <summary>
        /// The three survey actions whose visibility IsButtonVisible decides.
        /// </summary>
        private enum ButtonType
        {
            Save,
            Submit,
            Update
        }

        /// <summary>
        /// Filled in ConstructTitlebar and reused by InitVMActionFlyout. It is null when the page
        /// has no VMSurveyTarget or model.
        /// </summary>
        private List<ActionItem> _surveyTargetActions;

        public VSurveyTargetPage(DescribePageConfigBase descr) : base(descr) { }
        
        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            // Skips everything unless the titlebar has a VMTortenexTitlebar with a ParentVM; the
            // titlebar is then left as it was.
            if (titlebar == null || titlebar.DataContext == null || titlebar.DataContext is not VMTortenexTitlebar
                                 || (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
            {
                return;
            }

            // Clears earlier content so a repeat call does not add a second title or set of
            // buttons.
            titlebar.CleanTitlebar();

            // Title on the top-left.
            var labelItem = buildTitleForTitleBar(titlebar);
            titlebar.LeftPanel.Children.Add(labelItem);

            // Right-side of the titlebar.
            List<ActionItem> rightPanelActions = new List<ActionItem>();
            var cancelButton = buildTitleCancelItem();
            rightPanelActions.Add(cancelButton);

            this._surveyTargetActions = GetSurveyTargetActionItems();
            // False for both null and an empty list, so the more button appears only when at least
            // one survey action is visible.
            if (_surveyTargetActions?.Count > 0)
            {
                var moreButton = buildTitleMoreButton();
                rightPanelActions.Add(moreButton);
            }

            // The same VMActionItems instance is both the right panel's DataContext and the page
            // view model's TitleBarRightPanelActionsVM.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, rightPanelActions);
            titlebar.ClearButonsFromRightPlanel();
        }

        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();

            // Uses the list cached by ConstructTitlebar when it exists; otherwise builds it now,
            // which may still give null.
            var surveyTargetActions = this._surveyTargetActions ?? GetSurveyTargetActionItems();
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, surveyTargetActions);
        }

        /// <summary>
        /// Gets the Actions Menu list displayed within the Titlebar.
        /// </summary>
        /// <returns>The Actions Menu list.</returns>
        private List<ActionItem> GetSurveyTargetActionItems()
        {
            // Returns null rather than an empty list when there is no survey target model.
            if (DataContext is not VMSurveyTarget vmSurveyTarget || vmSurveyTarget.SurveyTargetModel == null)
            {
                return null;
            }

            // Actions are added in the order Save, Submit, Update. For example, an editable
            // non-anonymous target with a saved picklist record type value gets Save and Submit.
            List<ActionItem> surveyTargetActions = new List<ActionItem>();

            if (IsButtonVisible(ButtonType.Save))
            {
                surveyTargetActions.Add(
                    new ActionItem(null)
                    {
                        Key = "Save",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_SAVE,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Save"),
                        CommandPath = "SaveCommand",
                        DSButtonStyle = DSButtonStyle.Accent,
                        DSButtonType = DSButtonType.Default
                    });
            }

            if (IsButtonVisible(ButtonType.Submit))
            {
                surveyTargetActions.Add(
                    new ActionItem(null)
                    {
                        Key = "Submit",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_SUBMIT,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Submit"),
                        CommandPath = "SubmitCommand",
                        DSButtonStyle = DSButtonStyle.Accent,
                        DSButtonType = DSButtonType.Default
                    });
            }

            if (IsButtonVisible(ButtonType.Update))
            {
                surveyTargetActions.Add(
                    new ActionItem(null)
                    {
                        Key = "Update",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(
                            "UPDATE_RECURRING_SURVEY",
                            MessageCatalogConstants.MSG_CAT_SURVEYS,
                            "Update Responses"),
                        CommandPath = "UpdateCommand",
                        DSButtonStyle = DSButtonStyle.Accent,
                        DSButtonType = DSButtonType.Default
                    });
            }

            return surveyTargetActions;
        }

        private bool IsButtonVisible(ButtonType buttonType)
        {
            // The same VMSurveyTarget and model checks as GetSurveyTargetActionItems, so the
            // method also stands alone.
            var vmSurveyTarget = DataContext as VMSurveyTarget;
            if (vmSurveyTarget == null || vmSurveyTarget.SurveyTargetModel == null)
            {
                return false;
            }
            
            // Disable all buttons if there's an error or a warning.
            if (vmSurveyTarget.SurveyTargetModel.HasError || vmSurveyTarget.SurveyTargetModel.HasWarning)
            {
                return false;
            }
            
            // In view mode only Update can be shown. In edit mode Submit is always shown once the
            // checks above pass, Update never is, and Save depends on the target type.
            if (vmSurveyTarget.SurveyTargetModel.isViewMode)
            {
                if (buttonType == ButtonType.Submit || buttonType == ButtonType.Save)
                {
                    return false;
                }

                // Update needs all three: view mode, record type "recurring__v", and an account
                // value that passes IsSomething.
                if (buttonType == ButtonType.Update &&
                    vmSurveyTarget.SurveyTargetModel.RecordTypeName == "recurring__v" &&
                    vmSurveyTarget.SurveyTargetModel.account__v.IsSomething())
                {
                    return true;
                }
            }
            else
            {
                if (buttonType == ButtonType.Submit)
                {
                    return true;
                }

                if (buttonType == ButtonType.Update)
                {
                    return false;
                }

                if (buttonType == ButtonType.Save)
                {
                    // Anonymous responses never get Save, even with a saved picklist value.
                    if (vmSurveyTarget.SurveyTargetModel.SurveyTargetType == SurveyTargetType.AnonymousResponse)
                    {
                        return false;
                    }
                    
                    // For any other target, Save follows HasSavedPicklistRecordTypeValue.
                    return vmSurveyTarget.SurveyTargetModel.HasSavedPicklistRecordTypeValue;
                }
            }

            // Reached in view mode for an Update that fails the recurring-with-account check.
            return false;
        }

        /// <summary>
        /// Flags whether or not the page contains Record Error button.
        /// </summary>
        internal override bool HasRecordErrorsButton() => true;
    }
}
