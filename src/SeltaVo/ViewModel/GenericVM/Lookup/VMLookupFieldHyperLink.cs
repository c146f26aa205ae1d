/*
 * A lookup cell that always shows as a hyperlink to its object. It formats the field value the
 * same way as VMLookupField, caching it until Value is set, and binds a command that opens the
 * object. The command parameter is rebuilt from the object on each read. Running the command
 * resolves services through the service locator, builds a view-mode view model and navigates to
 * it.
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
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  class VMLookupFieldHyperLink : CYNOTECObjectField, ILookupField {
    private object _cachedValue;
    private RelayCommand<TortenexOpenObjectCmdParam> _openObject;
    public VMLookupFieldHyperLink(SObject sobj, Field fld) : base(sobj, fld) {
      // The command is created once per cell and wraps OpenObject, so a subclass that overrides
      // OpenObject changes what the link does.
      _openObject = new RelayCommand<TortenexOpenObjectCmdParam>(OpenObject);
    }
    public LookupPresentationType LookupPresentationType {
      get {
        return LookupPresentationType.Hyperlink;
      }
    }
    public override object Value { 
      get {
        if (_cachedValue == null) {
          if (_fld.Type == FieldType.RichText) {
            TortenexLinkLabelConverter conv = new TortenexLinkLabelConverter();
            TortenexLinkLabelConverterParameter pm = new TortenexLinkLabelConverterParameter() {
              Model = _sobj,
              Field = _fld,
            };
            _cachedValue = conv.Convert(_sobj.GetValue(_fld.Name), typeof(string), pm, string.Empty);
          } else {
            string key = $"{_sobj.SObjName}.{_fld.Name}";
            VMValueToViewConverter conv = new VMValueToViewConverter();
            _cachedValue = conv.Convert(_sobj, typeof(string), key, string.Empty);
          }
        }
        return _cachedValue;
      } 
      set {
        base.Value = value;
        _cachedValue = null;
      } 
    }
    public RelayCommand<TortenexOpenObjectCmdParam> OpenObjectCommand { get { return _openObject; } }
    /// <summary>
    /// Virtual, and rebuilt on every read from the object's id, object name and object type, so it
    /// reflects the object as it is at binding time.
    /// </summary>
    public virtual TortenexOpenObjectCmdParam OpenObjectCommandParameter {
      get {
        return new TortenexOpenObjectCmdParam(_sobj.id, _sobj.SObjName, _sobj.object_type__v);
      }
    }
    protected virtual void OpenObject(TortenexOpenObjectCmdParam p) {
      // Both services are looked up on every click. The target is keyed by the object name, and
      // the view model is created in View state.
      ServiceLocator.Current.GetInstance<INavigationService>().Navigate(p.SObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(p.Id, p.SObjectName, p.RecordTypeId, eObjectState.View));
    }
    public string SortFieldName {
        // Unlike VMLookupField, this sort name cannot be set and is always the field name.
        get {
          return _fld.Name;
        }
    }
    public string AlternateSortName { get; set; }
    public string SortValue {
      get {
        // A non-empty AlternateSortName sorts by that raw property of the object instead of the
        // formatted display value, and a missing value sorts as an empty string.
        if (!string.IsNullOrEmpty(AlternateSortName)) {
          return (_sobj.GetValue(AlternateSortName)??string.Empty).ToString();
        }
        return (Value ?? string.Empty).ToString();
      }
    }
  }
}
