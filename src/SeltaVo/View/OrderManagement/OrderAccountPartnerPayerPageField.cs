 /*
  * Builds the payer lookup for an order page. Each time it is asked, it cleans up the earlier
  * lookup view model and builds a new one bound to the current VMOrder's order. It seeds the
  * lookup with the order's Payers and takes the title from the order's payer field metadata. Rows
  * show the name as a link plus the account partner id.
  */
 using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.ViewModels.OrderManagement;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using Metadata.SeltaVo.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using SeltaVo.View.Controls.GenericView.Lookup;

namespace SeltaVo.View.OrderManagement
{
  public class OrderAccountPartnerPayerPageField : TortenexLinkLabelMVVM
  {
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    public OrderAccountPartnerPayerPageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
      // The lookup from the previous call is cleaned up first, because _lookupVM is reused across
      // calls. It is null on the first call.
      _lookupVM?.Cleanup();

      var vmOrder = this.GetDataContext() as VMOrder;
      // The record given to the lookup is the order itself, along with the predicate from
      // GetControllingFieldPredicate for this object name.
      _lookupVM = new VMLookup(sobjName, vmOrder.Order, null, GetControllingFieldPredicate(sobjName));
      _lookupVM.Initialize(GetLookupItems(), vmOrder.Payers, initialFilter);

      var payerField = _metadataProvider.GetFieldDefn("order__v", "payer__v");
      // The title is changed only when metadata defines order__v.payer__v. Otherwise the lookup's
      // own title stands.
      if (payerField != null)
      {
        _lookupVM.Title = payerField.Label;
      }

      return _lookupVM;
    }

    protected override List<LookupItem> GetLookupItems()
    {
      return new List<LookupItem>
      {
        new LookupItem { LookupItemType = LookupItemType.HyperLink, FieldName = "name__v" },
        new LookupItem { LookupItemType = LookupItemType.Field, FieldName = "account_partner_id__v" },
      };
    }
  }
}
