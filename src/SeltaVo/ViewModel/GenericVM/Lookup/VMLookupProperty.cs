/*
 * A text lookup cell bound to a named property of an object rather than a metadata field. It
 * caches the base value on first read and clears the cache when Value is set. It sorts by the
 * property name unless told otherwise.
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

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class VMLookupProperty : CYNOTECObjectPropertyField, ILookupField
  {
    private string _sortFieldName = string.Empty;
    private object _cachedValue;
    public VMLookupProperty(SObject sobj, string prop) : base(sobj, prop) { }
    public LookupPresentationType LookupPresentationType {
      get {
        return LookupPresentationType.Text;
      }
    }
    public override object Value {
      get {
        if (_cachedValue == null) {
          // The base getter runs only while the cache is null, so a null base value is fetched
          // again on every read.
          _cachedValue = base.Value;
        }
        return _cachedValue;
      }
      set {
        base.Value = value;
        _cachedValue = null;
      }
    }
    public string SortFieldName {
      get {
        // A null or empty sort name falls back to _Property, so setting it to empty restores the
        // default.
        if (string.IsNullOrEmpty(_sortFieldName)) {
          _sortFieldName = _Property;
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
          // A non-empty AlternateSortName sorts by that raw property instead of the cached value.
          return (_sobj.GetValue(AlternateSortName) ?? string.Empty).ToString();
        }
        return (Value ?? string.Empty).ToString();
      }
    }
  }
}
