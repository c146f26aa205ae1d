/*
 * Prepares a modal that asks for notes on a data change request before it is saved. Initialize
 * must run first: it loads header labels and messages from metadata, takes the DCR from the base
 * view model, gathers updated lines flagged for notes and, when the DCR record type resolves,
 * reads the notes field and whether the layout requires it. When the modal finishes with a
 * positive result, AfterModalFinished calls Save, which checks the required notes before executing
 * NegativeCmd. Initialize and Save both write ErrorMessage: the first sets a prompt, the second
 * clears it or swaps in the required-field message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using ReactiveUI.Fody.Helpers;

namespace SeltaVo.ViewModel.Network
{
    /// <summary>
    /// View model for the DCR notes popup. Holds the DCR to be saved and
    /// the modified lines whose "Include In Notes" flag is set.
    /// </summary>
    public class VMDCRNotes : ModalVM
    {
        private IMetadataProvider _metadataProvider;
        private string _fieldRequestMessage;

        public VMDCRNotes(IMetadataProvider MetadataProvider)
        {
            _metadataProvider = MetadataProvider;
            DCRLines = new DynamicData.Binding.ObservableCollectionExtended<MDataChangeRequestLine>();
            // Default editor height; Initialize raises it only when the layout marks notes as
            // required.
            DisplayLines = 4;
        }

        [Reactive]
        public MDataChangeRequest DCR { get; private set; }

        [Reactive]
        public DynamicData.Binding.ObservableCollectionExtended<MDataChangeRequestLine> DCRLines { get; }

        [Reactive]
        public Field NotesField { get; set; }

        // Mark the notes field as required
        [Reactive]
        public bool NotesRequired { get; set; }

        [Reactive]
        public bool NotesDisplayed { get; set; }

        // How many text lines the notes field shows (never less than 4)
        [Reactive]
        internal int DisplayLines { get; set; }

        [Reactive]
        public string ErrorMessage { get; set; }

        // Header labels
        [Reactive]
        public string Title { get; private set; }
        [Reactive]
        public string FieldNameLabel { get; private set; }
        [Reactive]
        public string OldValueLabel { get; private set; }
        [Reactive]
        public string NewValueLabel { get; private set; }

        public void Initialize(VMBaseDCR vmBaseDCR)
        {
            // Falls back to the literal title when the describe result or its label is null.
            Title = _metadataProvider.GetDescribeObjectResult("data_change_request__v")?.Label ?? "Data Change Request";
            FieldNameLabel = GetLabel("field_name__v", "Field Name");
            OldValueLabel = GetLabel("old_value__v", "Old Value");
            NewValueLabel = GetLabel("new_value__v", "New Value");

            // A new account uses its own message prompting the user to add notes.
            if (vmBaseDCR.SObjectName == "account__v" && vmBaseDCR.VMState == eObjectState.NEW)
            {
                // New accounts get their own prompt, but both branches fall back to the same
                // default message.
                ErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_NEW_ACCOUNT_NOTES, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_APPROVAL_REQUIRED);
            }
            else
            {
                ErrorMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DCR_APPROVAL_REQUIRED, MessageCatalogConstants.MSG_CAT_DCR, MessageCatalogConstants.MSG_DEF_DCR_APPROVAL_REQUIRED);
            }

            // Looked up once here so that Save can show it later without another catalog lookup.
            _fieldRequestMessage = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_FIELD_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);

            DCR = vmBaseDCR.DCRTobeSaved;

            if (vmBaseDCR.VMState == eObjectState.UPDATED)
            {
                // Lines are added only for an updated record; children that are not
                // MDataChangeRequestLine, or whose IncludeInNotes is false, are skipped.
                DCRLines.AddRange(DCR.GetChild("data_change_request_lines__vr").Where(x => { MDataChangeRequestLine line = x as MDataChangeRequestLine; return line != null && line.IncludeInNotes; }).Select(x => (MDataChangeRequestLine)x));
            }

            // Without a record type mapping for the model's object, NotesField stays null and
            // NotesRequired stays false.
            if (!MDataChangeRequest.ObjectToDCRRecordType.ContainsKey(vmBaseDCR.Model.SObjName))
            {
                return;
            }

            global::Metadata.SeltaVo.Metadata.VaultObject.ObjectType dcrType = _metadataProvider.GetObjectTypeByApiName(MDataChangeRequest.ObjectToDCRRecordType[vmBaseDCR.Model.SObjName], "data_change_request__v");
            if (dcrType == null)
            {
                return;
            }

            NotesField = _metadataProvider.GetObjectField("notes__v", "data_change_request__v", true);

            // Mark the notes field as required when it's required on the DCR record type layout,
            // and size the editor to the field's configured line count.
            DescribePageConfigBase pageConfig = DescribePageBuilder.CreatePageConfig("data_change_request__v", dcrType.id, false, "");
            DescribeFieldConfig notesField = pageConfig?.GetDescrFieldControl("notes__v");
            // The comparison with true also covers a null page config or a null field config.
            // Layout line counts below 4 are raised: 2 gives 4, while 6 stays 6.
            if (notesField?.Required == true)
            {
                NotesRequired = true;
                DisplayLines = Math.Max(4, notesField.DisplayLines);
            }
        }

        protected override Task AfterModalFinished(ExecResult execResult)
        {
            // Save runs only on a positive result, but the base handler still runs for every
            // result.
            if (execResult == ExecResult.POSITIVE)
            {
                Save();
            }

            return base.AfterModalFinished(execResult);
        }

        private void Save()
        {
            ErrorMessage = null;

            // The notes are required, verify they were provided.
            if (NotesRequired && DCR.notes__v.IsNothing(true))
            {
                // Returns before NegativeCmd, so the modal's state is left with this message in
                // ErrorMessage.
                ErrorMessage = _fieldRequestMessage;
                return;
            }

            // Reached only when notes are not required, or when they are present.
            NegativeCmd.Execute(null);
        }

        private string GetLabel(string fieldName, string defaultValue)
        {
            string label = _metadataProvider.GetObjectField(fieldName, "data_change_request_line__v", true)?.Label;
            // Only a null label is replaced; an empty label is returned as it is.
            return label == null ? defaultValue : label;
        }
    }
}
