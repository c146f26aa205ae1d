/*
 * Loads the XAML layout; the parameterless constructor leaves the DataContext to the host, while
 * the other binds the given share view model directly.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VRemoteMeetingShareMSTeams : UserControl
    {
        public VRemoteMeetingShareMSTeams()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DataContext here overrides any inherited one for this control and its children.
        /// </summary>
        public VRemoteMeetingShareMSTeams(VMRemoteMeetingMSTeamsShare dataContext)
        {
            InitializeComponent();

            this.DataContext = dataContext;
        }
    }
}
