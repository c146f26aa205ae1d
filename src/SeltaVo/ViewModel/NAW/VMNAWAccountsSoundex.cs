/*
 * Lists the accounts that the repository matches against the account being edited, then lets the
 * user open one, re-sort the rows by name, or save the edited account anyway. The constructor
 * takes the account model from the detail view model. SearchAccounts sends that account to the
 * repository for matching ids, then runs one query for those accounts together with their
 * addresses, territory records and primary parent. Each result becomes a single row, added to both
 * Accounts and InitialAccounts. SortByName rebuilds Accounts from InitialAccounts, and Save hands
 * back to the detail view model.
 */
using CommonServiceLocator;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Interfaces;
using Tortenex.CrmDesktop.Common.Utilities;

namespace SeltaVo.ViewModel.NAW
{
  public class VMNAWAccountsSoundex : VMAccountsLookup
  {
    /// <summary>
    /// Resolved when the instance is created; HelpText uses it for the type label and
    /// SearchAccounts uses it to check whether the address inactive field exists.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    internal VMNAWDetail vmDetail;
    /// <summary>
    /// Stays null when there is no detail view model or its model is not an MAccount;
    /// SearchAccounts then only clears the list, and HelpText fills in an empty label.
    /// </summary>
    private MAccount _account;
    /// <summary>
    /// Set only by the constructor that takes a detail view model.
    /// </summary>
    private INavigationService _navigationService;

    /// <summary>
    /// The first SortByName call flips _ascend to false, sorts descending and keeps this "▼ "
    /// indicator; the second call sorts ascending and shows "▲ ".
    /// </summary>
    private string _sortIndicator = "▼ ";
    private bool _ascend = true;

    public string HeaderPrimaryParent => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_LOCATION,
      MessageCatalogConstants.MSG_CAT_CALENDAR, "Location");

