/*
 * Holds one group of call products for the detailing list, with a header built from the group
 * label and a count. Count and click handling depend on Parent: under VMCallDetailing it counts
 * selected products and ignores clicks on read-only ones; under VMSearchCallDetailProducts it
 * counts all products; with any other parent it shows "(0)" and drops clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
  public class VMDetailProducts : TortenexObservableObject
  {
    private string _detailGroupLabel;

    public List<CallProduct> Products { get; set; }

    public string DetailGroupLabel
    {
      get => this._detailGroupLabel;
      set
      {
        // The header is refreshed only when the label really changed.
        if (!this.SetProperty<string>(ref this._detailGroupLabel, value, nameof (DetailGroupLabel)))
          return;
        this.RaisePropertyChanged("DetailGroupHeader");
      }
    }

    /// <summary>
    /// For example "Common (2)".
    /// </summary>
    public string DetailGroupHeader => $"{this.DetailGroupLabel} {this.ProductsCount}";

    public string DetailGroupId { get; set; }

    public VMCallReport VMCallData { get; set; }

    public object Parent { get; set; }

    public string CallSignature
    {
      get
      {
        // The signature is shown only when sign details is on for the call.
        if (this.VMCallData != null && this.VMCallData.Detailing_SignDetails)
          return this.VMCallData.Call.signature__v;
        return string.Empty;
      }
    }

    public string ProductsCount
    {
      get
      {
        object parent = this.Parent;
        return parent is VMCallDetailing ? $"({this.Products.Count<CallProduct>(x => x.IsSelected)})" : (parent is VMSearchCallDetailProducts ? $"({this.Products.Count})" : "(0)");
      }
    }

    public void OnDetailProductItemClick(CallProduct item)
    {
      if (item == null)
        return;
      if (this.Parent is VMCallDetailing parent)
      {
        if (item.IsDetailProductReadOnly)
          return;
        parent.OnDetailProductItemClick(item);
      }
      else
      {
        if (!(this.Parent is VMSearchCallDetailProducts searchParent))
          return;
        searchParent.OnDetailProductItemClick(item);
      }
    }

    public void RaiseChangeProductsCount()
    {
      this.RaisePropertyChanged("ProductsCount");
      this.RaisePropertyChanged("DetailGroupHeader");
    }
  }
}
