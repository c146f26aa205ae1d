/*
 * Defines the commands a survey target page binds to: cancel, save, submit, close overlay and
 * start a late update. Save and Submit both set _statusOverride, clear RecordErrors and call
 * Validate, which picks its checks from that status in the other part of this class. They reset
 * update mode and navigate away only when validation passes and DoSave returns true. Update builds
 * a fresh copy of the current target with CopySurveyTarget, links it back to the original by id,
 * and opens the execution page with it. Each property getter returns a new RelayCommand instance
 * every time it is read.
 */
using System.Linq;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Utility;

namespace SeltaVo.ViewModel.Survey;

public partial class VMSurveyTarget : VMBase
{
    /// <summary>
    /// Cancel leaves update mode without saving and navigates to ReturnState when one is set,
    /// otherwise back. In overlay mode it also clears QuestionsLoadedInOverlayMode, and it closes
    /// the overlay only when the close button is shown.
    /// </summary>
    public override RelayCommand Commandcancel__v
    {
        get
        {
            return new RelayCommand(() =>
            {

                if (SurveyTargetModel.IsUpdateModeActive)
                {
                    SurveyTargetModel.IsUpdateModeActive = false;
                }
                if (ReturnState != null)
                {
                    NavigationService.NavigateTo(ReturnState);
                }
                else
                {
                    NavigationService.GoBack();
                }
                if (IsInOverlayMode)
                {
                    QuestionsLoadedInOverlayMode = false;
                    if (ShowOverlayCloseButton)
                    {
                        CloseOverlay.Execute(null);
                    }
                }
            });
        }
    }

    /// <summary>
    /// Closes the overlay through the OverlayController from the service locator, then runs Cleanup
    /// on this view model, so cleanup happens after the overlay is gone.
    /// </summary>
    public override RelayCommand CloseOverlay
    {
        get
        {
            return new RelayCommand(() =>
            {
                var overlayController = ServiceLocator.Current.GetInstance<OverlayController>();
                overlayController.CloseOverlay();
                Cleanup();
            });
        }
    }

    public RelayCommand SubmitCommand
    {
        get
        {
            return new RelayCommand(() =>
            {
                // This must be set before Validate, because SurveyCustomValidations reads it to
                // run the submit checks: required answers plus number limits. DoSave later copies
                // it into survey_target_status__v.
                _statusOverride = "submitted__v";
                RecordErrors.Clear();
                if (!Validate())
                {
                    ShowError = true;
                    return;
                }

                ShowError = false;

                // If this is a Suggestion for Coaching, then Submitted status on it should
                // do a binary yes/no feedback.
                var isSuggestionCompletion = true;
                // A coaching target tied to a suggestion records binary feedback on that
                // suggestion before saving. If the suggestion can't be loaded or has no object
                // type, no feedback is created and submission continues.
                if (SurveyTargetModel.SurveyTargetType == SurveyTargetType.Coaching &&
                    !string.IsNullOrEmpty(SurveyTargetModel.suggestion__v))
                {
                    MSuggestion suggestion = (DataServiceUtils.GetObjectFromId("suggestion__v",
                        SurveyTargetModel.suggestion__v) as MSuggestion);
                    if (suggestion != null && !string.IsNullOrEmpty(suggestion.object_type__v))
                    {
                        string sourceObjType = MetadataProvider.GetObjectTypeApiNameById(suggestion.object_type__v, "suggestion__v");
                        if (sourceObjType.IsSomething())
                        {
                            // Source object types outside the switch keep
                            // SuggestionRecordType.None and are still passed on to
                            // CreateSuggestionFeedbackRecord.
                            SuggestionRecordType recordType = SuggestionRecordType.None;
                            switch (sourceObjType)
                            {
                                case "call__v":
                                    recordType = SuggestionRecordType.Call;
                                    break;
                                case "insight__v":
                                    recordType = SuggestionRecordType.Insight;
                                    break;
                                case "email__v":
                                    recordType = SuggestionRecordType.Email;
                                    break;
                                case "call_objective__v":
                                    recordType = SuggestionRecordType.CallObjective;
                                    break;
                            }
                            isSuggestionCompletion = SuggestionUtils.CreateSuggestionFeedbackRecord(recordType, suggestion);
                        }
                    }
                }

                // When feedback creation returns false, nothing is saved and the page stays open.
                if (!isSuggestionCompletion)
                {
                    return;
                }

                // A failed save leaves update mode and the current page unchanged.
                if (!DoSave())
                {
                    return;
                }
                SurveyTargetModel.IsUpdateModeActive = false;
                if (ReturnState != null)
                {
                    NavigationService.NavigateTo(ReturnState);
                }
                else
                {
                    NavigationService.GoBack();
                }
            });
        }
    }

