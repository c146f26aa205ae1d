/*
 * Records what one order-management event touches: its type and targets, the engine state it
 * started from, and the sets of affected lines, brand ids and group ids that AddAffected fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel.OrderManagement.OrderLine;
using SeltaVo.ViewModel.GenericFilters;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel.OrderManagement
{
    internal class DescrOrderEvent
    {
        internal EnumOMEvent EventType;
        internal OrderLine.VMOrderLine TargetLine;
        internal OrderBrand TargetBrand;
        internal OrderGroup TargetGroup;
        internal HashSet<OrderLine.VMOrderLine> Affected = new HashSet<OrderLine.VMOrderLine>();
        internal HashSet<string> Brands = new HashSet<string>();
        internal HashSet<string> Groups = new HashSet<string>();
        internal EnumOMEngineState FromState;

        internal void AddAffected(OrderLine.VMOrderLine line)
        {
            // Bundle packs and lines already recorded are skipped. A new line brings its kit item
            // lines too, but only the line's own brand and groups are added.
            if (line.IsBundlePack) return;
            if (Affected.Contains(line)) return;

            Affected.Add(line);
            foreach (var kitItemLine in line.GetKitItemLines())
                Affected.Add(kitItemLine);
            Brands.Add(line.Product.Brand.id);
            Groups.UnionWith(line.Product.GroupIds);
        }
    }
}
