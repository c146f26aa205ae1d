/*
 * Supplies manage-sheet behaviour for event material rows. A material of the required-attachment
 * object type with no attachment gets an always-visible import icon, no edit or delete, and flyout
 * actions to capture or pick a photo. A material of that type with an attachment instead gets a
 * View action that opens its most recently modified attachment. One attachment list view model
 * serves every row: an upload action first points its data context at the chosen material, then
 * installs a completion callback, and only then runs the camera or library command. On completion
 * the callback flags the material as attached with a save-and-upload update and raises
 * RecordsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Utils;
using SeltaVo.View.Controls.EM;
using SeltaVo.ViewModel.EM.Attachments;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.EM
{
    public class EMEventMaterialObjectStrategy : EMManageSheetObjectStrategyBase
    {
        private readonly MEMEvent _event;
        private readonly IEMDatabaseServiceProviding _database;
        private readonly VMEMAttachmentRelatedList _attachmentListViewModel;
        /// <summary>
        /// Resolved once in the constructor; both criteria compare each material's object_type__v
        /// against it, so materials of any other type never get attachment actions.
        /// </summary>
        private readonly string _requiredAttachmentObjTypeId;
        /// <summary>
        /// Built on the first GetAdditionalRowActions call and reused afterwards, so the camera and
        /// photo-library checks run once per strategy instance.
        /// </summary>
        private EMRowFlyoutAction[]? _additionalRowActions;

        public EMEventMaterialObjectStrategy(MEMEvent emEvent, IEMDatabaseServiceProviding db)
            : this(emEvent, db, new VMEMAttachmentRelatedList())
        {
        }

        /// <summary>
        /// The public constructor delegates here with a new attachment list view model, and this
        /// overload accepts one from the caller instead. The base data context starts out wrapping
        /// the event, and upload actions later repoint its Model at single materials.
        /// </summary>
        internal EMEventMaterialObjectStrategy(
            MEMEvent emEvent,
            IEMDatabaseServiceProviding db,
            VMEMAttachmentRelatedList attachmentListViewModel)
        {
            _event = emEvent;
            _database = db;
            _requiredAttachmentObjTypeId = _metadataProvider.GetObjectTypeIdByApi(
                "required_attachment__v", "em_event_material__v");
            _attachmentListViewModel = attachmentListViewModel;
            _attachmentListViewModel.SObjectName = "attachment__sys";
            _attachmentListViewModel.BaseDataContext = new VMEMEventDetail
            {
                Model = _event,
                SObjectName = "em_event__v",
            };
        }

        /// <summary>
        /// The upload and view criteria split on has_attachment__v. Upload also needs attachments
        /// to be creatable, so a required material without an attachment matches neither when
        /// creation is off.
        /// </summary>
        private bool MeetsUploadCriteria(MEMEventMaterial material) =>
            material.object_type__v == _requiredAttachmentObjTypeId &&
            material.has_attachment__v != "yes__v" &&
            _attachmentListViewModel.AreAttachmentsCreatable;

        private bool MeetsViewCriteria(MEMEventMaterial material) =>
            material.object_type__v == _requiredAttachmentObjTypeId &&
            material.has_attachment__v == "yes__v";

        /// <summary>
        /// Rows waiting for an upload get edit and delete turned off; null is returned for every
        /// other model.
        /// </summary>
        public override (bool IsEditable, bool IsDeleteable)? ResolveRowActions(SObject model)
        {
            if (model is MEMEventMaterial material && MeetsUploadCriteria(material))
                return (IsEditable: false, IsDeleteable: false);
            return null;
        }

        public override void ApplyIcons(VMEMManageSheet.Row[] rows)
        {
            foreach (var row in rows)
            {
                if (row.Model is MEMEventMaterial material && MeetsUploadCriteria(material))
                {
                    row.ActionButtonAlwaysVisible = true;
                    row.ActionButtonIcon = DSIconType.Icons_ImportAttachment;
                }
            }
        }

        /// <summary>
        /// Visibility predicates receive the flyout item as object; anything other than a row
        /// wrapping an event material hides the action.
        /// </summary>
        private bool IsUploadActionVisible(object item) =>
            item is VMEMManageSheet.Row row &&
            row.Model is MEMEventMaterial material &&
            MeetsUploadCriteria(material);

        private bool IsViewActionVisible(object item) =>
            item is VMEMManageSheet.Row row &&
            row.Model is MEMEventMaterial material &&
            MeetsViewCriteria(material);

        /// <summary>
        /// Upload actions come first, then View. For example, with the camera installed but file
        /// photo attach disabled, the array is [capture photo, view].
        /// </summary>
        public override EMRowFlyoutAction[] GetAdditionalRowActions() => _additionalRowActions ??=
            [
                .. BuildAttachmentUploadActions(),
                BuildViewAction(),
            ];

        private EMRowFlyoutAction[] BuildAttachmentUploadActions()
        {
            var actions = new List<EMRowFlyoutAction>();

            // Each upload source is offered only when its helper check passes; with neither, View
            // is the only extra action.
            if (PhotoAttachmentHelpers.IsWindowsCameraInstalled())
            {
                var command = _attachmentListViewModel.Commandattachfromcamera__v;
                actions.Add(BuildUploadAction(IPadMessageManager.CapturePhotoMessage, command));
            }

            if (PhotoAttachmentHelpers.IsFilePhotoAttachEnabled())
            {
                var command = _attachmentListViewModel.Commandattachfromphotolibrary__v;
                actions.Add(BuildUploadAction(IPadMessageManager.PhotoLibraryMessage, command));
            }

            return actions.ToArray();
        }

        internal EMRowFlyoutAction BuildUploadAction(string label, ICommand command)
        {
            return new EMRowFlyoutAction
            {
                Label = label,
                Command = new RelayCommand<EMRowActionContext>(context =>
                {
                    if (context?.Item is VMEMManageSheet.Row { Model: MEMEventMaterial material })
                    {
                        // Repointing the shared context makes the attachment command attach to
                        // this material rather than the event; the context keeps pointing at the
                        // last material used.
                        _attachmentListViewModel.BaseDataContext.Model = material;

                        // The callback is reassigned on each run, so it always refers to the
                        // material from the latest upload action.
                        _attachmentListViewModel.AttachmentComplete = _ =>
                        {
                            // Setting has_attachment__v to yes__v moves the material from the
                            // upload criteria to the view criteria.
                            _database.UpdateObject(
                                material,
                                new Dictionary<string, object?>
                                {
                                    { "has_attachment__v", "yes__v" },
                                },
                                EMUpdateMode.SaveAndUpload);

                            RecordsChanged?.Invoke();
                        };

                        // The command runs only after the context and callback are set, because
                        // completion reads both.
                        command.Execute(null);
                    }
                }),
                IsVisible = IsUploadActionVisible,
            };
        }

        private EMRowFlyoutAction BuildViewAction()
        {
            return new EMRowFlyoutAction
            {
                Label = CommonMessageManager.ViewMessage,
                Command = new RelayCommand<EMRowActionContext>(context =>
                {
                    if (context?.Item is VMEMManageSheet.Row { Model: MEMEventMaterial material })
                        _ = LaunchLatestAttachment(material);
                }),
                IsVisible = IsViewActionVisible,
            };
        }

        private async Task LaunchLatestAttachment(MEMEventMaterial material)
        {
            // Both the id and mobile_id__v are passed through Choose and matched against
            // object_record_id__sys with an In predicate.
            var materialIds = new[] { material.id, material.mobile_id__v }
                .Choose(id => id).ToArray();

            var predicate = new EMPredicate("object_record_id__sys", PredComp.In, materialIds);

            // An attachment without a modified date ranks as DateTime.MinValue, so any dated one
            // wins; when nothing matches, MaxBy gives null and nothing is launched.
            var attachment = _database
                .GetObjects<MAttachment>("attachment__sys", predicate)
                .MaxBy(a => a.modified_date__sys ?? DateTime.MinValue);

            if (attachment is not null)
                await attachment.Launch();
        }
    }
}
