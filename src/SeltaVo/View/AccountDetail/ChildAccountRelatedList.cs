/*
 * Shows the child accounts related list, leaving out any row whose child_account__vr or
 * parent_account__vr reference has a blank id. Sort rebuilds SourceColl from FilteredSource with
 * this filter and then sorts it. RowsCount applies the same filter again so that the count matches
 * the rows Sort keeps. Delete clears the primary parent of the record before the base deletion
 * runs.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;

namespace SeltaVo.View.AccountDetail
{
    class ChildAccountRelatedList : TortenexRelatedList
    {
        /// <summary>
        /// A null parameter leaves SourceColl untouched.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (param == null)
            {
                return;
            }

            // FilteredSource is read before SourceColl is cleared. The clear happens even if no
            // row passes the filter, which leaves the list empty.
            var filteredSource = FilteredSource;

            SourceColl.Clear();

            var filteredSourceColl = new List<SObject>();
            foreach (var child in filteredSource)
            {
                // A row is kept unless one of its references rules it out, so rows with no
                // references stay.
                bool hasParent = true;
                
                if (child.References != null && child.References.Count > 0)
                {
                    foreach (var reference in child.References)
                    {
                        // Only a non-null reference whose id is null, empty or whitespace drops
                        // the row. For example, child_account__vr with id "" is dropped, while a
                        // null Value is kept.
                        if (reference.Key.Equals("child_account__vr") || reference.Key.Equals("parent_account__vr"))
                        {
                            if (reference.Value != null && string.IsNullOrWhiteSpace(reference.Value.id))
                            {
                                hasParent = false;
                                break;
                            }
                        }
                    }
                }

                if (hasParent)
                {
                    filteredSourceColl.Add(child);
                }
            }

            if (filteredSourceColl.Count > 0)
            {
                // The comparer uses the model type resolved from param.SObjectName, together with
                // the sort field, the direction and the optional reference field.
                filteredSourceColl.Sort(new RelatedListComparer(
                    SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending,
                    param.RefFieldName));

                // The sorted rows are added back one by one, in order.
                foreach (var sortedObj in filteredSourceColl)
                {
                    SourceColl.Add(sortedObj);
                }
            }
        }

        /// <summary>
        /// This counts FilteredSource with the same filter as Sort, not SourceColl, so it does not
        /// depend on whether Sort has run.
        /// </summary>
        public override int RowsCount {
            get {
                var filteredSource = FilteredSource;

                var filteredSourceColl = new List<SObject>();
                foreach (var child in filteredSource)
                {
                    bool hasParent = true;
                    
                    if (child.References != null && child.References.Count > 0)
                    {
                        foreach (var reference in child.References)
                        {
                            if (reference.Key.Equals("child_account__vr") || reference.Key.Equals("parent_account__vr"))
                            {
                                if (reference.Value != null && string.IsNullOrWhiteSpace(reference.Value.id))
                                {
                                    hasParent = false;
                                    break;
                                }
                            }
                        }
                    }

                    if (hasParent)
                    {
                        filteredSourceColl.Add(child);
                    }
                }

                return filteredSourceColl.Count;
            } 
        }

        internal override void Delete(SObject obj)
        {
            // The primary parent is cleared for the record id before the base class removes the
            // row.
            AccountUtils.clearPrimaryParent(obj.id);
            base.Delete(obj);
        }
    }
}
