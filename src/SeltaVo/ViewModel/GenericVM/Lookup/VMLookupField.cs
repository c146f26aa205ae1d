/*
 * A lookup cell bound to one metadata field of an object: it picks its presentation from the field
 * type, formats the raw value for display and exposes a sort key. Rich text goes through the link
 * label converter with the object and field. Other types go through the value-to-view converter,
 * keyed by object and field name. The result is cached until Value is set.
 */
using System;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Name;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.View.Converter;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using CommonServiceLocator;
using System.Linq;
using SeltaVo.Model.Notification;
using System.Xml.Schema;
using SeltaVo.ObjectTypes;
using SynoTor;
using System.Runtime.ConstrainedExecution;
using SeltaVo.View.MCCCodeBehind;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class VMLookupField : CYNOTECObjectField, ILookupField
  {
    private string _sortFieldName = string.Empty;
    private LookupPresentationType? _lookupPresentationType;
    private object _cachedValue;
    public VMLookupField(SObject sobj, Field fld) : base(sobj, fld) { }
    public LookupPresentationType LookupPresentationType {
      get {
        // Boolean fields show as a check box, and a CheckBox flag of false gives the yes/no
        // variant. Every other field type is plain text.
        if (_fld.Type == FieldType.Boolean) {
          if (_fld.CheckBox == false) {
            return LookupPresentationType.YesNoCheckBox;
          }
          return LookupPresentationType.CheckBox;
        }
        else {
          return LookupPresentationType.Text;
        }
      }
    }
    public override object Value {
      get {
        // A null result is not remembered, so a converter that returns null runs again on every
        // read.
        if (_cachedValue == null) {
          if (_fld.Type == FieldType.RichText) {
            TortenexLinkLabelConverter conv = new TortenexLinkLabelConverter();
            TortenexLinkLabelConverterParameter pm = new TortenexLinkLabelConverterParameter() {
              Model = _sobj,
              Field = _fld,
            };
            _cachedValue = conv.Convert(_sobj.GetValue(_fld.Name), typeof(string), pm, string.Empty);
          } else {
            // The converter gets the whole object plus this key rather than the raw field value.
            string key = $"{_sobj.SObjName}.{_fld.Name}";
            VMValueToViewConverter conv = new VMValueToViewConverter();
            _cachedValue = conv.Convert(_sobj, typeof(string), key, string.Empty);
          }
        }
        return _cachedValue;
      }
      set {
        base.Value = value;
        // Clearing the cache after the base setter makes the next read reformat the new value.
        _cachedValue = null;
      }
    }
    public string SortFieldName {
      get {
        // Until a non-empty name is set, the sort field defaults to the field's own name, and
        // setting it to empty restores that default on the next read.
        if (string.IsNullOrEmpty(_sortFieldName)) {
          _sortFieldName = _fld.Name;
        }
        return _sortFieldName;
      }
      set {
        _sortFieldName = value;
      }
    }
    public string AlternateSortName { get; set; }
    public string SortValue {
      get {
        if (!string.IsNullOrEmpty(AlternateSortName)) {
          return (_sobj.GetValue(AlternateSortName) ?? string.Empty).ToString();
        }
        return (Value ?? string.Empty).ToString();
      }
    }
  }
}
