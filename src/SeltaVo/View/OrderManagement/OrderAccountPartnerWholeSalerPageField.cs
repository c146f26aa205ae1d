/*
 * Builds the wholesaler lookup for an order page. The lookup lists copies of the order's partner
 * wholesalers. In each copy the contract reference is blanked unless it names one of the order
 * account's contracts. The title comes from the order's wholesaler field metadata, and rows show
 * the contract by its name.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;

using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.Model;

namespace SeltaVo.View.OrderManagement
{
  public class OrderAccountPartnerWholeSalerPageField : TortenexLinkLabelMVVM
  {
    /// <summary>
    /// Resolves the provider from the service locator on every access rather than caching it.
    /// </summary>
    private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public OrderAccountPartnerWholeSalerPageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
      _lookupVM?.Cleanup();

      var vmOrder = this.GetDataContext() as VMOrder;
      _lookupVM = new VMLookup(sobjName, vmOrder.Order, null, GetControllingFieldPredicate(sobjName));

      var listWhole = new List<MAccountPartner>();
      // Example: if a wholesaler's contract__v holds an id that is absent from
      // vmOrder.Account.Contracts, its copy gets an empty contract__v, so the contract column
      // shows nothing for that row.
      foreach (var whole in vmOrder.PartnerWholeSalers)
      {
        // The blanking is applied to the object returned by Clone, not to the entry held in
        // PartnerWholeSalers.
        var newWhole = (MAccountPartner) whole.Clone();
        if (!vmOrder.Account.Contracts.Any(x => x.id == newWhole.contract__v))
          newWhole.contract__v = string.Empty;
        listWhole.Add(newWhole);
      }

      // The lookup gets the adjusted copies, not vmOrder.PartnerWholeSalers.
      _lookupVM.Initialize(GetLookupItems(), listWhole, initialFilter);

      var wholesaleField = MetadataProvider.GetFieldDefn("order__v", "wholesaler_account_partner__v");
      if (wholesaleField != null)
      {
        _lookupVM.Title = wholesaleField.Label;
      }

      return _lookupVM;
    }

    protected override List<LookupItem> GetLookupItems()
    {
      return new List<LookupItem>
      { 
        new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" },
        new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account_partner_id__v" },

        new LookupItem { LookupItemType = LookupItemType.IdRefFieldLookUp, FieldName = "contract__v", OtherSObjName = "contract__v", RefFieldName = "name__v" }
      };
    }
  }

}
