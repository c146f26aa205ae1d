/*
 * Drives the detailing part of a call report: it decides once, at construction, whether a
 * multichannel cycle plan sub-section is shown, and builds the lists of selectable detail
 * products, optionally one list per product group. It keeps each product's selection flag and
 * priority in step with CallData.CallDetails. Product clicks go through OnDetailProductItemClick
 * to AddDetailProduct or RemoveDetailProduct, which update CallData and tell the discussion
 * section. InitDetailProducts must be called to fill DetailProducts.
 * RegisterCallDetailsCollectionChanged attaches the handlers that renumber priorities and rebuild
 * the lists, and Cleanup detaches them.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Metadata.SeltaVo.Metadata.VaultObject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Metadata.Call;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using MelneDor.Common.Applications.Models;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
  public class VMCallDetailing : TortenexObservableObject
  {
    private readonly CallDiscussionControlSection _discussionField;
    private bool _showMCCPSection;
    private bool _mccpNoDataMsgVisible;
    private double _editPriorityWidth;
    private RelayCommand _addOtherCommand;

    public VMCallReport CallData { get; set; }

    public bool ShowMCCPSection
    {
      get => _showMCCPSection;
      set => SetProperty(ref _showMCCPSection, value, nameof (ShowMCCPSection));
    }

    public bool MCCPNoDataMsgVisible
    {
      get => _mccpNoDataMsgVisible;
      set => SetProperty(ref _mccpNoDataMsgVisible, value, nameof (MCCPNoDataMsgVisible));
    }

    public VMMCCPCallDetailSubSection VMMCCPSubSection { get; set; }

    public bool ShowAddOtherButton
    {
      get
      {
        // True only when favorites are enabled and the full product list is longer than the detail
        // list, e.g. 12 against 9 leaves 3 products that can still be added.
        return CallData.IsMyFavoriteEnabled && CallData.IncludeAllDetailProducts.Count > CallData.DetailProducts.Count;
      }
    }

    public double EditPriorityWidth
    {
      get => _editPriorityWidth;
      set => SetProperty(ref _editPriorityWidth, value, nameof (EditPriorityWidth));
    }

    /// <summary>
    /// Field initializers run before the constructor body, so the provider is already set when the
    /// constructor calls initMCCPSubSection.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    public ObservableCollection<VMDetailProducts> DetailProducts { get; } = new ObservableCollection<VMDetailProducts>();

    internal VMCallDetailing(VMCallReport callData, CallDiscussionControlSection discussionField)
    {
      this.CallData = callData;
      this._discussionField = discussionField;
      this.initMCCPSubSection();
    }

    internal void initMCCPSubSection()
    {
      // Detail priority counts only when the setting is "1" and the detail_priority__v field
      // exists on the cycle plan product object.
      bool flag1 = TortenexSettings.GetSetting("mccp_enable_detail_priority__v", "multichannel_settings__v") == "1" && this._metadataProvider.GetObjectField("detail_priority__v", "mc_cycle_plan_product__v", true) != null;
      bool flag2 = TortenexSettings.GetSetting("mccp_enable_goals_rem__v", "multichannel_settings__v") == "1";
      // The setting holds object type API names separated by semicolons; when it is absent, a
      // single empty entry stands in so the Contains check below still runs.
      string[] source = TortenexSettings.GetTextWithDefault("mccp_disable_call_widget__v", null, "multichannel_settings__v") != null ? TortenexSettings.GetTextWithDefault("mccp_disable_call_widget__v", null, "multichannel_settings__v").Split(';') : new string[1]
      {
        ""
      };
      ObjectType objectTypeById = this._metadataProvider.GetObjectTypeById(this.CallData.RecordTypeId, "call2__v");
      int num;
      // The section is hidden when both features are off, when the call's object type is in the
      // disabled list, or when the call has no account or no call record.
      if (!flag1 && !flag2 || source.Contains<string>(objectTypeById.ApiName) || this.CallData.Account == null || this.CallData.Call == null)
      {
        num = 0;
      }
      else
      {
        num = 1;
      }
      this.ShowMCCPSection = num != 0;
      if (!this.ShowMCCPSection)
        return;
      this.VMMCCPSubSection = new VMMCCPCallDetailSubSection(this.CallData, flag1, flag2);
      // Copies the sub-section's visibility into a bool the view can bind to.
      this.MCCPNoDataMsgVisible = this.VMMCCPSubSection.NoDataMessage == Visibility.Visible;
    }

    internal void InitDetailProducts()
    {
      this.DetailProducts.Clear();
      // Without detail groups, every product goes into one list with no group label.
      if (!this._metadataProvider.IsDetailGroupEnabled())
      {
        VMDetailProducts vmDetailProducts = this.initVMDetailProducts(this.CallData.DetailProducts);
        this.DetailProducts.Add(vmDetailProducts);
      }
      else
      {
        // With groups, there is one list per product group, ordered by the group key, and products
        // are ordered inside each group; a product with no group falls under a null key.
        foreach (IGrouping<MProduct, CallProduct> grouping in this.CallData.DetailProducts.GroupBy<CallProduct, MProduct>(x => x.Product.ProductGroup).OrderBy<IGrouping<MProduct, CallProduct>, MProduct>(x => x.Key))
        {
          VMDetailProducts vmDetailProducts = this.initVMDetailProducts(grouping.OrderBy<CallProduct, MProduct>(x => x.Product));
          if (grouping.Key == null)
          {
            vmDetailProducts.DetailGroupLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_COMMON, MessageCatalogConstants.MSG_CAT_COMMON, "Common");
          }
          else
          {
            vmDetailProducts.DetailGroupLabel = grouping.Key.name__v;
            vmDetailProducts.DetailGroupId = grouping.Key.id;
          }
          this.DetailProducts.Add(vmDetailProducts);
        }
      }
      // Building the lists clears every selection, so selections are re-applied from the call
      // details afterwards.
      this.SelectDetailProductsAccordingToCallDetails();
    }

    /// <summary>
    /// Clears selection and priority on each product, then puts detail topic products ahead of the
    /// rest, keeping input order within each part: [A, T, B] with T a topic becomes [T, A, B].
    /// </summary>
    private VMDetailProducts initVMDetailProducts(IEnumerable<CallProduct> list)
    {
      List<CallProduct> list1 = new List<CallProduct>();
      List<CallProduct> list2 = new List<CallProduct>();
      foreach (CallProduct callProduct in list)
      {
        callProduct.IsSelected = false;
        callProduct.PriorityInCall = 0;
        if (callProduct.Product.product_type__v == "detail_topic__v")
          list1.Add(callProduct);
        else
          list2.Add(callProduct);
      }
      return new VMDetailProducts()
      {
        Products = list1.Concat<CallProduct>(list2).ToList<CallProduct>(),
        VMCallData = this.CallData,
        Parent = this
      };
    }

    /// <summary>
    /// A product is selected and takes its priority when a CallDetail has the same ProductKey; only
    /// the first match counts.
    /// </summary>
    internal void SelectDetailProductsAccordingToCallDetails()
    {
      foreach (VMDetailProducts detailProduct1 in this.DetailProducts)
      {
        foreach (CallProduct detailProduct2 in detailProduct1.Products)
        {
          CallProduct detailProduct = detailProduct2;
          detailProduct.IsSelected = false;
          detailProduct.PriorityInCall = 0;
          CallDetail callDetail = this.CallData.CallDetails.FirstOrDefault<CallDetail>(y => y.Product.ProductKey == detailProduct.Product.ProductKey);
          if (callDetail != null)
          {
            detailProduct.IsSelected = true;
            detailProduct.PriorityInCall = callDetail.Detail.detail_priority__v;
            // Topic products are never made read-only here; other products become read-only when
            // an e-detail exists for them.
            if (detailProduct.Product.product_type__v != "detail_topic__v")
              detailProduct.IsDetailProductReadOnly = this.IsDetailProductCLMDetail(detailProduct.Product.ProductKey);
          }
        }
      }
      this.RaiseChangeSelectedProductsCount();
    }

    /// <summary>
    /// Only paper details are marked deleted and taken out of CallDetails; details of other types
    /// stay. The rest of the method runs for every type.
    /// </summary>
    public void RemoveDetail(CallDetail detail)
    {
      if (detail.Detail.type__v == "paper_detail__v")
      {
        detail.Detail.IsDeleted = true;
        this.CallData.CallDetails.Remove(detail);
      }
      // Product keys that still have a detail after the removal; keys that fail IsSomething are
      // left out.
      HashSet<string> detailProdKey = this.CallData.CallDetails.Where<CallDetail>(x => x.Product.ProductKey.IsSomething()).Select<CallDetail, string>(x => x.Product.ProductKey).ToHashSet<string>();
      using (IEnumerator<VMKeyMessage> enumerator = this.CallData.KeyMessages.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          VMKeyMessage keyMessage = enumerator.Current;
          // Key messages without products are left alone; one with products is deselected, and its
          // call key message dropped, only when none of its products still has a detail.
          if (keyMessage.KeyMessage.HasProducts() && keyMessage.KeyMessage.UserProducts.All<MProduct>(x => !detailProdKey.Contains(x.ProductKey)))
          {
            keyMessage.Selected = false;
            CallKeyMessage callKeyMessage = this.CallData.CallKeyMessages.FirstOrDefault<CallKeyMessage>(x => x.KeyMessage.KeyMessageId == keyMessage.KeyMessage.KeyMessageId);
            if (callKeyMessage != null)
              this.CallData.CallKeyMessages.Remove(callKeyMessage);
          }
        }
      }
      foreach (VMGroupedCallKeyMessages callKeyMessagesGroup in this.CallData.CallKeyMessagesGroups)
      {
        // Hides the key message groups for the removed detail's product.
        if (callKeyMessagesGroup.Product.ProductKey == detail.Product.ProductKey)
          callKeyMessagesGroup.IsGroupVisible = false;
      }
    }

    internal void RegisterLocationChangeMessage()
    {
      if (this.VMMCCPSubSection == null)
        return;
      this.VMMCCPSubSection.RegisterLocationChangeMessage();
    }

    /// <summary>
    /// Each handler is removed before it is added, so repeated calls never attach it twice;
    /// removing a handler that was never attached does nothing.
    /// </summary>
    internal void RegisterCallDetailsCollectionChanged()
    {
      this.CallData.CallDetails.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Details_CollectionChanged);
      this.CallData.CallDetails.CollectionChanged += new NotifyCollectionChangedEventHandler(this.Details_CollectionChanged);
      this.CallData.DetailProducts.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.DetailProductsOnCollectionChanged);
      this.CallData.DetailProducts.CollectionChanged += new NotifyCollectionChangedEventHandler(this.DetailProductsOnCollectionChanged);
      this.CallData.ClmCallKeyMessageRemoved -= new EventHandler(this.ClmCallKeyMessageRemoved);
      this.CallData.ClmCallKeyMessageRemoved += new EventHandler(this.ClmCallKeyMessageRemoved);
    }

    /// <summary>
    /// After a CLM key message is removed, recomputes the read-only flag for each product that
    /// still has a detail and is not a topic.
    /// </summary>
    private void ClmCallKeyMessageRemoved(object sender, EventArgs e)
    {
      foreach (VMDetailProducts detailProduct1 in this.DetailProducts)
      {
        foreach (CallProduct detailProduct2 in detailProduct1.Products)
        {
          CallProduct detailProduct = detailProduct2;
          CallDetail callDetail = this.CallData.CallDetails.FirstOrDefault<CallDetail>(y => y.Product.ProductKey == detailProduct.Product.ProductKey);
          if (callDetail != null && detailProduct.Product.product_type__v != "detail_topic__v")
            detailProduct.IsDetailProductReadOnly = this.IsDetailProductCLMDetail(detailProduct.Product.ProductKey);
        }
      }
    }

    /// <summary>
    /// Any change to the call's product list rebuilds the lists and re-applies selections.
    /// </summary>
    private void DetailProductsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.InitDetailProducts();
    }

    /// <summary>
    /// Renumbers priorities 1..n in collection order after every change; moving the third of three
    /// details to the top gives it 1 and the others 2 and 3. The sender must be the CallDetails
    /// collection.
    /// </summary>
    private void Details_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      int num1 = 1;
      ObservableCollection<CallDetail> observableCollection = sender as ObservableCollection<CallDetail>;
      foreach (CallDetail current in observableCollection)
      {
        int num2 = num1++;
        current.Detail.detail_priority__v = num2;
      }
    }

    public override void Cleanup()
    {
      base.Cleanup();
      if (this.VMMCCPSubSection != null)
        this.VMMCCPSubSection.Cleanup();
      this.CallData.CallDetails.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.Details_CollectionChanged);
      this.CallData.DetailProducts.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.DetailProductsOnCollectionChanged);
      this.CallData.ClmCallKeyMessageRemoved -= new EventHandler(this.ClmCallKeyMessageRemoved);
    }

    /// <summary>
    /// Returns false when CallData or its details are null.
    /// </summary>
    public bool IsDetailProductCLMDetail(string productKey)
    {
      if (this.CallData != null && this.CallData.CallDetails != null)
      {
        foreach (CallDetail callDetail in (Collection<CallDetail>) this.CallData.CallDetails)
        {
          if (callDetail.Product.ProductKey == productKey && callDetail.Detail.type__v == "edetail__v")
            return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True when a discussion on this product has an account tactic that some call objective also
    /// references; discussions with an empty tactic are skipped.
    /// </summary>
    public bool IsProductTiedToDiscussionWithTacticTiedToObjective(CallProduct product)
    {
      foreach (VMCallDiscussion callDisucssions in this.CallData.CallDisucssions)
      {
        if (callDisucssions.Discussion.product__v == product.Product.id)
        {
          string accountTacticId = callDisucssions.Discussion.account_tactic__v;
          if (!string.IsNullOrEmpty(accountTacticId))
          {
            VMCallObjectiveInCallReport objectiveInCallReport = this.CallData.CallObjectives.FirstOrDefault<VMCallObjectiveInCallReport>(x => x.Objective.account_tactic__v == accountTacticId);
            if (objectiveInCallReport != null)
              return true;
          }
        }
      }
      return false;
    }

    public string EditPriorityText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EDIT_PRIORITY, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Edit Priority");

    public string DetailingPriorityEmptyText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_DETAILING_PRIORITY_TEXT_IPAD, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Select products on the left, drag and drop the rows to reorder and update priorities");

    public string AddOtherText => MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_OTHER_LINK, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Other");

    public void OnDetailProductItemClick(CallProduct item)
    {
      if (item == null)
        return;
      // Toggles: an unselected product is added, a selected one removed.
      if (!item.IsSelected)
        this.AddDetailProduct(item);
      else
        this.RemoveDetailProduct(item);
    }

    /// <summary>
    /// When addDiscussion is false, or there is no discussion section, the discussion section is
    /// not told.
    /// </summary>
    public void AddDetailProduct(CallProduct item, bool addDiscussion = true)
    {
      this.CallData.SelectDetailProducts(new List<CallProduct>()
      {
        item
      });
      // Runs after CallData.SelectDetailProducts, so it can read the priority from a matching
      // detail.
      this.AddProductInCallDetailing(item);
      if (this._discussionField == null || !addDiscussion)
        return;
      this._discussionField.ProductsAdded(new List<CallProduct>()
      {
        item
      });
    }

    public void RemoveDetailProduct(CallProduct item, bool updateDetailProducts = true)
    {
      CallDetail detail = this.CallData.CallDetails.FirstOrDefault<CallDetail>(x => x.Product.ProductKey == item.Product.ProductKey);
      if (detail != null)
        this.RemoveDetail(detail);
      // Passing false skips re-applying selections, leaving the product's flags as they were.
      if (updateDetailProducts)
        this.SelectDetailProductsAccordingToCallDetails();
      // The discussion section is told even when no detail was found for the product.
      if (this._discussionField == null)
        return;
      this._discussionField.ProductsRemoved(new List<CallProduct>()
      {
        item
      });
    }

    public void AddProductInCallDetailing(CallProduct callProduct)
    {
      if (callProduct == null)
        return;
      callProduct.IsSelected = true;
      CallDetail callDetail = this.CallData.CallDetails.FirstOrDefault<CallDetail>(y => y.Product.ProductKey == callProduct.Product.ProductKey);
      // Without a matching detail, PriorityInCall keeps its earlier value.
      if (callDetail != null)
        callProduct.PriorityInCall = callDetail.Detail.detail_priority__v;
      this.RaiseChangeSelectedProductsCount();
    }

    public void RaiseChangeSelectedProductsCount()
    {
      foreach (VMDetailProducts detailProduct in this.DetailProducts)
        detailProduct.RaiseChangeProductsCount();
    }

    public void RemoveProductInCallDetailing(CallProduct callProduct)
    {
      if (callProduct == null)
        return;
      callProduct.IsSelected = false;
      callProduct.PriorityInCall = 0;
      this.RaiseChangeSelectedProductsCount();
    }

    public RelayCommand AddOtherCommand
    {
      get
      {
        // The command is built on first access and cached; it opens the product search as a modal,
        // with this view model as its child.
        return this._addOtherCommand ?? (this._addOtherCommand = new RelayCommand(() =>
        {
          IMediaLibraryRootVMCommon service = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
          VMSearchCallDetailProducts instance = ServiceLocator.Current.GetInstance<VMSearchCallDetailProducts>();
          instance.ChildViewModel = this;
          service.ShowModal(instance);
        }));
      }
    }
  }
}
