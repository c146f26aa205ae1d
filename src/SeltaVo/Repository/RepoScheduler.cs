using System.Collections.Generic;
using SeltaVo.ViewModel;

namespace SeltaVo.Repository
{
    internal class RepoScheduler
    {
        //This one needs to be separate from the fetch flag for the sidebar to prevent an infinite cycle of its being 
        //toggled that iOS run into.
        public static bool ListSchedulerNeedsRefetch = true;

        public static bool SidebarNeedsRefetch = true;

        /// <summary>
        /// Replaced rather than cleared, so a reference taken before the reset still holds the old
        /// items.
        /// </summary>
        public static Stack<SchedulerSidebarItem> SidebarHierarchyParentItemStack = new();

        public static void ResetStaticRefetchFlags()
        {
            SidebarNeedsRefetch = true;
            ListSchedulerNeedsRefetch = true;
        }

        public static void ResetHierarchyStack()
        {
            SidebarHierarchyParentItemStack = new Stack<SchedulerSidebarItem>();
        }
    }
}
