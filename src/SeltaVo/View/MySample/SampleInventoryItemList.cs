/*
 * Presents sample inventory items as a related list with no edit, view or delete actions, one
 * standard width for every column and an empty default sort column. The filtered source is
 * computed once from the parent model and cached. Sort reorders that cached list, either through
 * each item's own insertion order or through a field comparer, and then pushes it into the
 * displayed collection.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.View.Controls;

namespace SeltaVo.View.MySample
{
    class SampleInventoryItemList : TortenexRelatedList
    {
        protected override bool IsEditablefromRL(SObject sObject)
        {
            return false;
        }

        protected override bool IsViewableFromRL(SObject sObject)
        {
            return false;
        }

        protected override bool IsDeleteablefromRL(SObject sObject)
        {
            return false;
        }

        protected override int GetColumnWidth(DescribeFieldConfig field, int columnIndex)
        {
            return STANDARD_COLUMN_WIDTH;
        }

        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            return new RelatedlistSortCmdParam("", "");
        }

        /// <summary>
        /// Filled on the first read of FilteredSource and not cleared anywhere in this class, so
        /// later reads return the same list object.
        /// </summary>
        private List<SObject> _filteredSource = null;
        public override List<SObject> FilteredSource
        {
            get
            {
                if (_filteredSource != null)
                    return _filteredSource;

                _filteredSource = GetFilteredSObjects(
                   "sample_inventory__vr",
                   this.DescribeControl.ObjectName,
                   this.DataContext.BaseDataContext.Model,
                   this.DescribeControl.DescrSection.CriterialVql);

                return _filteredSource;
            }
        }

        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (param != null && DataContext == null || 
                DataContext.BaseDataContext == null || 
                DataContext.BaseDataContext.Model == null)
                return;
            
            var originalSource = FilteredSource;
            if (originalSource == null) return;

            // With no sort field name, the items are rebuilt into a new list through
            // InsertByOrder, which applies the items' own ordering; the cast expects every source
            // object to be an MSampleInventoryItem.
            if (String.IsNullOrEmpty(param?.SortFieldName))
            {
                var items = new List<MSampleInventoryItem>();
                foreach (SObject m in originalSource)
                    items.InsertByOrder((MSampleInventoryItem)m);

                _sourceColl.ReplaceForSorting(items);
            }
            else
            {
                // Sorts the cached list in place, so FilteredSource keeps this order for later
                // reads and later sorts.
                originalSource.Sort(
                    new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), param.SortFieldName, param.Ascending, param.RefFieldName));
                _sourceColl.ReplaceForSorting(originalSource);
            }


            // Once rows exist, the placeholder control shown for an empty list is taken off the
            // panel.
            if (_sourceColl.Count > 0 && _noRecordsCtrl != null)
                _rlControl.Children.Remove(_noRecordsCtrl);
        }

        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
            CommonServiceLocator.ServiceLocator.Current
                .GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
    }
}
