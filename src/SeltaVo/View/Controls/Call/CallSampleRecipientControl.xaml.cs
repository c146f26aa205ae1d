/*
 * Code-behind for the recipient step of the sample wizard. A click in the list is passed to the
 * step's view model as a command.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    /// <summary>
    ///     A control to represent the UI for adding a Sample to a call
    /// </summary>
    public sealed partial class CallSampleRecipientControl : UserControl
    {
        #region public functions

        public CallSampleRecipientControl()
        {
            InitializeComponent();
        }

        #endregion

        private void SampleRecipientStepListView_OnItemClick(object sender, ItemClickEventArgs e)
        {
            // The click is ignored unless the DataContext is a VMWizardStepRecipient and the
            // clicked item is a VMCallEntity. Only then does the tap command receive the item.
            var vm = DataContext as VMWizardStepRecipient;

            if (vm != null)
            {
                var item = e.ClickedItem as VMCallEntity;
                if (item != null)
                {
                    vm.OnRecipientItemTapped.Execute(item);
                }
            }
        }
    }
}
