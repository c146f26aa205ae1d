/*
 * A record-type field for a call: either the base link label, read-only, or a ComboBox of the
 * allowed call record types bound two-way to the field. Whether it is editable follows from the
 * call's state and status, the number of types offered, and whether a multi-channel activity
 * created the call. Picking a different type does not change the page in place: it navigates to a
 * new call2__v view model built with that type, copying the current parameters.
 */
using System.Linq;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.Call
{
    class CallRecordTypePageField : TortenexLinkLabel
    {
        private bool _isReadOnly;
        private List<ObjectType> _types;
        private string _currentType;
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private ComboBox _recordTypes;

        public CallRecordTypePageField(DescribeFieldConfig descr) : base(descr) {}

        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

        internal override FrameworkElement CreateControlInstance()
        {
            // The decision runs in three stages: call state first, then how many types are
            // available, then the multi-channel origin.
            _isReadOnly = recordTypeReadOnly();

            if (!_isReadOnly)
            {
                // The allowed types depend on the account's object type, and an empty string is
                // passed when the call has no account.
                _types = _metadataProvider.GetAllowedCallObjectTypes(CallData.Account != null
                    ? CallData.Account.object_type__v
                    : string.Empty)
                        .OrderBy(x => x.Label)
                        .ToList();
                // The call's current type is added even if it is not allowed, so the combo box can
                // still show the existing value.
                if(_types.FirstOrDefault(x => x.id == CallData.RecordTypeId) == null)
                {
                    var itemType = _metadataProvider.GetObjectTypeById(CallData.RecordTypeId, "call2__v");
                    if (itemType != null)
                        _types.Add(itemType);
                }
                // With zero or one choice there is nothing to pick, so the field falls back to the
                // read-only label.
                if (_types.Count <= 1)
                {
                    _isReadOnly = true;
                }
            }
            
            // On Call, "Call Objective" or "Call Discussion" record types should be read-only once the multi-channel activity generates a new call.
            if (!_isReadOnly && isCallCreatedFromMultiChannelActivity())
            {
                _isReadOnly = true;
            }

            if (_isReadOnly)
                return base.CreateControlInstance();

            VMField.ReadOnly = false;
            _recordTypes = new ComboBox()
            {
                ItemsSource = _types,
                SelectedValuePath = "id",
                Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style
            };

            // With a two-way binding, the selection writes object_type__v back to the model, and
            // the handler reads the new value from there.
            PageFieldBinding.Mode = BindingMode.TwoWay;
            _recordTypes.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
            _recordTypes.SelectionChanged += recordTypes_SelectionChanged;
            // This snapshot lets the handler ignore selection events that leave the model's type
            // unchanged.
            _currentType = CallData.Model.object_type__v;

            return _recordTypes;
        }
        
        /// <summary>
        /// Copies the call's parameters. For a new call it also keeps the id, mobile_id__v and
        /// name, then sets the new type and any selected channel. It then navigates to a fresh view
        /// model in the same state.
        /// </summary>
        private void recordTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CallData.Model.object_type__v == _currentType)
                return;

            _currentType = CallData.Model.object_type__v;
            var newParams = new Dictionary<string, object>();
            foreach (var item in CallData.Parameters)
            {
                newParams[item.Key] = item.Value;
            }
            if (CallData.Model.IsNew_vod)
            {
                // Remember url info
                newParams["id"] = CallData.Model.id;
                newParams["mobile_id__v"] = CallData.Model.mobile_id__v;
                newParams["Name"] = CallData.Model.name__v;
            }
            newParams["object_type__v"] = _currentType;

            if(CallData.CallChannelVM?.SelectedOption != null)
            {
                newParams["call_channel__v"] = CallData.CallChannelVM.SelectedOption.Value;
            }

            CallData.NavigationService.Navigate(
                "call2__v", 
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(
                    CallData.Call.id,
                    "call2__v",
                    CallData.Model.object_type__v,
                    CallData.VMState,
                    newParams));
        }

        /// <summary>
        /// A call that is not in edit mode, is a child call, or is awaiting an async signature is
        /// locked. New and Clone calls are editable. Any other call is editable only when the field
        /// is editable and the status is planned__v.
        /// </summary>
        private bool recordTypeReadOnly()
        {
            // Do not allow changing record type if call is signature pending to avoid type/layout mismatch with sync
            if (!CallData.IsEditMode() || CallData.IsChildCallMode || CallData.HasPendingAsyncSignatureRequest)
                return true;

            if (CallData.VMState == eObjectState.New || CallData.VMState == eObjectState.Clone)
                return false;

            var defn = (GetDescribe() as DescribeFieldConfig)?.DefnField;
            var editable = defn?.Editable ?? false;
            if(CallData.Call != null)
            {
                if (editable && CallData.Call.call2_status__v == "planned__v")
                    return false;
            }
            
            return true;
        }   

        private bool isCallCreatedFromMultiChannelActivity()
        {
            return CallData.MultiChannelActivity != null;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            
            // Detaching the handler stops a cleaned-up field from triggering navigation.
            if (_recordTypes != null)
                _recordTypes.SelectionChanged -= recordTypes_SelectionChanged;
        }
    }
}
