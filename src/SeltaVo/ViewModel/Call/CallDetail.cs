/*
 * Pairs a call detail record with its product to give display text and a sort order. ToString and
 * DetailGroupString check the metadata provider's detail-group switch to decide whether group
 * names appear, and CompareTo hands ordering to the MCallDetail records. The provider is taken
 * from the service locator when each instance is created.
 */
using System;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call;

public class CallDetail : IComparable<CallDetail>
{
    public MCallDetail Detail { get; set; }
    public MProduct Product { get; set; }

    // Helpers for metadata access
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public CallDetail() { }


    public CallDetail(MCallDetail detail, MProduct prod)
    {
        Detail = detail;
        Product = prod;
    }

    public override String ToString()
    {
        // Returns null rather than an empty string when either half of the pair is missing.
        if (Detail == null || Product == null)
        {
            return null;
        }
        // Example: group "G", product "P", type "T" gives "G:P:T"; with no group or the switch
        // off, "P:T".
        if (!string.IsNullOrEmpty(Detail.detail_group__v) && _metadataProvider.IsDetailGroupEnabled())
        {
            return Detail.detail_group__v + ":" + Product.name__v + ":" + this.Detail.type__v;
        }
        else
        {
            return Product.name__v + ":" + this.Detail.type__v;
        }

    }
    public string DetailGroupString
    {
        get
        {
            string output = string.Empty;

            // Empty when there is no product or detail groups are off; otherwise the product group
            // name, or the catalog's "Common" text when the group or its name is blank.
            if (Product != null && _metadataProvider.IsDetailGroupEnabled())
            {
                if (Product.ProductGroup is not null && !string.IsNullOrWhiteSpace(Product.ProductGroup.name__v))
                {
                    return Product.ProductGroup.name__v;
                }

                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON,
                MessageCatalogConstants.MSG_CAT_COMMON, "Common");
            }
            return output;
        }
    }
    public int CompareTo(CallDetail other)
    {
        if (other != null)
        {
            // A non-null instance ranks after null.
            return Detail.CompareTo(other.Detail);
        }
        return 1;
    }

}