    public string TitleText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_MATCH_LIST_TITLE,
      MessageCatalogConstants.MSG_CAT_NETWORK, "{0} Matches", Accounts.Count.ToString());

    public string HelpText
    {
      get
      {
        var objTypeLabel = string.Empty;
        if (_account != null)
        {
          // A null label from the provider is turned into an empty string below before it is
          // formatted into the message.
          objTypeLabel = _metadataProvider.GetObjectTypeLabelById(_account.object_type__v, ConstantsMetadata.ACCOUNT_OBJECT_NAME);
        }

        return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_POSSIBLE_MATCH_MSG,
          MessageCatalogConstants.MSG_CAT_ACCOUNTSOUNDEX, "This {0} may already exist.  Please review these potential duplicates before you save this new account.",
          objTypeLabel ?? string.Empty);
      }
    }

    public string SortIndicator
    {
      get { return _sortIndicator; }
      set
      {
        _sortIndicator = value;
        // Raised on every set so the bound sort header follows each SortByName call.
        this.RaisePropertyChanged(nameof(SortIndicator));
      }
    }

    public VMNAWAccountsSoundex()
    {
    }

    public VMNAWAccountsSoundex(VMNAWDetail vm)
    {
      vmDetail = vm;
      if (vmDetail != null && vmDetail.VMAcctDetail != null)
        _account = vmDetail.VMAcctDetail.Model as MAccount;

      _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
    }

    internal void SearchAccounts(string searchString, bool cjk)
    {
      // Cleared first so that a repeat search, or one with no matches, leaves no stale rows.
      Accounts.Clear();
      if (_account != null)
      {
        var newAcctIds = RepoAccounts.SearchAccountsForSoundex(_account);
        // With no matching ids the method returns early with an empty list, so no query is built
        // with an empty "in" list.
        if (newAcctIds.Count == 0) return;

        var account = DataServiceFactory.GetInstance();
        account.ObjectName = ConstantsMetadata.ACCOUNT_OBJECT_NAME;
        account.SelectFields = ConstantsAPI.AccountFields;
        // The furigana field is loaded only when MAccount reports that ordering uses it, so the
        // later sort has the value.
        if (MAccount.OrderedByFurigana())
          account.SelectFields.Add(ConstantsMetadata.ACCOUNT_FURIGANA);
        account.WhereClause = $"id in {newAcctIds.ToCommaSeperated()}";

        var address = DataServiceFactory.GetInstance();
        address.ObjectName = ConstantsMetadata.ADDRESS_OBJECT_NAME;
        address.SelectFields = MAddress.CallAddrFields;
        var sb = new StringBuilder();
        // Builds the address filter. With both conditions it is the primary test, " and ", then
        // the inactive test. With only one, it is that test alone. With neither, it is an empty
        // string.
        if (PrimaryAddress)
          sb.Append(ConstantsMetadata.ADDRESS_PRIMARY + "='" + ConstantsVql.TRUE_VALUE + "'");
        // The inactive test is added only when metadata defines that field on the address object.
        if (_metadataProvider.GetObjectField(ConstantsMetadata.ADDRESS_INACTIVE, ConstantsMetadata.ADDRESS_OBJECT_NAME) !=
            null)
        {
          if (PrimaryAddress)
            sb.Append(" and ");
          sb.Append(ConstantsMetadata.ADDRESS_INACTIVE + " = '" + ConstantsVql.FALSE_VALUE + "'");
        }

        address.WhereClause = sb.ToString();
        account.AddChild(ConstantsMetadata.ADDRESS_CHILD_OBJECT_NAME, address);

        // filter on terr at database query
        var territories = RepoTerritory.GetUserTerritories(true);
        // With no user territories no territory child is requested, so ToVMAccountLookup finds no
        // preferred record and falls back to the primary parent name.
        if (territories.Count > 0)
        {
          var names = territories.Select(x => x.Name);
          var preferred = DataServiceFactory.GetInstance();
          preferred.ObjectName = ConstantsMetadata.TSF_OBJECT_NAME;
          preferred.SelectFields = new HashSet<string> { ConstantsMetadata.TSF_PREFERRED_ACCOUNT };
          preferred.WhereClause = $"{ConstantsMetadata.TSF_TERR_NAME} in {names.ToCommaSeperated()}";
          account.AddChild(ConstantsMetadata.TSF_CHILD_OBJECT_NAME, preferred);
        }

        // primary parent lookup         
        var primaryParent = DataServiceFactory.GetInstance();
        primaryParent.ObjectName = ConstantsMetadata.ACCOUNT_OBJECT_NAME;
        primaryParent.SelectFields = new HashSet<string> { ConstantsMetadata.ACCOUNT_NAME };
        // The primary parent's name__v is fetched here and becomes the location when no preferred
        // account name is found.
        account.AddParent(ConstantsMetadata.ACCOUNT_PRIMARY_PARENT_NAME, primaryParent);

        account.Execute(true);

        var returnList = new List<MAccount>();
        var accounts = account.GetSObjects();
        foreach (var acct in accounts)
        {
          returnList.Add(acct as MAccount);
        }

        // MAccount.Sort sets the starting row order; InitialAccounts keeps the full set that
        // SortByName later reorders.
        foreach (var acct in MAccount.Sort(returnList))
        {
          var accountList = ToVMAccountLookup(acct);
          foreach (var searchAccount in accountList)
          {
            Accounts.Add(searchAccount);
            InitialAccounts.Add(searchAccount);
          }
        }
      }
    }

    /// <summary>
    /// Always returns exactly one row. The location is the preferred account's formatted name,
    /// otherwise the primary parent's name, otherwise empty. The address is the one matching the
    /// preferred territory record, otherwise the first primary address by name, otherwise the first
    /// by name, otherwise null.
    /// </summary>
    internal override List<VMAccountLookup> ToVMAccountLookup(MAccount account)
    {
      var returnList = new List<VMAccountLookup>();
      var locationLookup = string.Empty;
      SObject objAddress = null;
      var preferredTsfList = account.GetChild(ConstantsMetadata.TSF_CHILD_OBJECT_NAME);
      var addressList = account.GetChild(ConstantsMetadata.ADDRESS_CHILD_OBJECT_NAME);
      if (preferredTsfList != null)
      {
        // Territory records are ordered by territory name and the first is used; with records for
        // territories "B" and "A", the one for "A" wins.
        var item = preferredTsfList.OrderBy(x => (x as MTSF).territory_name__v);
        if (item.Count() > 0)
        {
          var preferredTSF = item.ElementAt(0) as MTSF;
          // This is a separate lookup by id for each row, reading only the formatted name.
          var acct = DataServiceUtils.GetObjectFromId(ConstantsMetadata.ACCOUNT_OBJECT_NAME, preferredTSF.preferred_account__v, new[] { "formatted_name__v" });
          if (acct != null)
            locationLookup = (acct as MAccount).formatted_name__v;

          if (preferredTSF.address__v != null && addressList != null)
          {
            objAddress = addressList.FirstOrDefault(x => x.id == preferredTSF.address__v);
          }
        }
      }

      if (string.IsNullOrEmpty(locationLookup))
      {
        var parentAccount = account.GetParent(ConstantsMetadata.ACCOUNT_PRIMARY_PARENT_NAME);
        if (parentAccount != null)
          locationLookup = parentAccount.name__v;
      }

      // With no matched preferred address, addresses are sorted by name and the first primary one
      // is taken, else the first by name. When a preferred address did match, the row carries that
      // address.
      if (addressList != null && addressList.Count > 0
                              && objAddress == null)
      {
        // Sorts the account's own child list in place, so later readers of that list see it in
        // name order.
        addressList.Sort(SObject.CompareByName);
        var primaryCda = addressList.FirstOrDefault(x => (x as MAddress).primary_cda__v);
        objAddress = primaryCda ?? addressList.First();
        returnList.Add(new VMAccountLookup() { Account = account, Location = locationLookup, Address = objAddress as MAddress });
      }
      else
      {
        returnList.Add(new VMAccountLookup() { Account = account, Location = locationLookup, Address = objAddress as MAddress });
      }

      return returnList;
    }

    /// <summary>
    /// Reorders from InitialAccounts rather than from the current rows, flipping the direction on
    /// each call.
    /// </summary>
    internal void SortByName()
    {
      Accounts.Clear();
      _ascend = !_ascend;
      IList<VMAccountLookup> list;
      if (_ascend)
      {
        list = InitialAccounts.OrderBy(x => x.Account.formatted_name__v).ToList();
        SortIndicator = "▲ ";
      }
      else
      {
        list = InitialAccounts.OrderByDescending(x => x.Account.formatted_name__v).ToList();
        SortIndicator = "▼ ";
      }

      foreach (var v in list)
        Accounts.Add(v);
    }

    internal override void SelectAccount(VMAccountLookup account)
    {
      // Builds an active view model for the chosen account's id and object type, which the
      // navigation service then opens.
      var vmAccount =
        ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(account.Account.id, ConstantsMetadata.ACCOUNT_OBJECT_NAME,
          account.Account.object_type__v, eObjectState.Active);
      _navigationService.Navigate(ConstantsMetadata.ACCOUNT_OBJECT_NAME, vmAccount);
    }

    internal void Save()
    {
      // Parameters for non-DCR fields must be added before the detail save runs.
      vmDetail.VMAcctDetail.AddParametersForNonDCRsFieldsBeforeSave(true);
      vmDetail.Save(true, true);
    }
  }
}
