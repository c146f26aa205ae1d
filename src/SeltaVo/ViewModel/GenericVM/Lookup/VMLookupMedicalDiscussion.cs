/*
 * A lookup list for medical discussion products that replaces the base sort for the FormattedName
 * column with a product comparer and leaves other columns to VMLookup. The comparer reads the
 * MProduct behind each row. It orders by detail group, then by product order and name, then by
 * group order and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.ViewModel.GenericVM.Lookup;

namespace SeltaVo.ViewModel.GenericVM.Lookup {
  internal class VMLookupMedicalDiscussion : VMLookup {

    /// <summary>
    /// Keyed by sort field name; a name without an entry uses the base sort.
    /// </summary>
    private static readonly Dictionary<string, IComparer<VMLookupLineItem>> Comparers =
        new Dictionary<string, IComparer<VMLookupLineItem>> {
          { "FormattedName", new MedicalDiscussionProductComparer() }
        };

    public VMLookupMedicalDiscussion(string SObjectName, SObject ParentSobj, string FieldName, string controllingFieldPredicate) : base(SObjectName, ParentSobj, FieldName, controllingFieldPredicate) {
    }
    protected override List<VMLookupLineItem> SortRoutine(List<VMLookupLineItem> items, string sortFieldName, bool asc) {
      if (Comparers.TryGetValue(sortFieldName, out IComparer<VMLookupLineItem> comparer)) {
        // OrderBy keeps rows with equal keys in input order. Descending reverses the whole
        // comparison, so rows without a product come first instead of last.
        return (asc
            ? items.OrderBy(i => i, comparer)
            : items.OrderByDescending(i => i, comparer)).ToList();
      }

      return base.SortRoutine(items, sortFieldName, asc);
    }
  }

  public class MedicalDiscussionProductComparer : IComparer<VMLookupLineItem> {
    public int Compare(VMLookupLineItem x, VMLookupLineItem y) {
      MProduct px = x?.Sobj as MProduct;
      MProduct py = y?.Sobj as MProduct;

      if (px == null && py == null) return 0;
      // Rows whose object is not an MProduct sort after all products.
      if (px == null) return 1;
      if (py == null) return -1;

      int cmp;

      // 1. Products without a detail group first
      int hasDetailGroupX = (px.ProductGroup != null && px.HasDetailGroup) ? 1 : 0;
      int hasDetailGroupY = (py.ProductGroup != null && py.HasDetailGroup) ? 1 : 0;

      // A product whose ProductGroup is null counts as having no detail group, whatever
      // HasDetailGroup says, so it sorts first.
      cmp = hasDetailGroupX.CompareTo(hasDetailGroupY);
      if (cmp != 0) return cmp;

      // 2. Direct product display_order
      cmp = (px.display_order__v ?? int.MaxValue)
                .CompareTo(py.display_order__v ?? int.MaxValue);
      // A missing display_order reads as int.MaxValue, so an order of 3 comes before an unset one,
      // and two unset orders tie and fall through to the name.
      if (cmp != 0) return cmp;

      // 3. Direct product name
      cmp = string.Compare(px.name__v, py.name__v, StringComparison.OrdinalIgnoreCase);
      if (cmp != 0) return cmp;

      // 4. Product group display_order
      cmp = (px.ProductGroup?.display_order__v ?? int.MaxValue)
                .CompareTo(py.ProductGroup?.display_order__v ?? int.MaxValue);
      if (cmp != 0) return cmp;

      // 5. Product group name
      cmp = string.Compare(
          ((SObject)px.ProductGroup)?.name__v,
          ((SObject)py.ProductGroup)?.name__v,
          StringComparison.OrdinalIgnoreCase);

      // A product without a group has a null group name, which string.Compare orders before any
      // non-null name.
      return cmp;
    }
  }
}
