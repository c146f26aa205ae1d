/*
 * Shows one group's key messages as a selectable list, preselects those the call report already
 * holds for the group's detail product, then passes each later selection change to the call view
 * model as an add or delete of a call key message. The selection handler is attached only after
 * preselection; attached earlier, the preselected messages would be handed straight back to
 * AddCallKeyMessage. Cleanup detaches the handler and cleans up the view model, so a host
 * discarding the control should call it.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Utility;
using System.Linq;
using SeltaVo.Settings;
using Microsoft.UI.Xaml.Input;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;

namespace SeltaVo.View.Controls.Call
{
    internal sealed partial class VKeyMessages : UserControl
    {
        VMCallKeyMessage _vmCallKeyMsg;

        public VKeyMessages(VMKeyMessages group, VMCallKeyMessage vmCallKeyMsg)
        {
            InitializeComponent();
            _vmCallKeyMsg = vmCallKeyMsg;
            // Each tile is the three-tile width less 5, so a three-tile width of 300 gives items
            // 295 wide.
            this.DataContext = new VKeyMessageGroup(group.KeyMessages, ViewUtils.GetThreeTileWidth() - 5);

            foreach (CallKeyMessage msg in _vmCallKeyMsg.CallReport.CallKeyMessages)
            {
                // A message is preselected when any of its user products carries the group's
                // detail product key; a message with no user products is never preselected.
                if (msg.KeyMessage.UserProducts.Any(x => x.ProductKey == group.DetailProduct.ProductKey))
                {
                    KeyMessages.SelectedItems.Add(msg.KeyMessage);
                }
            }

            KeyMessages.SelectionChanged += KeyMessages_SelectionChanged;
        }

        /// <summary>
        /// Added items become call key messages and removed items are deleted from the call view
        /// model, in that order, within one selection change.
        /// </summary>
        private void KeyMessages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.AddedItems)
            {
                var kmcItem = item as LogicalKeyMessage;
                _vmCallKeyMsg.AddCallKeyMessage(kmcItem);
            }
            foreach (var item in e.RemovedItems)
            {
                var kmcItem = item as LogicalKeyMessage;
                _vmCallKeyMsg.DelCallKeyMessage(kmcItem);
            }
        }

        /// <summary>
        /// Detaching before cleaning the view model stops any later selection change from reaching
        /// a view model that has already been cleaned up.
        /// </summary>
        public void Cleanup()
        {
            KeyMessages.SelectionChanged -= KeyMessages_SelectionChanged;
            _vmCallKeyMsg.Cleanup();
        }
    }

    class VKeyMessageGroup
    {
        internal VKeyMessageGroup(List<VMKeyMessage> msgs, int itemWidth)
        {
            Messages = msgs;
            ItemWidth = itemWidth;
        }

        public int ItemWidth { get; set; }

        /// <summary>
        /// Implementation of group of Call Key Messages 
        /// </summary>
        public List<VMKeyMessage> Messages { get; set; }
    }
}
