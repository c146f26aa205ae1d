/*
 * Reads event configurations, their country links and the user's event preferences through the
 * metadata provider and database service, to supply choices and defaults for a new event.
 * FetchEventConfigurations narrows configurations by object type and by a date window, and
 * FetchCountriesByEventConfigIds maps each of their ids to its countries.
 * FetchDefaultCountryAndConfig chains the two to find a configuration that offers the user's
 * preferred country. The preference string is read once per call by
 * FetchPreferencesEventCountryConfig and split on ';' into a default country code and a selector
 * flag. A missing read permission, an unknown object type or an empty id list yields an empty
 * collection or null.
 */
namespace SeltaVo.ViewModel.EM.NewEvent;

using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.EM;

public class EMEventCreationDataService : IEMEventCreationDataService
{
 private readonly IMetadataProvider _metadata;
 private readonly IEMDatabaseServiceProviding _database;

 public EMEventCreationDataService(IMetadataProvider metadata, IEMDatabaseServiceProviding database)
 {
  _metadata = metadata;
  _database = database;
 }

 public List<MEMEventConfiguration> FetchEventConfigurations(string objectTypeId, string eventStartDate, string eventEndDate)
 {
  // Read access to the event type and both date fields is required; without it an empty list is
  // returned, not null.
  var canFetchConfigs = _metadata.Verify(FieldPermission.READ, new[] { EMEventConfigurationSchema.fldEventType, EMEventConfigurationSchema.fldStartDate, EMEventConfigurationSchema.fldEndDate }, EMEventConfigurationSchema.name);
  if (!canFetchConfigs)
  {
   return new List<MEMEventConfiguration>();
  }

  // Configurations hold the object type's API name in their event type field, so the id is
  // resolved first; an id that cannot be resolved gives an empty list.
  var objectTypeApiName = _metadata.GetObjectTypeApiNameById(objectTypeId, EMEventSchema.name);
  if (objectTypeApiName == null)
  {
   return new List<MEMEventConfiguration>();
  }

  var configPred = new EMPredicate(EMEventConfigurationSchema.fldEventType, PredComp.Equals, objectTypeApiName);

  return _database.GetObjects<MEMEventConfiguration>(EMEventConfigurationSchema.name, configPred).Where(config =>
  {
   // A configuration is kept when it starts no later than the event start and ends no earlier than
   // the event end. A missing date on either side skips that bound. string.Compare orders the
   // text, so the check is only correct when both sides use the same fixed-width date format.
   if (config.StartDateString.IsSomething() && eventStartDate.IsSomething() && string.Compare(config.StartDateString, eventStartDate) > 0)
   {
    return false;
   }

   if (config.EndDateString.IsSomething() && eventEndDate.IsSomething() && string.Compare(config.EndDateString, eventEndDate) < 0)
   {
    return false;
   }

   return true;
  }).ToList();
 }

 public List<MEMEventConfigurationCountry> FetchEventConfigurationCountries(List<string> eventConfigIds, string countryId)
 {
  var shouldFetchEccs = _metadata.Verify(FieldPermission.READ, new[]
  {
   EMEventConfigurationCountrySchema.fldEventConfiguration,
   EMEventConfigurationCountrySchema.fldCountry
  }, EMEventConfigurationCountrySchema.name);

  // An empty id list returns at once, so no In query with no values is sent.
  if (eventConfigIds.Count == 0 || !shouldFetchEccs)
  {
   return new List<MEMEventConfigurationCountry>();
  }

  var accPred = new EMPredicate(EMEventConfigurationCountrySchema.fldEventConfiguration, PredComp.In, eventConfigIds.ToArray());

  // The country filter runs in memory on the links found by configuration id; a null countryId
  // matches only links whose CountryId is also null.
  return _database.GetObjects<MEMEventConfigurationCountry>(EMEventConfigurationCountrySchema.name, accPred)
   .Where(ecc => ecc.CountryId == countryId).ToList();
 }

 public Dictionary<string, List<IVCountry>> FetchCountriesByEventConfigIds(List<string> eventConfigIds)
 {
  var canFetchCountries = _metadata.Verify(FieldPermission.READ,
   new[] { EMEventConfigurationCountrySchema.fldEventConfiguration },
   EMEventConfigurationCountrySchema.name);

  // Countries are only read when the country object has describe metadata.
  var canFetchAllCountries = _metadata.GetDescribeObjectResult(CountryVodSchema.name) != null;

  if (eventConfigIds.Count == 0 || !canFetchCountries || !canFetchAllCountries)
  {
   return new Dictionary<string, List<IVCountry>>();
  }

  var accPred = new EMPredicate(EMEventConfigurationCountrySchema.fldEventConfiguration, PredComp.In, eventConfigIds.ToArray());

  var eventConfigurationCountryRecords = _database.GetObjects<MEMEventConfigurationCountry>(EMEventConfigurationCountrySchema.name, accPred);
  var countryIds = eventConfigurationCountryRecords.Choose(ecc => ecc.CountryId).ToArray();
  var allCountries = _database.GetObjects<IVCountry>(CountryVodSchema.name, countryIds);

  // ToDictionary throws if the country query returns two records with the same id.
  var countriesMap = allCountries.ToDictionary(country => country.id);

  // Each configuration that has at least one link gets a key, and its countries are listed in link
  // order. Configurations with no links get no key.
  return eventConfigurationCountryRecords.GroupBy(ecc => ecc.EventConfigId)
   .ToDictionary(
    g => g.Key,
    g => g.Choose(ecc => countriesMap.GetValueOrDefault(ecc.CountryId)).ToList()
   );
 }

