/*
 * Backs the edit screen for a medical_insight__v record, which may be opened from a parent call
 * report passed in through InitInstance. After initialization, a new record is logged and given
 * the parent call's date. Save runs Validate, which tries clone-based validation, falls back to
 * the offline rules, and scans text fields for restricted words only if no errors remain. DoSave
 * then sets the status from the current command, calls the base save and writes an activity log
 * entry, and Save closes the overlay or navigates back. Fields flagged by the restricted-word scan
 * are remembered, so the next Validate clears their errors first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Core;
using Tortenex.CrmDesktop.Common.Exceptions;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Logging;
using SeltaVo.FilteringSortingModel;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.TortenexNavigation;

namespace SeltaVo.ViewModel.MedicalInsights
{
    internal class VMMedicalInsight : VMBase
    {
        private ICrmDesktopRemoteSignatureService _desktopCommincationService;

        /// <summary>
        /// Filled on the first read of ObjectTypes and reused afterwards; it holds only the
        /// creatable object types of medical_insight__v.
        /// </summary>
        private List<ObjectType> _objectTypes;
        public List<ObjectType> ObjectTypes =>
            _objectTypes ?? (_objectTypes = MetadataProvider.GetObjectTypes("medical_insight__v", ObjectTypeFilter.Creatable).ToList());

        public MMedicalInsight MedicalInsight => Model as MMedicalInsight;

        public VMCallReport CallReport { get; private set; }

      
        public RelayCommand Commandsave__v { get; }
        public RelayCommand Commandsubmit__v { get; }

        /// <summary>
        /// Holds the names of fields the restricted-word check has flagged. Entries are added but
        /// never removed here, so every later Validate clears the errors on these fields before
        /// checking again.
        /// </summary>
        private HashSet<string> _restrictWordsToClear = new HashSet<string>();

        public VMMedicalInsight()
        {
            // Calls Save with its default arguments, so validation runs and auto-send is allowed.
            Commandsave__v = new RelayCommand(() => Save());
            Commandsubmit__v = new RelayCommand(SubmitAction);
        }

        internal override void InitInstance(Dictionary<string, object> initParams)
        {
            base.InitInstance(initParams);
            // Comparing with true covers both a null dictionary (the ?. gives null) and a missing
            // key; a value of another type leaves CallReport null.
            if (initParams?.TryGetValue("ParentCallReport", out object obj) == true)
            {
                CallReport = obj as VMCallReport;
            }
        }

        internal override void PostInitInstance()
        {
            base.PostInitInstance();

            if (MedicalInsight?.IsNew_vod == true)
            {
                ActivityLog.updateActionLog("Create", "medical_insight__v", "Create Medical Insight with Mobile ID = " + MedicalInsight.mobile_id__v);
                // Only a new record takes the call's date. With no parent call, or a call without
                // a date, date__v keeps its current value.
                var parentCallDate = CallReport?.Call?.call_date__v;
                if (parentCallDate != null)
                    MedicalInsight.date__v = parentCallDate.Value;
            }
        }

        public override bool Validate(bool usePageLayout = false, bool useCloneValidation = true)
        {
            if (Model == null)
            {
                return false;
            }

            // Clearing these first lets a field lose its restricted-word error once the word is
            // gone; otherwise the old message would stay after the text is fixed.
            foreach (string restrictFieldNameToClear in _restrictWordsToClear)
            {
                ClearFieldError(restrictFieldNameToClear);
            }

            // Any exception from clone validation is caught and the offline rules run instead, so
            // a failing clone check never stops validation.
            if (useCloneValidation && HasValidationRules())
            {
                try
                {
                    ValidateByClone(usePageLayout);
                }
                catch
                {
                    RunOfflineValidationRules(usePageLayout);
                }
            }
            else
            {
                RunOfflineValidationRules(usePageLayout);
            }

            // The restricted-word check is skipped when the earlier validation already left
            // errors.
            if (RecordErrors.Count == 0)
            {
                CustomValidations();
            }

            return RecordErrors.Count == 0;
        }
        public override void Save(bool validate = true, bool allowAutoSend = true)
        {
            
            
            // With validate set to false, the record is saved with no checks at all.
            if (validate && !Validate())
            {
                return;
            }

            if (DoSave(allowAutoSend))
            {
                // In overlay mode with a close button, a command other than Submit puts the view
                // back in Edit state and closes the overlay, while Submit navigates back. In
                // overlay mode without a close button, the code calls GoBack on the navigation
                // service; outside overlay mode it calls NavigateBack.
                if (IsInOverlayMode)
                {
                    if (ShowOverlayCloseButton)
                    {
                        if (CommandName != KnownCommand.Submit)
                        {
                            VMState = Metadata.eObjectState.Edit;
                            CloseOverlay.Execute(null);
                        }
                        else
                        {
                            NavigationService.GoBack();
                        }
                    }
                    else
                    {
                        NavigationService.GoBack();
                    }
                }
                else
                {
                    NavigateBack();
                }
            }
        }
        public override void CustomValidations()
        {
            base.CustomValidations();

            // If there is no regex, or its text is empty, no restricted words are configured and
            // the whole check is skipped.
            var restrictedWordsRegex = ApprovedEmailUtils.GetRestrictedWordsRegex("kmi_restricted_words_messages__v", "tortenex_settings__v");
            var restrictedWordsText = restrictedWordsRegex?.ToString();
            if (!string.IsNullOrEmpty(restrictedWordsText))
            {
                DescribeObjectResult objectDescribeMetadata = MetadataProvider.GetDescribeObjectResult(Model.SObjName, null);
                if (objectDescribeMetadata != null)
                {
                    const string defaultErrorMessage = "\"{0}\" is a restricted word or phrase in the {1} field that cannot be captured in a Key Medical Insight.";
                    var restrictedWordsErrorMessage = MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MEDICAL_INSIGHTS_RESTRICTED_WORDS_ERROR,
                        MessageCatalogConstants.MSG_CAT_MEDICAL,
                        defaultErrorMessage);

                    foreach (var field in objectDescribeMetadata.Fields)
                    {
                        string fieldName = field.Name;

                        switch (field.Type)
                        {
                            case (FieldType.String):
                            case (FieldType.LongText):
                                string fieldValue = Model.GetValue(fieldName) as string;
                                if (!string.IsNullOrEmpty(fieldValue))
                                {
                                    if (fieldName == "description__v")
                                    {
                                        // The description holds HTML. Tags become spaces, then the
                                        // result is trimmed and entities are decoded before
                                        // matching. For example, "<p>A&amp;B</p>" becomes "
                                        // A&amp;B " and then "A&B".
                                        fieldValue = WebUtility.HtmlDecode(Regex.Replace(fieldValue, "<[^>]+>", " ").Trim());
                                    }

                                    // Each cleaned-up match adds its own error, so a field with
                                    // two restricted words gets two messages. Slot 0 of the format
                                    // is the word and slot 1 is the field label.
                                    foreach (var restrictedWord in ApprovedEmailUtils.CleanUpRestrictedWordMatches(restrictedWordsRegex.Matches(fieldValue)))
                                    {
                                        var exceptionMessage = string.Format(restrictedWordsErrorMessage, restrictedWord, field.Label);
                                        RecordErrors.Add(exceptionMessage);
                                        SetFieldError(field, exceptionMessage);

                                        //mark the field to resolve exception and clear the field error with the exception
                                        _restrictWordsToClear.Add(field.Name);
                                    }
                                }

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies account__v into entity_reference_id__v; without a MedicalInsight model it does
        /// nothing.
        /// </summary>
        public void PreSaveStamp()
        {
            if (MedicalInsight != null)
            {
                MedicalInsight.entity_reference_id__v = MedicalInsight.account__v;
            }
        }

        public override bool DoSave(Boolean allowAutoSend = true)
        {
            if (MedicalInsight != null)
            {
                // The status is set before base.DoSave so it is saved with the record. A command
                // other than Save or Submit leaves the status unchanged.
                if (CommandName == KnownCommand.Save)
                {
                    MedicalInsight.medical_insight_status__v = "saved__v";
                }
                else if (CommandName == KnownCommand.Submit)
                {
                    MedicalInsight.medical_insight_status__v = "submitted__v";
                }
            }

            bool result = base.DoSave(allowAutoSend);
            // The log entry is written only after a successful save, and its action name follows
            // the same command check as the status.
            if (result && MedicalInsight != null)
            {
                if (CommandName == KnownCommand.Save)
                {
                    ActivityLog.updateActionLog("Save", "medical_insight__v", "Save Medical Insight with id = " + MedicalInsight.id + ", Mobile ID = " + MedicalInsight.mobile_id__v);
                }
                else if (CommandName == KnownCommand.Submit)
                {
                    ActivityLog.updateActionLog("Submit", "medical_insight__v", "Submit Medical Insight with id = " + MedicalInsight.id + ", Mobile ID = " + MedicalInsight.mobile_id__v);
                }
            }

            return result;
        }

        public override void Delete(bool goBack)
        {
            // The delete entry is logged after base.Delete, and only while the model is still
            // present, since its id and mobile ID are read from it.
            base.Delete(goBack);
            if (MedicalInsight != null)
            {
                ActivityLog.updateActionLog("Delete", "medical_insight__v", "Delete Medical Insight with id = " + MedicalInsight.id + ", Mobile ID = " + MedicalInsight.mobile_id__v);
            }
        }

        protected override void InitDataService()
        {
            base.InitDataService();

            if (DataSvc.SelectFields != null)
            {
                // Adds medical_insight_status__v to the fields the data service selects, so the
                // status is among the fields fetched. If SelectFields is null, nothing is added.
                DataSvc.SelectFields.UnionWith(new HashSet<string>() { "medical_insight_status__v" });
            }
        }

    }
}
