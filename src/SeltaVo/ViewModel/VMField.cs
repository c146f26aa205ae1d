/*
 * Keeps the live required, read-only, visible and enabled state of one form field described by a
 * DescribeFieldConfig. The constructor records the configured required and read-only values as a
 * baseline. Callers set the rule flags, then call UpdateFieldStateByRules to merge them with that
 * baseline. UpdatePicklistFieldMetadata reloads picklist entries through the IMetadataProvider and
 * adjusts the same flags. CheckRequired decides whether the field is required from its DCR field
 * type, the owning VMBase's state and its sibling fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    [DebuggerDisplay("VMField - Label: {DescribeControl?.Label}")]
    public class VMField : TortenexObservableObject
    {
        private readonly bool _originalIsRequired;
        private readonly bool _originalReadOnly;
        private bool _isHiddenByRule = false;
        private bool _isReadOnlyByRule = false;
        private bool _isRequiredByRule = false;

        private string _error;
        private bool _isRequired;
        private bool _readOnly;
        private bool _isEnabled;
        private bool _isVisible = true;

        public VMField()
        {
        }

        /// <summary>
        /// IsRequired and ReadOnly are set before the snapshot, so the snapshot equals the
        /// configured values; the private fields are not read before that point.
        /// </summary>
        public VMField(DescribeFieldConfig descrCntrl)
        {
            DescribeControl = descrCntrl;
            IsRequired = descrCntrl.Required;
            ReadOnly = descrCntrl.ReadOnly;
            _originalIsRequired = IsRequired;
            _originalReadOnly = ReadOnly;
        }

        /// <summary>
        /// A field with no DCR definition is treated as Always_Editable.
        /// </summary>
        public DCRFieldType GetDCRFieldType()
        {
            if (DCRFieldTypeDefn == null)
            {
                return DCRFieldType.Always_Editable;
            }
            return DCRFieldTypeDefn.DCRFieldType;
        }

        /// <summary>
        /// When there is no DCR definition, or the type is Never_Editable or Globally_Editable, the
        /// current IsRequired is returned. For the two 'editable when changed' types, the result is
        /// true if the config marks the field required, the owner reports changed DCR fields, or
        /// the owner is being inserted. Every other case returns false, even when IsRequired is
        /// true.
        /// </summary>
        internal bool CheckRequired(VMBase vm)
        {
            if (DCRFieldTypeDefn == null || DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Never_Editable || DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Globally_Editable)
            {
                return _isRequired;
            }

            // Owners that do not implement IVMBaseDCR count as having no DCR field changes.
            bool dcrFieldsValueChanged = vm is IVMBaseDCR dcr && dcr.DCRFieldsValueChanged;
            if (DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Editable_When_DCR_Key_Field_Changed)
            {
                if (DescribeControl.Required || dcrFieldsValueChanged || vm.VMState == eObjectState.Insert)
                {
                    return true;
                }
            }

            if (DCRFieldTypeDefn.DCRFieldType == DCRFieldType.Editable_When_Any_Other_Field_Changed)
            {
                if (DescribeControl.Required || dcrFieldsValueChanged || vm.VMState == eObjectState.Insert)
                {
                    return true;
                }

                if (!ReadOnly)
                {
                    foreach (VMField field in vm.VMFields.Values)
                    {
                        if (field.IsChanged && field.DCRFieldTypeDefn != null)
                        {
                            if (dcrFieldsValueChanged || vm.VMState == eObjectState.Insert)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Fields that are not picklists are left untouched. With no entries for the controlling
        /// value, the field stops being required, and a single-value picklist also becomes
        /// read-only, while a multi-value one stays editable. Once entries exist again, the flags
        /// are rebuilt from the rules and the baseline.
        /// </summary>
        public void UpdatePicklistFieldMetadata(string controllingValue, string parentObjectName, string objectType)
        {
            Field field = DescribeControl.DefnField;
            if (field.Type != FieldType.Picklist)
                return;

            var metaData = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var picklistEntryList = metaData.GetTortenexPicklistEntries(field, parentObjectName, objectType, controllingValue, DescribeControl.DisableControllingField);

            if (picklistEntryList.Count == 0)
            {
                IsRequired = false;
                if (field.Multivalue == false)
                {
                    ReadOnly = true;
                }
            }
            else
            {
                IsRequired = IsRequiredByRule || _originalIsRequired;

                if (field.Multivalue == false)
                {
                    // InitReadOnly overrides the config when set. For example, InitReadOnly false
                    // with config ReadOnly true and no rule gives ReadOnly false.
                    ReadOnly = IsReadOnlyByRule || (InitReadOnly ?? DescribeControl.ReadOnly);
                }
            }
        }

        /// <summary>
        /// Returns true only when visibility flipped, for example from visible to hidden by a rule.
        /// Changes to required or read-only do not affect the return value.
        /// </summary>
        public bool UpdateFieldStateByRules()
        {
            bool prevState = IsVisible;
            IsVisible = !IsHiddenByRule;
            IsRequired = IsRequiredByRule || _originalIsRequired;
            ReadOnly = IsReadOnlyByRule || _originalReadOnly;
            return prevState != IsVisible;
        }

        public bool IsHiddenByRule
        {
            get => _isHiddenByRule;
            set => SetProperty(ref _isHiddenByRule, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool IsReadOnlyByRule
        {
            get => _isReadOnlyByRule;
            set => SetProperty(ref _isReadOnlyByRule, value);
        }

        public bool IsRequiredByRule
        {
            get => _isRequiredByRule;
            set => SetProperty(ref _isRequiredByRule, value);
        }

        public string Error
        {
            get => _error;
            set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged("Error");
                }
            }
        }

        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                if (_isRequired != value)
                {
                    _isRequired = value;
                    RaisePropertyChanged("IsRequired");
                }
            }
        }

        public bool ReadOnly
        {
            get => _readOnly;
            set
            {
                if (_readOnly != value)
                {
                    _readOnly = value;
                    RaisePropertyChanged("ReadOnly");
                }
            }
        }

        internal object BeforeChangeValue { get; set; }
        internal bool IsChanged { get; set; }
        internal MDCRFieldType DCRFieldTypeDefn { get; set; }
        public bool? InitReadOnly { get; set; }

        public DescribeFieldConfig DescribeControl { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Hashes by the field's Name when one is present, so two instances for the same named
        /// field hash alike. Otherwise it falls back to the default object hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (DescribeControl != null && DescribeControl.DefnField != null && !string.IsNullOrEmpty(DescribeControl.DefnField.Name))
            {
                return DescribeControl.DefnField.Name.GetHashCode();
            }
            return base.GetHashCode();
        }
    }
}