 public (string CountryId, string ConfigId)? FetchDefaultCountryAndConfig(string objectTypeId)
 {
  // Today's date is used as both start and end, so only configurations active today qualify. The
  // result is null when either the date or the preferred country code is missing.
  var currentDate = LocalizationUtils.DateToString(DateTime.Now);
  var defaultCountryCode = FetchPreferencesDefaultCountryCode();

  if (currentDate.IsNothing() || defaultCountryCode.IsNothing())
  {
   return null;
  }

  return FetchDefaultCountryAndConfig(objectTypeId, currentDate, currentDate, defaultCountryCode);
 }

 private (string CountryId, string ConfigId)? FetchDefaultCountryAndConfig(
  string objectTypeId,
  string eventStartDate,
  string eventEndDate,
  string defaultCountryCode)
 {
  var eventConfigs = FetchEventConfigurations(objectTypeId, eventStartDate, eventEndDate);
  var eventConfigs_Ids = eventConfigs.Select(config => config.id).ToList();

  var eventConfigsLookup = FetchCountriesByEventConfigIds(eventConfigs_Ids);
  // The first match in the dictionary's enumeration order wins. If several configurations offer
  // the default country, Dictionary does not guarantee which one that is.
  foreach (var (configId, countries) in eventConfigsLookup)
  {
   foreach (var country in countries)
   {
    if (country.CountryCode == defaultCountryCode)
    {
     return (country.id, configId);
    }
   }
  }

  return null;
 }

 public string? FetchPreferencesEventCountryConfig()
 {
  // Both the user field and the event country config field of the preferences object must be
  // readable.
  var canFetchPreferences = _metadata.Verify(FieldPermission.READ, new[] { "user__v", MPreferences.Schema.fldEventCountryConfig }, MPreferences.Schema.ObjectName);

  if (!canFetchPreferences)
  {
   // Use nil instead of empty so we can differenitate a lack of read permission
   return null;
  }

  var curUser = _metadata.GetUserInfo();
  // No user info or an empty user id gives null, the same result as a missing permission.
  var userId = curUser?.userId ?? string.Empty;
  if (userId.IsNothing())
  {
   return null;
  }

  var pred = new EMPredicate("user__v", PredComp.Equals, userId);
  var prefs = _database.GetObject<MPreferences>(MPreferences.Schema.ObjectName, pred);
  // Null when the user has no preferences record.
  var preferences = prefs?.event_country_config__v;

  return preferences;
 }

 public string? FetchPreferencesDefaultCountryCode()
 {
  var config = FetchPreferencesEventCountryConfig();
  if (config.IsNothing())
  {
   return null;
  }

  // The default code is the text before the first ';', so "US;1" gives "US". A value without ';'
  // is returned whole.
  return config.Split(';').FirstOrDefault();
 }

 public bool ShouldShowCountrySelector()
 {
  var config = FetchPreferencesEventCountryConfig();
  // With no preference value, the country selector is shown by default.
  if (config.IsNothing())
  {
   return true;
  }

  // Expected format: <DefaultCountry>;<ShowCountryPicker>, 1 = true, 0 = false
  var isCountrySelectorVisible = config.Split(';').LastOrDefault() == "1";

  // A value with no ';' is compared as a whole, so "1" alone shows the selector and "US" alone
  // hides it.
  return isCountrySelectorVisible;
 }

 public ISet<string> FetchValidConfigurationIdsForEvent(MEMEvent ev)
 {
  // A missing start or end time falls back to DateTime's default value before its date is taken.
  var startDate = DateOnly.FromDateTime(ev.start_time__v.GetValueOrDefault());
  var endDate = DateOnly.FromDateTime(ev.end_time__v.GetValueOrDefault());

  var objectTypeName = _metadata.GetObjectTypeApiNameById(ev.object_type__v, EMEventSchema.name)!;

  // Every configuration and every link is loaded, with no metadata checks, and the join below runs
  // in memory on DateOnly values rather than on date strings.
  var allConfigurations = _database.GetAllObjects<MEMEventConfiguration>(EMEventConfigurationSchema.name);
  var allConfigCountries = _database.GetAllObjects<MEMEventConfigurationCountry>(EMEventConfigurationCountrySchema.name);

  // An id is kept when one of its links has the event's country, its event type matches, and its
  // range covers the whole event inclusively. The set removes ids repeated by several matching
  // links.
  return allConfigurations
   .Join(allConfigCountries,
    ec => ec.id,
    ecc => ecc.event_configuration__v,
    (ec, ecc) => new { ec, ecc })
   .Where(a => a.ecc.country__v == ev.country__v &&
         a.ec.event_type__v == objectTypeName)
   .Where(a => a.ec.StartDateOnly <= startDate && endDate <= a.ec.EndDateOnly)
   .Select(a => a.ec.id)
   .ToHashSet();
 }
}
