/*
 * Declares a user control whose constructor only loads its markup; HierarchyIconConverter in the
 * scheduler namespace returns a new one whenever the bound value is false.
 */
using SeltaVo.Repository;
using SeltaVo.ViewModel;
using TortenexConstants = SeltaVo.Utils.TortenexConstants;
using SeltaVo.Utility;
using SeltaVo.View.Controls.SchedulerSidebar;
using SeltaVo.ViewModel.MySchedule;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

// The User Control item template is documented at https://go.microsoft.com/fwlink/?LinkId=234236

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class HierarchyUpIcon : UserControl
    {
            public HierarchyUpIcon()
        {
            this.InitializeComponent();

        }


    }


}
