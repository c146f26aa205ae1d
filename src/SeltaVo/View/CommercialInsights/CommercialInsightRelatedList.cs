/*
 * Shows commercial insight records as a related list backed by a VMTopLevelPLBasedList view model.
 * buildFullRelatedList creates a grid holding a single-selection list view, sets up the header and
 * the view, then BindItemsSource sorts by the current column and binds the view model's source
 * collection. If that collection is empty, a no-records text is added to the same grid. The
 * default sort is descending on the first configured column.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Model;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.CommercialInsights
{
    public class CommercialInsightRelatedList : TortenexRelatedList
    {
        internal override void InitDataContext(TortenexObservableObject vmbase)
        {
            // A view model of any other type is ignored and DataContext is left unchanged, so
            // BindItemsSource later returns without binding anything.
            var vmPicklist = vmbase as VMTopLevelPLBasedList;
            if (vmPicklist != null)
            {
                DataContext = vmPicklist;
            }
        }

        internal override void Sort(RelatedlistSortCmdParam param)
        {
            // A missing sort parameter or view model makes this a no-op rather than an error.
            if (param == null || DataContext == null) return;

            DataContext.Sort(param);
        }

        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            RelatedlistSortCmdParam df = null;
            if (DescribeControl.PageFields.Any())
            {
                // Only the first page field is used. With no page fields the method returns null,
                // so there is no default sort.
                df = new RelatedlistSortCmdParam(DescribeControl.PageFields[0].DefnField.Name, "commercial_insight__v", "Commercial Insight", DescribeControl.PageFields[0].DefnField.RelationshipOutboundName)
                {
                    Ascending = false
                };
            }

            return df;
        }

        internal override void BindItemsSource()
        {
            var dc = DataContext as VMTopLevelPLBasedList;
            if (dc == null) return;

            // Sorting happens before ItemsSource is set, so the list first appears already ordered
            // by the current column.
            Sort(CurrentSortColumn);

            this.View.ItemsSource = dc.SourceColl;
        }

        protected override bool IsViewableFromRL(SObject sObject)
        {
            return true;
        }

        internal override FrameworkElement buildFullRelatedList(bool isFullListView)
        {
            _isFullListView = isFullListView;

            _rlControl = new Grid();

            _rl = new TortenexListView()
            {
                IsSwipeEnabled = false
            };

            _rl.ItemContainerStyle = Application.Current.Resources["RelatedListListViewItemStyle"] as Style;
            _rl.Style = Application.Current.Resources["SunriseRelatedListView"] as Style;
            _rl.HorizontalContentAlignment = HorizontalAlignment.Stretch;

            _rlFullLoadedEventHandled = true;
            _rl.SelectionMode = ListViewSelectionMode.Single;
            _rl.SelectionChanged += RelatedList_SelectionChanged;

            SetupHeader();

            _rlControl.Children.Add(_rl);

            buildRelatedListForView();

            BindItemsSource();

            // If DataContext is not the expected view model, the null-conditional gives null, the
            // comparison is false, and no empty-state text is added.
            if ((DataContext as VMTopLevelPLBasedList)?.SourceColl.Count == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }

            return _rlControl;
        }
    }
}
