/*
 * Runs a modal for choosing which detail products go on a call. It filters the call's detail
 * products by search text and shows them as one list, or as one list per product group. It keeps
 * an ordered selection in which each product's position is its priority. On activation it loads
 * labels, filters, and preselects products that already have call details, and every search change
 * refilters and rebuilds the lists. Closing with OK first checks the selection against
 * restrictions; after the modal finishes, the selection is applied to the call through
 * ChildViewModel. CallData is read through ChildViewModel, so ChildViewModel has to be set before
 * activation.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using Prism.Services.Dialogs;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.ViewModels;
using Tortenex.CrmDesktop.ViewModels.Core;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Universal;
using System.Collections.Generic;
using SeltaVo;
using System.Linq;
using SeltaVo.Localization;
using SeltaVo.Model;
using System.Threading.Tasks;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call;

public class VMSearchCallDetailProducts : ModalVM
{
    private IMetadataProvider _metadataProvider;
    private ITortenexMessageManager _messageManager;

    public VMSearchCallDetailProducts(IMetadataProvider MetadataProvider, ITortenexMessageManager MessageManager)
    {
        _metadataProvider = MetadataProvider;
        _messageManager = MessageManager;
        DetailProducts = new ObservableCollection<VMDetailProducts>();
        SelectedProductsInAddOthers = new ObservableCollection<CallProduct>();
        SearchDetailHits = new BatchObservableCollection<CallProduct>();

        _searchDetail = string.Empty;
        DetailingPrioritySectionTitle = string.Empty;
        SearchWaterMark = string.Empty;
        AddOtherTitle = string.Empty;
        DoneButtonLabel = string.Empty;
    }

    public VMCallDetailing ChildViewModel { get; set; }
    public VMCallReport CallData => ChildViewModel.CallData;
    public ObservableCollection<VMDetailProducts> DetailProducts { get; }
    /// <summary>
    /// Order matters here: a product's 1-based position in this collection is its priority, and
    /// lookups in it are by ProductKey.
    /// </summary>
    public ObservableCollection<CallProduct> SelectedProductsInAddOthers { get; }
    /// <summary>
    /// Holds the CallProduct objects taken directly from CallData.IncludeAllDetailProducts, whereas
    /// the lists in DetailProducts hold copies of them.
    /// </summary>
    public BatchObservableCollection<CallProduct> SearchDetailHits { get; }

    [ReactiveUI.Fody.Helpers.Reactive]
    public string SearchDetail
    {
        get { return _searchDetail; }
        set
        {
            // Only a real change triggers work, and the order is required: the hits are refiltered
            // first, the lists are rebuilt from those hits, and then the new list view models are
            // told their counts changed.
            if (_searchDetail != value)
            {
                _searchDetail = value;
                FilterDetailHits();
                InitDetailProducts();
                RaiseChangeTotalProductsCount();
            }
        }
    }
    private string _searchDetail;

    [ReactiveUI.Fody.Helpers.Reactive]
    public string DetailingPrioritySectionTitle { get; private set; }

    [ReactiveUI.Fody.Helpers.Reactive]
    public string SearchWaterMark { get; private set; }

    [ReactiveUI.Fody.Helpers.Reactive]
    public string AddOtherTitle { get; private set; }

    [ReactiveUI.Fody.Helpers.Reactive]
    public string DoneButtonLabel { get; private set; }

    protected override bool Activated(System.Reactive.Disposables.CompositeDisposable disposable)
    {
        var rt = base.Activated(disposable);

        SearchWaterMark = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
        AddOtherTitle = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_OTHER_LINK, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Other");
        DoneButtonLabel = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done");
        DetailingPrioritySectionTitle = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DETAILING_PRIORITY, MessageCatalogConstants.MSG_CAT_COMMON, "Detailing Priority");

        // Filtering must come before preselection, because preselection looks products up in
        // SearchDetailHits. With the initial empty search every name matches, since IndexOf with
        // an empty string returns 0.
        FilterDetailHits();

        if (CallData != null)
        {
            // Preselection follows the order of CallDetails, so existing details get priorities 1,
            // 2, 3 in that order.
            foreach (var productKey in CallData.CallDetails.Select(x => x.Product.ProductKey))
            {
                CallProduct product = SearchDetailHits.FirstOrDefault(x => x.Product.ProductKey == productKey);
                if (product != null)
                {
                    AddProductInAddOthers(product);
                }
            }
        }

        InitDetailProducts();

        return rt;
    }

    protected override async Task<bool> CanCloseModal(ExecResult execResult)
    {
        // Only OK is validated. When a restriction message exists, the warning is shown and
        // returning false keeps the modal open.
        if (execResult == ExecResult.OK && !ValidateAreSelectedProductsAllowed(out var message))
        {
            var validationMsg = new TortenexWarningOKCancel(message, null);
            await validationMsg.Show();
            return false;
        }

        return await base.CanCloseModal(execResult);
    }

    protected override Task AfterModalFinished(ExecResult execResult)
    {
        if (execResult == ExecResult.OK)
        {
            // This runs only after CanCloseModal let an OK close through, so the call is changed
            // only for a selection that passed validation.
            AddSelectedProducts();
        }
        return base.AfterModalFinished(execResult);
    }

    /// <summary>
    /// A product is a hit when its name or identifier contains the search text, ignoring case, and
    /// its no_details__v flag is false. Hits that already have a call detail get that detail's
    /// priority written onto the shared CallProduct object.
    /// </summary>
    private void FilterDetailHits()
    {
        var newHits = new List<CallProduct>();
        foreach (var item in CallData.IncludeAllDetailProducts)
        {
            if (item.Product.name__v.IndexOf(_searchDetail, StringComparison.OrdinalIgnoreCase) >= 0 || item.Product.product_identifier__v.IndexOf(_searchDetail, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (item.Product.no_details__v == false)
                {
                    newHits.Add(item);

                    var product = CallData.CallDetails.FirstOrDefault(y => y.Product.ProductKey == item.Product.ProductKey);
                    if (product != null)
                    {
                        item.PriorityInCall = product.Detail.detail_priority__v;
                    }
                }
            }
        }

        // The whole hit list is replaced in one batch rather than item by item.
        SearchDetailHits.Reset(newHits);
    }

    private void InitDetailProducts()
    {
        DetailProducts.Clear();
        // Without detail groups there is one unlabelled list. With groups there is one list per
        // ProductGroup, and the null group is labelled with the localized "Common" text.
        if (_metadataProvider.IsDetailGroupEnabled() == false)
        {
            var vmDetailProduct = InitVMDetailProducts(SearchDetailHits);
            DetailProducts.Add(vmDetailProduct);
        }
        else
        {
            var detailsGroupedBetter = SearchDetailHits.GroupBy(x => x.Product.ProductGroup).OrderBy(x => x.Key).ToList();
            foreach (var group in detailsGroupedBetter)
            {
                // Within a group, products are ordered by the Product objects' own comparison
                // before being copied.
                var vmDetailProduct = InitVMDetailProducts(group.OrderBy(x => x.Product).ToList());
                if (group.Key == null)
                {
                    vmDetailProduct.DetailGroupLabel = _messageManager.GetMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
                }
                else
                {
                    vmDetailProduct.DetailGroupLabel = group.Key.name__v;
                    vmDetailProduct.DetailGroupId = group.Key.id;
                }
                DetailProducts.Add(vmDetailProduct);
            }
        }

        // InitVMDetailProducts creates fresh, unselected copies, so selection and priority are
        // reapplied here by ProductKey.
        SelectAccordingToSelectedProductsInAddOthers();
    }

    private void SelectAccordingToSelectedProductsInAddOthers()
    {
        foreach (var detailProduct in DetailProducts)
        {
            foreach (var product in detailProduct.Products)
            {
                if (SelectedProductsInAddOthers.FirstOrDefault(y => y.Product.ProductKey == product.Product.ProductKey) != null)
                {
                    product.IsSelected = true;
                    product.PriorityInCall = GetPriorityInSelectedProductsInAddOthers(product);
                }
            }
        }
    }

    /// <summary>
    /// Returns the 1-based position of the product's key in the selection, or 0 when it is absent.
    /// For example, with the selection [A, B, C], B gives 2.
    /// </summary>
    private int GetPriorityInSelectedProductsInAddOthers(CallProduct toFindProduct)
    {
        int count = 1;
        foreach (var product in SelectedProductsInAddOthers)
        {
            if (product.Product.ProductKey == toFindProduct.Product.ProductKey)
            {
                return count;
            }
            count++;
        }

        return 0;
    }

    /// <summary>
    /// Each entry becomes a new CallProduct that shares the Product but starts unselected with
    /// priority 0. Topics (product_type__v "detail_topic__v") come first and all other products
    /// follow, each part keeping its input order.
    /// </summary>
    private VMDetailProducts InitVMDetailProducts(IEnumerable<CallProduct> list)
    {
        var sortedTopics = new List<CallProduct>();
        var sortedDetails = new List<CallProduct>();

        foreach (CallProduct detail in list)
        {
            CallProduct item = new CallProduct();
            item.IsSelected = false;
            item.PriorityInCall = 0;
            item.Product = detail.Product;

            if (detail.Product.product_type__v == "detail_topic__v")
            {
                sortedTopics.Add(item);
            }
            else
            {
                sortedDetails.Add(item);
            }
        }

        return new VMDetailProducts()
        {
            Products = sortedTopics.Concat(sortedDetails).ToList(),
            VMCallData = CallData,
            Parent = this,
        };
    }

    private bool IsProductAllowedOnCall(CallProduct item)
    {
        var vmCall = CallData;
        if (vmCall == null)
        {
            return false;
        }
        // A product is allowed only if its Product is among the call's
        // IncludeNonFavoriteDetailProducts; with no call data nothing is allowed.
        return vmCall.IncludeNonFavoriteDetailProducts.Select(p => p.Product).Contains(item.Product);
    }

    private void AddSelectedProducts()
    {
        InitDetailProducts();
        var selectedProductKeys = SelectedProductsInAddOthers.Select(x => x.Product.ProductKey).ToHashSet();
        // Products are taken from all of the call's detail products, not from the current hits, so
        // a selected product hidden by the search text is still added.
        var productsToAdd = CallData.IncludeAllDetailProducts.Where(x => selectedProductKeys.Contains(x.Product.ProductKey)).ToList();
        // Keys of existing call details that are no longer selected. For example, details {A, B}
        // and selection {B, C} give {A} to remove.
        var removedProductKeys = CallData.CallDetails.Select(product => product.Product.ProductKey).Except(productsToAdd.Select(x => x.Product.ProductKey)).ToHashSet();
        foreach (var product in CallData.DetailProducts.Where(product => removedProductKeys.Contains(product.Product.ProductKey)))
        {
            ChildViewModel.RemoveDetailProduct(product, updateDetailProducts: false);
        }

        // Any removals happen first, then the whole selection is passed to the call in one step.
        CallData.AddNewDetailProducts(productsToAdd);

        // These keys are taken after AddNewDetailProducts, so addDiscussion is true only for
        // products that still have no call detail at that point.
        var detailProductKeys = CallData.CallDetails.Select(product => product.Product.ProductKey).ToHashSet();

        //Add the products in the same order that were selected
        foreach (var detailProduct in productsToAdd.OrderBy(GetPriorityInSelectedProductsInAddOthers))
        {
            ChildViewModel.AddDetailProduct(detailProduct, addDiscussion: !detailProductKeys.Contains(detailProduct.Product.ProductKey));
        }

        // Finally the child view model syncs its own selection state with the updated call
        // details.
        ChildViewModel.SelectDetailProductsAccordingToCallDetails();
    }

    /// <summary>
    /// Acts as a toggle: an unselected item is appended to the end of the selection, and a selected
    /// one is removed from it.
    /// </summary>
    public void OnDetailProductItemClick(CallProduct item)
    {
        if (item == null)
        {
            return;
        }

        if (!item.IsSelected)
        {
            AddProductInAddOthers(item);
        }
        else
        {
            RemoveProductInAddOthers(item);
        }
    }

    private bool ValidateAreSelectedProductsAllowed(out string message)
    {
        message = null;
        if (!SelectedProductsInAddOthers.Any())
        {
            return true;
        }
        var callMessages = new List<string>();

        var vmCall = CallData;
        // In mass detail mode with a unique group, every selected product is checked against every
        // attending person account, giving one message per restricted pair. Otherwise, each
        // product not allowed on the call gives one message using the call account's name.
        if (vmCall != null && vmCall.IsMassDetailMode && vmCall.IsGroupUnique)
        {
            var accounts = CallData.Attendees
                                   .Where(attendee => attendee.IsPersonAccount
                                                      && attendee.Attending)
                                   .ToList();
            foreach (var selectedProduct in SelectedProductsInAddOthers)
            {
                callMessages.AddRange(from errorAttendee
                                      in accounts
                                                   .Where(x => x.IsProductRestricted(selectedProduct.Product.name__v))
                    select CallReportMessageManager.GetRestrictDetailMessage(errorAttendee.DisplayName, selectedProduct.Product.name__v));
            }
        }
        else
        {
            callMessages.AddRange(from errorProduct
                                     in SelectedProductsInAddOthers
                                                   .Where(selectedProduct =>
                                                          !IsProductAllowedOnCall(selectedProduct))
                                    let accountName = CallData?.Account?.DisplayName
                                    select CallReportMessageManager.GetRestrictDetailMessage(accountName, errorProduct.Product?.name__v));
        }

        // The messages are joined with newlines, and the selection is valid only when there are
        // none.
        message = string.Join(Environment.NewLine, callMessages);
        return callMessages.Count == 0;
    }

    /// <summary>
    /// The match is by key, so the removed entry may be a different object from the clicked copy.
    /// Afterwards the remaining products in the lists are renumbered; for example, removing B from
    /// [A, B, C] moves C from priority 3 to 2.
    /// </summary>
    private void RemoveProductInAddOthers(CallProduct callProduct)
    {
        var product = SelectedProductsInAddOthers.FirstOrDefault(x => x.Product.ProductKey == callProduct.Product.ProductKey);
        if (product != null)
        {
            callProduct.IsSelected = false;
            SelectedProductsInAddOthers.Remove(product);
            SelectAccordingToSelectedProductsInAddOthers();
        }
    }

    private void AddProductInAddOthers(CallProduct callProduct)
    {
        if (callProduct != null)
        {
            callProduct.IsSelected = true;
            SelectedProductsInAddOthers.Add(callProduct);
            // The priority is the new count, so the third product selected gets 3.
            callProduct.PriorityInCall = SelectedProductsInAddOthers.Count;
        }
    }

    private void RaiseChangeTotalProductsCount()
    {
        foreach (var product in DetailProducts)
        {
            // Each list view model raises its own count change, so views bound to every group
            // update.
            product.RaiseChangeProductsCount();
        }
    }
}
