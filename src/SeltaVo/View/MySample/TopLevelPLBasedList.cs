/*
 * A related list whose rows come from the SourceColl of a VMTopLevelPLBasedList data context. Its
 * default sort is descending on the field and object passed to the constructor, and sort requests
 * are handed on to the data context.
 */
using System;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.View.MySample
{
    class TopLevelPLBasedList : TortenexRelatedList
    {
        private string _sortFieldName;
        private string _sObject;

        public TopLevelPLBasedList(string sortFieldName, string SObject)
        {
            _sortFieldName = sortFieldName;
            _sObject = SObject;
        }

        internal override void BindItemsSource()
        {
            // Before a view model is assigned there is nothing to bind, so the call does nothing.
            if (DataContext != null)
            {
                View.ItemsSource = (DataContext as VMTopLevelPLBasedList).SourceColl;
            }
        }

        internal override void InitDataContext(TortenexObservableObject vmbase)
        {
            DataContext = vmbase as VMRelatedList;
        }

        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (DataContext != null)
            {
                DataContext.Sort(param);
            }
        }

        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            // Ascending is forced to false, so the default column always sorts descending. The
            // third argument is passed as an empty string.
            return new RelatedlistSortCmdParam(_sortFieldName, _sObject, "") { Ascending = false };
        }
    }
}
