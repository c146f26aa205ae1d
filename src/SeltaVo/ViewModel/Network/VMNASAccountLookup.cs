/*
 * Extends the account lookup row with network account data: network id, import URL, icon,
 * addresses, parent names and parent accounts. It derives the type text shown for the row, and
 * flags that decide whether the address and parent-name lists are displayed.
 */
using System;
using System.Collections.ObjectModel;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.Util;

namespace SeltaVo.ViewModel.Network
{
  public class VMNASAccountLookup : VMAccountLookup
  {
    /// <summary>
    /// Read by ShowParentAccountNames to check whether global account search is enabled.
    /// </summary>
    private readonly ITortenexAccountSettingsProvider _tortenexSettingsProvider = ServiceLocator.Current.GetInstance<ITortenexAccountSettingsProvider>();

    public string NetworkId { get; set; }
    /// <summary>
    /// For a network account, the object type record's name comes first, then NWAccountType, then
    /// the raw object_type__v. Any other account gives its object type name, or empty when that is
    /// missing. A null Account gives empty.
    /// </summary>
    public string AccountType
    {
      get
      {
        if(Account == null) return string.Empty;

        if (Account is MNetworkAccount networkAccountFromCrm)
        {
          if (networkAccountFromCrm.ObjectType != null)
          {
            return networkAccountFromCrm.ObjectType.name__v;
          }
          else if (networkAccountFromCrm.NWAccountType != null)
          {
            return networkAccountFromCrm.NWAccountType;
          }
          else
          {
            return networkAccountFromCrm.object_type__v;
          }
        }
        else
        {
          if (Account.ObjectType == null) return string.Empty;
          return Account.ObjectType.name__v;
        }
      }
    }

    public string ImportURL { get; set; }
    public string FirstAddress { get; set; }
    /// <summary>
    /// These are created once and are get-only, so callers fill them rather than replace them.
    /// </summary>
    public ObservableCollection<AddressOrParentNameData> AddressesData { get; } = new();
    public ObservableCollection<AddressOrParentNameData> ParentNameData { get; } = new();
    public ObservableCollection<MNetworkAccountParent> AccountParents { get; } = new();
    public Uri NetworkAccountIconUri { get; set; }
    /// <summary>
    /// Uses Account.IconUri only when no network icon is set, so Account must be set in that case.
    /// </summary>
    public Uri IconUri => NetworkAccountIconUri ?? Account.IconUri;
    
    /// <summary>
    /// True only with at least one parent name and either the parent display setting or global
    /// account search enabled.
    /// </summary>
    public bool ShowParentAccountNames => ParentNameData?.Count > 0 && (Settings.TortenexSettings.IsNASDisplayParentHCO || _tortenexSettingsProvider.IsGlobalAccountSearchEnabled);
    public bool ShowAddresses => AddressesData?.Count > 0;
  }

  public class AddressOrParentNameData
  {
    public string AdrressOrNameDisplay { get; set; }
    public double? GeoDistance { get; set; }

    public string DisplayGeoDistance { get; set; }

    /// <summary>
    /// Depends only on the display text; GeoDistance is not consulted.
    /// </summary>
    public bool ShowDistance => !string.IsNullOrEmpty(DisplayGeoDistance);
  }
}
