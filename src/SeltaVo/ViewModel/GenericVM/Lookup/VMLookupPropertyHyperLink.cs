/*
 * A hyperlink lookup cell bound to a named property of an object. It caches the base value until
 * Value is set and sorts by the property name or an alternate raw property. It also binds a
 * command that opens the object in view mode.
 */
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
  class VMLookupPropertyHyperLink : CYNOTECObjectPropertyField, ILookupField {
    private RelayCommand<TortenexOpenObjectCmdParam> _openObject;
    public VMLookupPropertyHyperLink(SObject sobj, string prop) : base(sobj, prop) {
      // The command wraps the virtual OpenObject, so subclasses can change the link target without
      // touching the binding.
      _openObject = new RelayCommand<TortenexOpenObjectCmdParam>(OpenObject);
    }
    private object _cachedValue;
    public override object Value {
      get {
        if (_cachedValue == null) {
          _cachedValue = base.Value;
        }
        return _cachedValue;
      }
      set {
        base.Value = value;
        _cachedValue = null;
      }
    }
    public LookupPresentationType LookupPresentationType {
      get {
        return LookupPresentationType.Hyperlink;
      }
    }
    public RelayCommand<TortenexOpenObjectCmdParam> OpenObjectCommand { get { return _openObject; } }
    public virtual TortenexOpenObjectCmdParam OpenObjectCommandParameter {
      get {
        return new TortenexOpenObjectCmdParam(_sobj.id, _sobj.SObjName, _sobj.object_type__v);
      }
    }
    protected virtual void OpenObject(TortenexOpenObjectCmdParam p) {
      // The view model builder creates a View-state view model from the parameter's id, object
      // name and record type id, and the navigation service opens it under the object name. Both
      // services come from the service locator at click time.
      ServiceLocator.Current.GetInstance<INavigationService>().Navigate(p.SObjectName, ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(p.Id, p.SObjectName, p.RecordTypeId, eObjectState.View));
    }
    public string SortFieldName {
      get {
        // Fixed to the property name; unlike VMLookupProperty, there is no setter or fallback.
        return _Property;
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