    /// <summary>
    /// Save uses the "saved__v" rule set, which checks only number format and range and not
    /// required answers. This lets a partly answered survey be stored.
    /// </summary>
    public virtual RelayCommand SaveCommand
    {
        get
        {
            return new RelayCommand(() =>
            {
                RecordErrors.Clear();
                _statusOverride = "saved__v";
                if (!Validate())
                {
                    ShowError = true;
                    return;
                }

                ShowError = false;
                // As with Submit, navigation stops if DoSave returns false.
                if (!DoSave())
                {
                    return;
                }
                SurveyTargetModel.IsUpdateModeActive = false;
                // In overlay mode ReturnState is ignored. With a close button the state goes back
                // to Normal and the overlay closes; without one the page navigates back.
                if (IsInOverlayMode)
                {
                    QuestionsLoadedInOverlayMode = false;
                    if (ShowOverlayCloseButton)
                    {
                        VMState = eObjectState.Normal;
                        CloseOverlay.Execute(null);
                    }
                    else
                    {
                        NavigationService.GoBack();
                    }
                }
                else if (ReturnState != null)
                {
                    NavigationService.NavigateTo(ReturnState);
                }
                else
                {
                    NavigationService.GoBack();
                }
            });
        }
    }

    //reload record with empty response for late submit.
    public RelayCommand UpdateCommand
    {
        get
        {
            // Late update: opens the execution page on a pending copy in update mode. If the clone
            // fails, nothing happens.
            return new RelayCommand(() =>
            {
                var targetCopy = CopySurveyTarget();
                if (targetCopy == null)
                {
                    return;
                }

                targetCopy.survey_target_status__v = "pending__v";
                targetCopy.IsUpdateModeActive = true;
                // InitializeDataFromSurveyQuestionObject queries question_response__v by this id
                // to reuse earlier answers whose question text, type and choices still match.
                targetCopy.UpdateResponseSurveyTargetReference = SurveyTargetModel.id;
                if (string.IsNullOrEmpty(targetCopy.entity_reference_id__v))    // Starting with v21.2, the entity_reference_id__v field needs to filled in for the execution
                {
                    targetCopy.entity_reference_id__v = SurveyTargetModel.account__v;
                }

                var navService = ServiceLocator.Current.GetInstance<INavigationService>();
                navService.Navigate("SurveyTargetExecutionPage", targetCopy);
            });
        }
    }

    // Make a copy of the survey target for updating
    protected SeltaVo.Model.MSurveyTarget CopySurveyTarget()
    {
        // The copy starts from Clone and returns null when the result is not an MSurveyTarget.
        SeltaVo.Model.MSurveyTarget copyTarget = (SurveyTargetModel.Clone() as SeltaVo.Model.MSurveyTarget);
        if (copyTarget == null)
        {
            return null;
        }

        // Fields picked by ShouldSkipCopyingField are reset to their defaults: the named system,
        // score and call fields, every unique field and dependent picklists.
        var fieldsToSkipCopying = MetadataProvider.GetObjectFields("survey_target__v").Where(ShouldSkipCopyingField);
        foreach (var field in fieldsToSkipCopying)
        {
            copyTarget.SetFieldDefaultValue(field);
        }

        // Children are cleared so the old question responses don't travel with the copy. New
        // responses are built when the execution page loads.
        copyTarget.Children.Clear();
        copyTarget.IsNew_vod = true;
        // One new mobile id serves as both id and mobile_id__v. The owner becomes the current
        // user, or null when metadata or user info is missing.
        copyTarget.id = copyTarget.mobile_id__v = SeltaVo.Model.SObject.GetNewMobileID();
        copyTarget.external_id__v = null;
        copyTarget.ownerid__v = (MetadataProvider?.GetUserInfo()?.userId);

        return copyTarget;
    }
}
