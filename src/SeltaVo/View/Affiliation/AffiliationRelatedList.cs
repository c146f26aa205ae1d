/*
 * Affiliation related list that picks a cell element per column and hides child rows whose account
 * or person references all lack an id. CreateElement chooses between reference, hyperlink,
 * parent-reference and text-block elements. Sort and RowsCount apply the same filter over
 * _referenceKeys, so the row count matches the filtered list that Sort passes to
 * SortAndUpdateUpdateLeftPanel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.View.Controls;



namespace SeltaVo.View.Affiliation
{
    class AffiliationRelatedList : TortenexRelatedList
    {
        internal override XElement CreateElement(Metadata.DescribeFieldConfig field, int count)
        {
            XElement element = null;
            var vaultField = field.DefnField;
            // The map__v field of an address__v list is shown as a link even when the field is not
            // flagged as a URL.
            bool isUrl = vaultField.IsUrl || (DescribeControl.ObjectName.Equals("address__v") && vaultField.Name.Equals("map__v"));
            // A dotted bind path, such as "Parent.Name", means the value comes from a property of
            // a related object.
            bool isParentRef = !string.IsNullOrEmpty(field.BindProperty) && field.BindProperty.Contains(".");
            bool isRefButReadOnly = !string.IsNullOrEmpty(vaultField.ReferenceTo) && vaultField.RelationshipOutboundName != null;
            bool isPersonNameReadonly = vaultField.Name.Equals("name__v") && !isParentRef;
            // The order of the checks decides ties. A field that is both a URL and a reference, or
            // a name__v field that is also a URL, becomes a reference element.
            if (isRefButReadOnly || isPersonNameReadonly)
            {
                string binding = @"{Binding}";
                if (isRefButReadOnly)
                {
                    // For an outbound name "x__vr" this yields "{Binding Path=References[x__vr]}",
                    // so the cell binds to the referenced object instead of the raw field.
                    binding = @"{Binding Path=References[" + vaultField.RelationshipOutboundName +
                              @"]}";
                }
                element = CreateReferenceElement(field, count, binding);
            }
            else if (isUrl)
            {
                element = CreateHyperlinkElement(field, count);
            }
            else if (isParentRef)
            {
                element = CreateParentRefElement(field, count);
            }
            else
            {
                element = CreateTextBlockElement(field, count);
            }

            return element;
        }
        internal override void Sort(ViewModel.RelatedlistSortCmdParam param)
        {
            if (param == null)
                return;
            List<SObject> childsToSort = DataContext.BaseDataContext.Model.GetChild(param.RLName);
            // List.Sort works in place on the list GetChild returned, before any rows are filtered
            // out.
            childsToSort.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending, param.RefFieldName));
            List<SObject> sortedChilds = new List<SObject>();
            foreach (SObject item in childsToSort)
            {
                bool shouldKeep = true;
                if (item.References != null && item.References.Count > 0)
                {
                    // Only the listed keys actually present on the item are checked. An item with
                    // none of them is kept. Otherwise it is kept if any present key points to an
                    // object with a non-blank id. For example, a null to_account__vr and a
                    // from_account__vr with id "A1" keeps the row.
                    var refKeysWithNonNullValues = _referenceKeys.Intersect(item.References.Keys.ToList()).ToList();
                    if (refKeysWithNonNullValues.Count > 0)
                    {
                        shouldKeep = refKeysWithNonNullValues.Any(k => ContainsValidId(item.References[k]));
                    }
                }
                if (shouldKeep)
                {
                    sortedChilds.Add(item);
                }
            }

            SortAndUpdateUpdateLeftPanel(sortedChilds);
        }

        private bool ContainsValidId(SObject refObj)
        {
            // A null reference, or an id that is empty or whitespace, counts as invalid.
            return refObj != null && !string.IsNullOrWhiteSpace(refObj.id);
        }

        private List<string> _referenceKeys = new List<string> { "to_account__vr", "from_account__vr", "to_person__vr", "from_person__vr" };
        public override int RowsCount
        {
            get
            {
                // Same filter as Sort, but the child list is looked up by DescribeControl.Name and
                // is not sorted.
                List<SObject> childsToSort = DataContext.BaseDataContext.Model.GetChild(DescribeControl.Name);
                List<SObject> childs = new List<SObject>();
                foreach (SObject item in childsToSort)
                {
                    bool shouldKeep = true;
                    if (item.References != null && item.References.Count > 0)
                    {
                        var refKeysWithNonNullValues = _referenceKeys.Intersect(item.References.Keys.ToList()).ToList();
                        if (refKeysWithNonNullValues.Count > 0)
                        {
                            shouldKeep = refKeysWithNonNullValues.Any(k => ContainsValidId(item.References[k]));
                        }
                    }
                    if (shouldKeep)
                    {
                        childs.Add(item);
                    }
                }
                return childs.Count;
            }
        }
    }
}
