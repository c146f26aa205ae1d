/*
 * Fills a call's product lists from the user's My Setup products and the product lists held by
 * RepoCallReports. It clears every list first, then adds detail products for each My Setup entry,
 * gated by allowed and restricted flags, product-group discussion and the favourites setting. It
 * then adds promotional and other products and, for non-event calls, the sample-type products.
 * These pass filters for user alignment, lots for virtual samples, product restrictions and the
 * allowed-product lists of the call and, in child-call mode, its parent call, before being routed
 * to a list by product type.
 */
using CommonServiceLocator;
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Repository
{
    public class RepoVMCallReport
    {
        /// <summary>
        /// Populates detail and sample products and sample lots on call based on the My Setup Products for the user
        /// </summary>
        static public void InitCallProducts(VMCallReport call)
        {
            // Every My Setup row is read here, including ones not allowed or restricted, because
            // IncludeAllDetailProducts lists all of them.
            List<MMySetupProduct> mySetupProducts = RepoCallReports.GetMySetupProductsForUser();

            // All lists are cleared so that calling this again rebuilds them instead of adding
            // duplicates.
            call.IncludeNonFavoriteDetailProducts.Clear();
            call.IncludeAllDetailProducts.Clear();
            call.DetailProducts.Clear();
            call.SampleProducts.Clear();
            call.BRCProducts.Clear();
            call.PromoProducts.Clear();
            call.OtherProducts.Clear();
            call.HVPromoProducts.Clear();
            call.AltSampleProducts.Clear();

            // Event calls skip the sample, printed-material, alternative-sample and high-value
            // promotional lists below.
            var isEventCall = call.IsEventCall();

            // Used to check whether a detail row's product group itself has an allowed,
            // unrestricted My Setup entry.
            var allowedMySetupProducts = mySetupProducts.Where(x => x.IsAllowed && !x.IsRestricted);
            var productsInCall = new HashSet<string>();
            // Get default setting for "show detail products initially" - 0 is "hide" and 1 is "show"
            var detailProductDiscussionDefault = TortenexSettings.GetIntegerWithDefault("product_detail_discussion_default__v", null, null, 1);
            // Used to track products that will be discussed if there is no My Favorite list
            var discussedProductsIfMyFavoriteNotSet = new List<CallProduct>();

            // Each My Setup row can match several detail rows with the same product id, for
            // example one per product group.
            foreach (var mySetup in mySetupProducts)
            {
                var details = RepoCallReports.DetailProducts.Where(x => x.id == mySetup.Product.id);
                // Check if there are products with bundle group that can be discussed
                var isBundleGroupDiscussionAllowed = details.FirstOrDefault(x => x.ProductGroup != null) != null;

                // All detail rows created for one My Setup row share its favorite flag.
                foreach (var detail in details)
                {
                    var currDetail = new CallProduct()
                    {
                        Product = detail,
                        Favorite = mySetup.favorite__v
                    };

                    // Every matched detail row goes into the full list, whatever its allowed or
                    // restricted state.
                    call.IncludeAllDetailProducts.InsertByOrder(currDetail);

                    if (mySetup.IsAllowed && !mySetup.IsRestricted)
                    {
                        // Allowed, unrestricted rows also go into the non-favourite list even when
                        // they are not marked favourite.
                        call.IncludeNonFavoriteDetailProducts.InsertByOrder(currDetail);

                        // Products flagged no_details__v stay in the two include lists but are
                        // never discussed.
                        if (!detail.no_details__v)
                        {
                            // if there are products with bundle group that can be discussed, 
                            // the product can only be discussed if the corresponding product group is allowed to discuss. 
                            var bundleGroups = allowedMySetupProducts.Where(x => x.product__v == detail.ProductGroupId);
                            // If none of this product's detail rows has a product group,
                            // discussion is not gated; otherwise this row is discussed only when
                            // an allowed My Setup entry exists for its ProductGroupId.
                            if (!isBundleGroupDiscussionAllowed || bundleGroups.FirstOrDefault() != null)
                            {
                                // Favourites, or any product when My Favorite is off, are
                                // discussed at once; other products are only held as candidates,
                                // and only when the setting is not 0.
                                if (mySetup.favorite__v || !call.IsMyFavoriteEnabled)
                                    call.DetailProducts.InsertByOrder(currDetail);
                                else if (detailProductDiscussionDefault != 0)
                                    discussedProductsIfMyFavoriteNotSet.Add(currDetail);
                            }
                        }
                    }
                }
            }

            // If there's only 1 product discussed that is not a favorite, and setting "product_detail_discussion_default__v" is 1, pre-populate the discussed detail product in Call2
            if (call.DetailProducts.Count == 0 && discussedProductsIfMyFavoriteNotSet.Count == 1
                && discussedProductsIfMyFavoriteNotSet[0].Product.eProductType == EnumProductType.Product)
            {
                // Example: favourites on, no favourite discussed and exactly one candidate of type
                // Product, so it is pre-filled; with two candidates, or none, the discussed list
                // stays empty.
                call.DetailProducts.Insert(0, discussedProductsIfMyFavoriteNotSet[0]);
            }

            // Union removes duplicates, so a product found in more than one source list is
            // processed once.
            var products = RepoCallReports.PromoProducts.Union(RepoCallReports.OtherProducts);
            if (!isEventCall)
            {
                products = products.Union(RepoCallReports.SampleProducts).Union(RepoCallReports.BRCProducts).Union(RepoCallReports.AltSampleProducts).Union(RepoCallReports.HvPromoProducts);
            }
            // Each product from the combined sources is checked below and then placed in exactly
            // one list chosen by its type.
            foreach (var sample in products)
            {
                // A product counts as a virtual sample either by type or when its product_type__v
                // is in the configured virtual-lot sample types.
                var isVirtualSampleProduct = (sample.eProductType == EnumProductType.VirtualProduct) || TortenexSettings.VirtualLotSampleTypes().Contains(sample.product_type__v);
                // A product is considered if it is a virtual sample, is not user-aligned, or the
                // user has a My Setup row for it.
                if (isVirtualSampleProduct || !sample.user_aligned__v || mySetupProducts.FirstOrDefault(x => x.product__v == sample.id) != null)
                {
                    var currSample = new CallProduct()
                    {
                        Product = sample
                    };

                    //Initialize sample lots for virtual sample products if we're allowed for those to be sampled on current call
                    if (isVirtualSampleProduct)
                    {
                        // Virtual samples with no lots to offer are dropped, since they could not
                        // be sampled on this call.
                        currSample.InitSampleLots();
                        if (currSample.Lots.Count == 0)
                            continue;
                    }

                    //Check if the parent product is restricted
                    var parentProduct = sample.GetParentProduct();
                    // In child-call mode the restriction and allowed-product checks are applied to
                    // both this call and its parent call.
                    if (call.IsChildCallMode && call.ParentVM != null)
                    {
                        // Restricted on this call means skip; restricted on the parent call means
                        // the product is not added either.
                        if (call.Entity.IsProductRestricted(parentProduct.name__v))
                            continue;
                        if (!call.ParentVM.Entity.IsProductRestricted(parentProduct.name__v))
                        {
                            // An empty allowed list means no limit, so the product passes unless a
                            // non-empty list on this call or the parent call leaves its parent
                            // product's name out.
                            bool isInDcrAllowedProds = call.AllowedProdutsOnCall.Count == 0 || call.AllowedProdutsOnCall.Contains(parentProduct.name__v);
                            if (call.IsChildCallMode && call.ParentVM != null)
                                isInDcrAllowedProds = isInDcrAllowedProds && (call.ParentVM.AllowedProdutsOnCall.Count == 0 || call.ParentVM.AllowedProdutsOnCall.Contains(parentProduct.name__v));

                            if (isInDcrAllowedProds)
                            {
                                // The product type decides the target list; any type not named
                                // here goes to OtherProducts.
                                switch (currSample.Product.eProductType)
                                {
                                    case EnumProductType.VirtualProduct:
                                        call.SampleProducts.Add(currSample);
                                        break;
                                    case EnumProductType.PhysicalProduct:
                                        call.AltSampleProducts.Add(currSample);
                                        break;
                                    case EnumProductType.PrintedMaterial:
                                        call.BRCProducts.Add(currSample);
                                        break;
                                    case EnumProductType.PromotionalMaterial:
                                        call.PromoProducts.Add(currSample);
                                        break;
                                    case EnumProductType.PromotionalMaterialHighValue:
                                        call.HVPromoProducts.Add(currSample);
                                        break;
                                    default:
                                        call.OtherProducts.Add(currSample);
                                        break;
                                }
                                productsInCall.Add(sample.id);
                            }
                        }
                    }
                    else
                    {
                        // Outside child-call mode only this call's restrictions and allowed list
                        // are checked, with the same rules as above.
                        if (call.Entity.IsProductRestricted(parentProduct.name__v))
                            continue;

                        bool isInDcrAllowedProds = call.AllowedProdutsOnCall.Count == 0 || call.AllowedProdutsOnCall.Contains(parentProduct.name__v);
                        if (isInDcrAllowedProds)
                        {
                            switch (currSample.Product.eProductType)
                            {
                                case EnumProductType.VirtualProduct:
                                    call.SampleProducts.Add(currSample);
                                    break;
                                case EnumProductType.PhysicalProduct:
                                    call.AltSampleProducts.Add(currSample);
                                    break;
                                case EnumProductType.PrintedMaterial:
                                    call.BRCProducts.Add(currSample);
                                    break;
                                case EnumProductType.PromotionalMaterial:
                                    call.PromoProducts.Add(currSample);
                                    break;
                                case EnumProductType.PromotionalMaterialHighValue:
                                    call.HVPromoProducts.Add(currSample);
                                    break;
                                default:
                                    call.OtherProducts.Add(currSample);
                                    break;
                            }
                            productsInCall.Add(sample.id);
                        }
                    }
                }
            }
        }
    }
}
