/*
 * Builds the new-event menu entries from the creatable object types, the event configurations
 * active today and the countries linked to them. Two flags decide the shape of the list: more than
 * one object type gives one entry per type, and the user's preference decides whether countries
 * are listed. With both flags, types get country submenus. With only the type flag, types get a
 * preset default country and configuration. With only the country flag, the list is a flat list of
 * countries. Every selectable entry reports back through the callback passed in by the owner.
 */
namespace SeltaVo.ViewModel.EM.NewEvent;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;
using SeltaVo.Settings;
using SeltaVo.ViewModel.RecordType;

public class VMEMEventObjectTypes : VMRecordType
{
 private readonly IEMEventCreationDataService _createService;

 public bool ShowObjectTypeSelector => this.ObjectTypes.Count > 1;
 /// <summary>
 /// Reads preferences from the database on every access, and it is read on each pass of the loop
 /// below.
 /// </summary>
 public bool ShowCountrySelector => _createService.ShouldShowCountrySelector();
 public bool ShowErrorDialog { get; set; }
 private readonly Action<EMParameters> _itemSelectedCallback;
 private ObservableCollection<EMNewEventItem> _items = new ObservableCollection<EMNewEventItem>();
 
 public ObservableCollection<EMNewEventItem> Items
 {
  get => _items;
  private set => _items = value;
 }
 public Subject<Unit> EventCreationErrorThrown { get; } = new Subject<Unit>();

 public VMEMEventObjectTypes(Action<EMParameters> callback)
 {
  // The data service is resolved through the service locator rather than passed in.
  _createService = ServiceLocator.Current.GetInstance<IEMEventCreationDataService>();
  _itemSelectedCallback = callback;
 }

 public void LoadNewEventItems()
 {
  // Refills the existing collection, so views bound to Items see the new entries.
  var newItems = GetNewEventItems();
  _items.Clear();
  foreach (var item in newItems)
  {
   _items.Add(item);
  }
 }

 private List<EMNewEventItem> GetNewEventItems()
 {
  var items = new List<EMNewEventItem>();
  var defaultCountryCode = _createService.FetchPreferencesDefaultCountryCode();

  var currentDate = LocalizationUtils.DateToString(DateTime.Now);

  foreach (var objectType in this.ObjectTypes)
  {
   var eventConfigurations = _createService.FetchEventConfigurations(objectType.id, currentDate, currentDate);
   var eventConfigurationIds = eventConfigurations.Choose(ec => ec.id).ToList();

   var countriesByEventConfigIds = _createService.FetchCountriesByEventConfigIds(eventConfigurationIds);

   // If neither flag holds, nothing is added and the list stays empty.
   if (ShowObjectTypeSelector && ShowCountrySelector)
   {
    // The default code may be null here; then no country matches, so no country is marked as the
    // split item.
    var childrenItems = GetCountryChildrenItems(objectType.id, countriesByEventConfigIds, defaultCountryCode!);
    items.Add(new EMNewEventItem(objectType, childrenItems));
   }
   else if (ShowObjectTypeSelector)
   {
    var eventDefaults = _createService.FetchDefaultCountryAndConfig(objectType.id);
    items.Add(new EMNewEventItem(
     objectType,
     eventDefaults?.Item2,
     eventDefaults?.Item1,
     _itemSelectedCallback));
   }
   else if (ShowCountrySelector)
   {
    // Replaces the list instead of appending to it. This branch only runs when there is at most
    // one object type, so the loop runs at most once.
    items = GetCountryChildrenItems(objectType.id, countriesByEventConfigIds, defaultCountryCode!);
   }
  }

  if (ShowObjectTypeSelector)
  {
   // Types are sorted by display name only when the type selector is shown.
   items = items
    .OrderBy(x => x.MainText)
    .ToList();
  }

  return items;
 }

 private List<EMNewEventItem> GetCountryChildrenItems(
  string objectTypeId,
  Dictionary<string, List<IVCountry>> countriesByEventConfigIds,
  string defaultCountryCode)
 {
  var items = new List<EMNewEventItem>();
  foreach (var (configId, countries) in countriesByEventConfigIds)
  {
   items.AddRange(countries
    .Select(country => new EMNewEventItem(
     country,
     objectTypeId,
     configId,
     country.CountryCode == defaultCountryCode,
     _itemSelectedCallback)));
  }

  // No countries at all gives a single error entry with the localized message.
  if (items.Count == 0)
  {
   var description = MessageManager.getMessageCatalogWithDefault(
    "NO_EVENT_CONFIG",
    MessageCatalogConstants.MSG_CAT_EM,
    "You are not allowed to schedule this type of event during this time frame. Please contact your administrator.");
   items.Add(new EMNewEventItem(description));
  }
  else if (items.Count == 1)
  {
   // A lone country is never shown as a split item.
   items.First().IsSplitItem = false;
  }
  else
  {
   // Default countries come first, then the rest by name; for example, default France with Austria
   // and Germany gives France, Austria, Germany.
   items = items.OrderByDescending(x => x.IsSplitItem)
    .ThenBy(x => x.MainText)
    .ToList();
  }
  
  return items;
 }
}
