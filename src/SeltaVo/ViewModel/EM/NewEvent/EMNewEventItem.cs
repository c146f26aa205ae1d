/*
 * One entry in the new-event menu, built by its constructors in one of four shapes: an object type
 * with preset parameters, an object type that holds a country submenu, a country, or an error
 * message. Selectable entries carry EMParameters and a command that calls the callback. Submenu
 * and error entries have neither.
 */
namespace SeltaVo.ViewModel.EM.NewEvent;

using System;
using System.Collections.Generic;
using System.Reactive;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;

public class EMNewEventItem : ReactiveUI.ReactiveObject
{
 /// <summary>
 /// Null for submenu and error entries.
 /// </summary>
 public EMParameters? EMParameters { get; private set; }
 public string MainText { get; private set; }
 public string? SecondaryText { get; private set; }
 public bool HasSubMenu { get; private set; }
 /// <summary>
 /// Marks the default country; VMEMEventObjectTypes clears it when only one country is listed.
 /// </summary>
 public bool IsSplitItem { get; set; }
 public bool IsErrorItem { get; set; }

 public ICommand? ItemSelectedCommand { get; }
 public List<EMNewEventItem> Children { get; private set; } = [];

 /// <summary>
 /// Object type item
 /// </summary>
 public EMNewEventItem(
  MObjectType objectType,
  string defaultConfigId,
  string defaultCountryId,
  Action<EMParameters> callback)
 {
  // Missing defaults become empty strings, which EMParametersSelected later rejects with the error
  // signal.
  this.EMParameters = new EMParameters(objectType.id, defaultCountryId ?? string.Empty, defaultConfigId ?? string.Empty);
  this.MainText = objectType.Name;
  this.SecondaryText = objectType.Description;
  // The callback receives the command parameter rather than this item's EMParameters, so the
  // binding has to supply it.
  this.ItemSelectedCommand = new RelayCommand<EMParameters>(callback);
 }

 /// <summary>
 /// Object type item with sub menu
 /// </summary>
 public EMNewEventItem(
  MObjectType objectType,
  List<EMNewEventItem> children)
 {
  this.EMParameters = default;
  MainText = objectType.Name;
  SecondaryText = objectType.Description;
  Children = children;
  HasSubMenu = true;
  ItemSelectedCommand = null;
 }

 /// <summary>
 /// Country item
 /// </summary>
 public EMNewEventItem(
  IVCountry country,
  string objTypeId,
  string configId,
  bool isDefault,
  Action<EMParameters> callback)
 {
  this.EMParameters = new EMParameters(objTypeId, country.id, configId);
  this.MainText = country.FullName;
  // A country whose code equals the preferred default is marked as a split item.
  this.IsSplitItem = isDefault;
  this.ItemSelectedCommand = new RelayCommand<EMParameters>(callback);
 }

 /// <summary>
 /// Error item
 /// </summary>
 public EMNewEventItem(string errorMessage)
 {
  this.EMParameters = default;
  this.MainText = errorMessage;
  this.IsErrorItem = true;
  this.ItemSelectedCommand = null;
 }
}
