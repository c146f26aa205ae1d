/*
 * One row of a lookup list. It keeps the row id, display name and source object, and holds the
 * row's lookup cells in an observable collection that the view binds to.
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
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model.Notification;
using System.Xml.Schema;
using System.Collections;
using SeltaVo.ObjectTypes;
using SynoTor;
using System.Runtime.ConstrainedExecution;
using SeltaVo.View.MCCCodeBehind;
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  public class VMLookupLineItem {
    private SObject _sobj;
    private ObservableCollection<ILookupField> _fields = new ObservableCollection<ILookupField>();
    public VMLookupLineItem(string id, string name, SObject sobj) {
      Id = id;
      Name = name;
      _sobj = sobj;
    }
    /// <summary>
    /// Only items that implement ILookupField are added, in the order given. Other fields are
    /// dropped without notice, and an empty sequence leaves the row with no cells.
    /// </summary>
    public VMLookupLineItem(string id, string name, SObject sobj, IEnumerable<VMGenericFldBase> cynotec) : this(id, name, sobj) {
      foreach (var item in cynotec) {
        if (item is ILookupField lf) {
          Fields.Add(lf);
        }
      }
    }
    /// <summary>
    /// The collection is exposed only through a getter, so callers add or remove cells rather than
    /// replace it.
    /// </summary>
    public ObservableCollection<ILookupField> Fields { get { return _fields; } }
    public string Id { get; set; }
    public string Name { get; set; }
    public SObject Sobj { get { return _sobj; } }
  }
}
