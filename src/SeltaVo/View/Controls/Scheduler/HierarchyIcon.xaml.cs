using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.View.Controls.SchedulerSidebar;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using SeltaVo.Repository;
using System.Threading.Tasks;
using System.Linq;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace SeltaVo.View.Controls.Scheduler
{

    public sealed partial class HierarchyIcon : UserControl
    {
            public HierarchyIcon()
        {
            this.InitializeComponent();

        }
    }

      /// <summary>
      /// True gives a HierarchyIcon, false a HierarchyUpIcon, and anything that is not a bool gives
      /// null; a new control is made on every call.
      /// </summary>
      internal class HierarchyIconConverter : IValueConverter

        {

            public object Convert(object value, System.Type targetType, object parameter, string language)

            {
                if (value is bool)
                {
                    if ((bool)value) 
                    {
                        return new HierarchyIcon();
                    }
                    else
                    {
                        return new HierarchyUpIcon();
                    }
                }
                else return null;
            }
   

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Moves the sidebar up and down the account hierarchy.
    /// RepoScheduler.SidebarHierarchyParentItemStack is shared and holds the open parents, with the
    /// deepest on top.
    /// </summary>
    public class HierarchyNavigationHelper
    {

        private VMSchedulerAccountsBase _vm;
        private ListView _listView;

   
            public SchedulerSidebarItem FirstRowParent { get; private set; }

        public HierarchyNavigationHelper(VMSchedulerAccountsBase vm, ListView listView)
        {
            _vm = vm;
            _listView = listView;
        }

        public int StackLevel()
        {
            return RepoScheduler.SidebarHierarchyParentItemStack.Count;
        }
            /// <summary>
            /// An expandable item pushes a new level. A non-expandable item is the current parent,
            /// so it pops one level; this throws if the stack is empty.
            /// </summary>
            public async Task NavigateHierarchy(SchedulerSidebarItem item)
            {
                var lastSelectedViewName = _vm.LastSelectedViewProvider.AccountView.ViewName;
                //Save the lastSelectedViewName in case if the user leaves all hierarchy active
                var lastSelectedView = _vm.MatchingViews(lastSelectedViewName);
                if (lastSelectedView is not null && !lastSelectedView.IsHierarchy)
                    _vm.LastSelectedViewForHierarchy = _vm.LastSelectedViewProvider.AccountView.ViewName;
                //If user navigates to a View where there is no hierarchy (like All) then we can still save the viewname that is populated as at least any of the root entries is hierarchy
                else if (lastSelectedViewName == _vm.ALL_LABEL || lastSelectedViewName == _vm.ALL_BUSINESS_LABEL || lastSelectedViewName == _vm.ALL_PERSON_LABEL)
                    _vm.LastSelectedViewForHierarchy = lastSelectedViewName;


                if (item.IsHierarchyExpandable)
                {
                    // The old top becomes expandable again, so tapping it later goes back up to
                    // it.
                    if (RepoScheduler.SidebarHierarchyParentItemStack.Count > 0)
                    {
                        //when user navigates deeper down the hierarchy, make item ready for expansion/navigate back up in the future
                        RepoScheduler.SidebarHierarchyParentItemStack.Peek().IsHierarchyExpandable = true;
                    }

                    _vm.LoadNewHierarchyAccountView(item);

                    await _vm.GetDataItemsForAccountHierarchyAsync();

                    // Make parent item ready for home icon
                    item.IsHierarchyExpandable = false;

                    //Save the parent item, so that it can be referred to for arrow icon and also as the parent item for child items.                    
                    RepoScheduler.SidebarHierarchyParentItemStack.Push(item);

                    this.FirstRowParent = item;
                }
                else
                {
                    // The view change must come before the stack pop and the reload, so the data
                    // loads for the parent level.
                    var newView = _vm.RemoveHierarchyAccountView(item);

                    RepoScheduler.SidebarHierarchyParentItemStack.Pop().IsHierarchyExpandable = true;

                    await _vm.GetDataItemsForAccountHierarchyAsync();

                    if (newView is not null && newView.IsHierarchy)
                    {
                        InitializeNewHierarchyView();
                    }
                }
                //Scroll to top   
                var vb1 = VisualTreeHelper.GetChild(_listView,0) as Border;
                ScrollViewer scrollViewer = vb1.Child as ScrollViewer;
                scrollViewer.ChangeView(null, 0, null);
         }

        /// <summary>
        /// Marks the new stack top as the current parent; with an empty stack nothing changes.
        /// </summary>
        public void InitializeNewHierarchyView()
        {
            SchedulerSidebarItem newtopParentItem = null;

            if (RepoScheduler.SidebarHierarchyParentItemStack.Count > 0)
            {
                newtopParentItem = RepoScheduler.SidebarHierarchyParentItemStack.Peek();
            }

            if (newtopParentItem != null)
                newtopParentItem.IsHierarchyExpandable = false;

            //Save the parent item, so that it can be referred to for arrow icon and also as the parent item for child items.
           
            if (newtopParentItem != null)
                FirstRowParent = newtopParentItem;
        }
   internal async Task ApplyFilterAsync()
        {
            var whatever = await _vm.GetDataItemsForAccountHierarchyAsync();
            if (_vm.IsAccountHierarchyActive)
            {
                // The first account view's id is taken as the id of the top parent account.
                var newTopParentItem = whatever is not null ? whatever.FirstOrDefault(x => x.AccountId == _vm.AccountViews[0].AccountView.ViewId) : null;
                if (newTopParentItem != null)
                    FirstRowParent = newTopParentItem;

            }

        }
        internal async Task HandleAccountViewChangeAsync(SchedulerViewSelectorItem selectorItem)
        {
            string currentListActiveViewName = selectorItem.ViewName;

            if (selectorItem.AccountView != null && selectorItem.AccountView.IsHierarchy)
            {
                // Steps back up one level per pass, tapping the top parent, until the chosen
                // hierarchy view is first; an empty stack throws from Peek.
                while (_vm.AccountViews[0].AccountView.IsHierarchy && _vm.AccountViews[0].AccountView.ViewId != selectorItem.AccountView.ViewId)
                {
                    SchedulerSidebarItem parentItem = null;
                        parentItem = RepoScheduler.SidebarHierarchyParentItemStack.Peek();
                    await NavigateHierarchy(parentItem);
                }
            }
            else
            {
                _vm.ClearHierarchyData();
                var updatedlastSelectedView = _vm.SetLastSelectedView(currentListActiveViewName);

                await _vm.GetDataItemsForAccountHierarchyAsync(updatedlastSelectedView);
            }
        }


    }
}
