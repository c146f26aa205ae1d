/*
 * Passes each settings query straight to the static TortenexSettings without caching or changing
 * it; the one-argument GetText supplies the fixed object name used when the caller names none.
 */
using System;

namespace SeltaVo.Settings
{
  [Obsolete]
  public class TortenexSettingsManager : ITortenexSettingsManager
  {
    public bool IsAdvancedSearchEnabled => TortenexSettings.IsAdvancedSearchEnabled;

    public string DisableSearchTerms => TortenexSettings.DisableSearchTerms;

    public string GetText(string setting)
    {
      // Without an object name, lookups fall back to the "tortenex_settings__v" object.
      return TortenexSettings.GetText(setting, "tortenex_settings__v");
    }

    public string GetText(string setting, string sObjectName)
    {
      return TortenexSettings.GetText(setting, sObjectName);
    }
  }
}
