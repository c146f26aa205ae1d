/*
 * Hosts the data entry panel for the currently selected contract line and forwards the page's up
 * and down navigation to the line view. The constructor takes the line's data context from the
 * view's selection and subscribes to the page's navigation event. Render rebuilds the panel after
 * the selection changes. CleanUp must run when the control is discarded, so that the page's event
 * list no longer holds this control.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Utility;

using Mvvm = CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.Model;
using Windows.UI.Notifications;
using Tortenex.CrmDesktop.Common.Logging;
using Tortenex.CrmDesktop.Common.Features;
using Microsoft.UI.Xaml.Input;


namespace SeltaVo.View.Contract
{
    internal sealed partial class ContractLineEntry : UserControl
    {
        DataEntryPage _dataEntryPage;
        ViewContractLine _view;

        public ContractLineEntry(DataEntryPage dataEntryPage, ViewContractLine view)
        {
            this.InitializeComponent();

            _view = view;
            DataContext = _view.GetSelectedItem();

            _dataEntryPage = dataEntryPage;
            _dataEntryPage.EventNavigation += DataEntryPage_EventNavigation;
        }

        /// <summary>
        /// A paramInt of -1 moves up. Any other value, not only +1, moves down.
        /// </summary>
        private void DataEntryPage_EventNavigation(object sender, EventArgsGeneric e)
        {
            if (e.paramInt == -1)
                _view.MoveUp();
            else
                _view.MoveDown();
        }

        /// <summary>
        /// Pushes a pending numeric value from the hosted panel into the line. It does nothing
        /// while no panel has been rendered.
        /// </summary>
        public void TriggerLineChangeAccept()
        {
            if (LineEntry.Child != null)
            {
                (LineEntry.Child as SeltaVo.View.Controls.ExtPanel).AcceptNumberValue();
            }
        }

        /// <summary>
        /// Ignores taps when the context is not a contract line or the line has no product yet.
        /// </summary>
        private void ProductInfo_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            if (!(this.DataContext is VMContractLine) || (this.DataContext as VMContractLine).Product == null)
                return;

            var product = (this.DataContext as VMContractLine).Product;
            _view.ShowProductInfo(product);
        }

        /// <summary>
        /// Detaches the old panel before the data context changes, so it is not rebound to the new
        /// line. The panel is then rebuilt from the page.
        /// </summary>
        internal void Render()
        {
            LineEntry.Child = null;
            DataContext = _view.GetSelectedItem();
            LineEntry.Child = _dataEntryPage.Render(_view);
        }

        /// <summary>
        /// The null check lets CleanUp run more than once. The second call only clears the fields
        /// again.
        /// </summary>
        public void CleanUp()
        {
            if (_dataEntryPage != null)
            {
                _dataEntryPage.EventNavigation -= DataEntryPage_EventNavigation;
                _dataEntryPage.Cleanup();
            }
            _dataEntryPage = null;
            _view = null;
        }
    }
}
