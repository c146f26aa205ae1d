/*
 * Backs the key message section of a call report. It sizes the vehicle and reaction columns, loads
 * column titles from object field metadata, and adds or removes call key messages through the
 * owning VMCallReport. Editing support, meaning the vehicle picklist, the add command and the
 * delete flag, is set up only when the call report is not in view state. HasCallKeyMsg tracks
 * whether any key message is present, and the add and delete methods update it so the view can
 * react.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using System.Linq;

using MelneDor.Common.Applications.Contracts.Views;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
    internal class VMCallKeyMessage : TortenexObservableObject
    {
        private List<PicklistEntry> _vehicles;
        private bool _hasCallKeyMsg;
        /// <summary>
        /// Resolved from the service locator whenever an instance is created, including through the
        /// parameterless constructor.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Leaves CallReport unset, so CallReport has to be assigned before AddCallKeyMessage or
        /// DelCallKeyMessage is called.
        /// </summary>
        public VMCallKeyMessage()
        {
        }
        public VMCallKeyMessage(VMCallReport callReport)
        {
            CallReport = callReport;
            // A hidden column gets zero width rather than being removed, so the grid keeps the
            // same column count; shown columns share the space as star units.
            ColumnVehicleWidth = callReport.ShowKeyMsgVehicle ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            ColumnReactionWidth = callReport.ShowKeyMsgReaction ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
            // Starts from the existing key messages; after this, only the add and delete methods
            // change the flag.
            _hasCallKeyMsg = callReport.CallKeyMessages.Count > 0;
            if (callReport.VMState != Metadata.eObjectState.VIEW)
            {
                // Vehicle choices depend on the call's object type; in view state Vehicles stays
                // null.
                _vehicles = _metadataProvider.GetPicklistEntries("call2_key_message__v", ConstantsAPI.FLD_VEHICLE, callReport.Call.object_type__v).ToList();
                initCommands();
                // In view state CanDelete stays false even when metadata would allow deletion.
                if (_metadataProvider.CanDelete("call2_key_message__v"))
                    CanDelete = true;
            }

            // Each title stays null when its field definition is not found; the first three titles
            // come from key_message__v and the last two from call2_key_message__v.
            Field fld = _metadataProvider.GetObjectField("product__v", "key_message__v", true);
            if (fld != null)
                TitleProduct = fld.Label;

            fld = _metadataProvider.GetObjectField("name__v", "key_message__v", true);
            if (fld != null)
                TitleMessage = fld.Label;

            fld = _metadataProvider.GetObjectField("description__v", "key_message__v", true);
            if (fld != null)
                TitleDescription = fld.Label;

            fld = _metadataProvider.GetObjectField(ConstantsAPI.FLD_REACTION, "call2_key_message__v", true);
            if (fld != null)
                TitleReaction = fld.Label;

            fld = _metadataProvider.GetObjectField(ConstantsAPI.FLD_VEHICLE, "call2_key_message__v", true);
            if (fld != null)
                TitleVehicle = fld.Label;
        }

        public string TitleProduct { get; set; }
        public string TitleMessage { get; set; }
        public string TitleDescription { get; set; }
        public string TitleVehicle { get; set; }
        public string TitleReaction { get; set; }
        public bool CanDelete { get; set; }

        private void initCommands()
        {
            // Created only outside view state, so AddKeyMessage is null when the report is only
            // being viewed.
            AddKeyMessage = new RelayCommand<LogicalKeyMessage>(msg => AddCallKeyMessage(msg));
        }
        internal void AddCallKeyMessage(LogicalKeyMessage msg)
        {
            // A null message is ignored and HasCallKeyMsg is left unchanged.
            if (msg == null)
                return;

            // Copies the message's identity onto a new call key message; only the first product id
            // is kept, or the default value when the message lists none.
            MCallKeyMessage callKey = new MCallKeyMessage()
            {
                key_message__v = msg.KeyMessageId,
                product__v = msg.GetProductIds().FirstOrDefault(),
                detail_group__v = msg.DetailGroup,
                key_message_name__v = msg.Name,
                category__v = msg.Category
            };

            // The call report performs the insertion; this view model only keeps its own flag in
            // step.
            CallReport.AddCallKeyMessage(msg, callKey, true);

            HasCallKeyMsg = true;
        }
        internal void DelCallKeyMessage(LogicalKeyMessage msg)
        {
            // Matches by key message id and removes only the first match; an unknown id removes
            // nothing, but the count is still rechecked.
            CallKeyMessage deleteKeyMessage = CallReport.CallKeyMessages.FirstOrDefault(x => x.KeyMessage.KeyMessageId == msg.KeyMessageId);
            if (deleteKeyMessage != null)
            {
                CallReport.CallKeyMessages.Remove(deleteKeyMessage);
            }
            // Cleared only when the list becomes empty; a deletion that leaves entries keeps the
            // flag true.
            if (CallReport.CallKeyMessages.Count == 0)
                HasCallKeyMsg = false;
        }
        public VMCallReport CallReport { get; set; }
        public List<PicklistEntry> Vehicles { get { return _vehicles; } }
        public RelayCommand<LogicalKeyMessage> DelKeyMessage { get; set; }
        public RelayCommand<LogicalKeyMessage> AddKeyMessage { get; set; }
        public bool HasCallKeyMsg
        {
            get { return _hasCallKeyMsg; }
            set
            {
                if (_hasCallKeyMsg != value)
                {
                    _hasCallKeyMsg = value;
                    RaisePropertyChanged("HasCallKeyMsg");
                }
            }
        }

        public GridLength ColumnVehicleWidth { get; set; }
        public GridLength ColumnReactionWidth { get; set; }
    }
}
