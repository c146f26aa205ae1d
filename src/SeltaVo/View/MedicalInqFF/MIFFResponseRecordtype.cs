/*
 * Shows the record-type field of a fulfillment response in one of two ways: as the base link label
 * when the field is read-only, or as a combo box of active object types when it can be edited.
 * When the user picks a different type, the handler builds a new response view model in the New
 * state. That view model keeps the old record's id, mobile id, name, parent and parameters, and is
 * passed to the section's parent control. CreateControlInstance sets _types and _currentType, and
 * the selection handler relies on both. Cleanup detaches the handler.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.ViewModel.MedicalInqFF;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MedicalInqFF
{
    class MIFFResponseRecordtype : TortenexLinkLabel
    {
        /// <summary>
        /// Set by CreateControlInstance: it starts from the page's edit mode and is forced to true
        /// when there are fewer than two types to choose from.
        /// </summary>
        bool _isReadOnly = false;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        List<ObjectType> _types;
        string _currentType;

        public MIFFResponseRecordtype(DescribeFieldConfig descr) : base(descr)
        {
        }

        /// <summary>
        /// The view model of the page hosting this field; every method here reads the record from
        /// it.
        /// </summary>
        internal VMMedicalInqFFResponse ResponseData => Parent.ParentPage.DataContext as VMMedicalInqFFResponse;

        internal override FrameworkElement CreateControlInstance()
        {
            _isReadOnly = !ResponseData.IsEditMode();

            if (!_isReadOnly)
            {
                // Active types sorted by label, with one API name removed from the choices.
                _types = _metadataProvider.GetObjectTypes("medical_inquiry_fulfillment_response__v", ObjectTypeFilter.ActiveType).OrderBy(x => x.Label).ToList();
                _types.RemoveAll(x => x.ApiName == "assign_mifr__v");

                // If the record's own type is not among the active ones, it is appended at the end
                // so the combo box can still show the stored value, outside label order.
                if (_types.FirstOrDefault(x => x.Id == ResponseData.RecordTypeId) == null)
                {
                    var type = _metadataProvider.GetObjectTypeById(ResponseData.RecordTypeId, "medical_inquiry_fulfillment_response__v");
                    if (type != null)
                    {
                        _types.Add(type);
                    }
                }

                // Example: one active type that the record already uses gives a count of 1, so the
                // plain label is shown instead of a one-item combo box; a count of 0 does the
                // same.
                if (_types.Count <= 1)
                {
                    _isReadOnly = true;
                }
            }

            if (_isReadOnly)
            {
                return base.CreateControlInstance();
            }
            else
            {
                VMField.ReadOnly = false;

                _recordTypes = new ComboBox();
                _recordTypes.ItemsSource = _types;
                // The two-way binding writes the chosen type's Id into the bound field, not the
                // ObjectType object.
                _recordTypes.SelectedValuePath = "Id";
                _recordTypes.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;

                PageFieldBinding.Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay;
                _recordTypes.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
                _recordTypes.SelectionChanged += recordTypes_SelectionChanged;
                // The model's type at creation is the baseline the selection handler compares
                // against.
                _currentType = ResponseData.Model.object_type__v;

                return _recordTypes;
            }
        }

        private ComboBox _recordTypes;

        private void recordTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Change RecordType doesn't force a rebuild of the UI, we need to recreate the Response
            if (Parent != null && Parent is MIFFResponseSection)
            {
                // Selection events that leave the model's type as it was do nothing.
                if (ResponseData.Model.object_type__v == _currentType)
                {
                    return;
                }
                _currentType = ResponseData.Model.object_type__v;
                // The entries go into a new dictionary, so the keys set below land there and
                // overwrite any of the same name taken from the old parameters.
                var parameters = new System.Collections.Generic.Dictionary<string, object>();
                foreach (var pair in ResponseData.Parameters)
                {
                    parameters[pair.Key] = pair.Value;
                }
                parameters["id"] = ResponseData.Model.id;
                parameters["mobile_id__v"] = ResponseData.Model.mobile_id__v;
                parameters["Name"] = ResponseData.Model.name__v;
                parameters["MIFParent"] = ResponseData.Parent;

                var newResponse = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(null, "medical_inquiry_fulfillment_response__v", _currentType, SeltaVo.Metadata.eObjectState.New, parameters) as VMMedicalInqFFResponse;
                // A response that was already saved is flagged so the new instance knows it came
                // from a type change on a saved record.
                if (!ResponseData.Model.IsNew_vod)
                {
                    newResponse.CreateFromSavedResponseRecTypeChange = true;
                }
                // The rebuilt response is owned by the current user before it replaces the old one
                // in the parent control.
                newResponse.Model.ownerid__v = _metadataProvider.GetUserInfo().userId;
                (Parent as MIFFResponseSection).ParentControl.ControlUpdated(newResponse);
            }
        }

        /// <summary>
        /// _recordTypes stays null when the read-only path was taken, so the handler is only
        /// detached if the combo box was made.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_recordTypes != null)
            {
                _recordTypes.SelectionChanged -= recordTypes_SelectionChanged;
            }
        }
    }
}
