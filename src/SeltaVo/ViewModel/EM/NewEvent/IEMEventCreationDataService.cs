namespace SeltaVo.ViewModel.EM.NewEvent;

using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.EM;

/// <summary>
/// The data a new event needs before it is created: the event configurations and countries open to
/// an event type and dates, and the user's preferred country and configuration.
/// </summary>
public interface IEMEventCreationDataService
{
 List<MEMEventConfiguration> FetchEventConfigurations(string objectTypeId, string eventStartDate, string eventEndDate);

 List<MEMEventConfigurationCountry> FetchEventConfigurationCountries(List<string> eventConfigIds, string countryId);

 Dictionary<string, List<IVCountry>> FetchCountriesByEventConfigIds(List<string> eventConfigIds);

 (string CountryId, string ConfigId)? FetchDefaultCountryAndConfig(string objectTypeId);

 string? FetchPreferencesEventCountryConfig();

 string? FetchPreferencesDefaultCountryCode();

 /// <summary>Whether the new-event dialog lets the user pick a country.</summary>
 bool ShouldShowCountrySelector();

 /// <summary>The ids of the configurations the event may use.</summary>
 ISet<string> FetchValidConfigurationIdsForEvent(MEMEvent ev);
}
