/*
 * Builds the delivery-location lookup for an order page. On each request it drops the previous
 * lookup view model and creates a new one over the VMOrder in the data context. It fills the
 * lookup with that order's partner delivery locations and titles it from the order's delivery
 * location field metadata.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.OrderManagement;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Model;
using SeltaVo.ViewModel.GenericVM;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.GenericView.Lookup;
using MelneDor.Common;
using MelneDor.Common.Wrappers;
using SeltaVo.Navigation;
using SeltaVo.Common;

namespace SeltaVo.View.OrderManagement
{
  class OrderAccountPartnerDeliveryLocationPageField : TortenexLinkLabelMVVM
  {
    /// <summary>
    /// Resolved once per instance from the service locator when the field is constructed.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    public OrderAccountPartnerDeliveryLocationPageField(DescribeFieldConfig descr)
      : base(descr)
    {
    }

    protected override VMLookup GetVMLookup(string sobjName, string initialFilter = null)
    {
      // Cleans up the lookup built by an earlier call before the inherited field is overwritten.
      // The null-conditional covers the first call.
      _lookupVM?.Cleanup();

      var vmOrder = this.GetDataContext() as VMOrder;
      _lookupVM = new VMLookup(sobjName, vmOrder.Order, null, GetControllingFieldPredicate(sobjName));
      // The candidate rows are the order's PartnerDeliveryLocations, and initialFilter is passed
      // through unchanged.
      _lookupVM.Initialize(GetLookupItems(), vmOrder.PartnerDeliveryLocations, initialFilter);

      var deliveryLocationField = _metadataProvider.GetFieldDefn("order__v", "delivery_location__v");
      // If the field definition is not found, the lookup keeps whatever title it had by default.
      if (deliveryLocationField != null)
      {
        _lookupVM.Title = deliveryLocationField.Label;
      }

      return _lookupVM;
    }

    /// <summary>
    /// Each candidate row shows its name as a link and its account partner id as a plain column.
    /// </summary>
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
