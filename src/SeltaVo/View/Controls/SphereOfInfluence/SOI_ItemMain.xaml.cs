/*
 * Code-behind for an item whose DataContext is a VMSOI; tapping its overflow button opens a flyout
 * of actions. btnOverflow_Tapped checks the main account, calls InitVMActionFlyout to rebuild
 * VMActionFlyout, then puts an ActionItemListCtrl bound to that model inside a new Flyout attached
 * to the tapped element. InitVMActionFlyout picks the actions from the main account's person
 * location and the view model's ShowBackButton flag. Each ActionItem names its command by a
 * CommandPath string, and VMActionItems receives these items together with the VMSOI.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Globalization.DateTimeFormatting;
using Windows.Storage.Streams;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Controls;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel.SphereOfInfluence;

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    public sealed partial class SOI_ItemMain : UserControl
    {
        /// <summary>
        /// Set only inside InitVMActionFlyout; when no main account with an Account is found there,
        /// it keeps the value from the previous call.
        /// </summary>
        private bool _isNewOrderVisible;
        private VMActionItems _vmActionFlyout;

        public VMActionItems VMActionFlyout
        {
            get { return _vmActionFlyout; }
            set { _vmActionFlyout = value; }
        }


        public SOI_ItemMain()
        {
            this.InitializeComponent();
        }

        private void btnOverflow_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var button = sender as FrameworkElement;

            if (button != null)
            {
                VMSOI soi = DataContext as VMSOI;
                if (soi is not null)
                {
                    var mainAccount = soi.MainAccount;
                    // The flyout opens only when a main account exists and is not out of
                    // territory; otherwise the tap does nothing.
                    if (mainAccount != null && !mainAccount.IsOutofTerritory)
                    {
                        // Rebuilt on every tap, so the actions reflect the view model's state at
                        // that moment.
                        InitVMActionFlyout();
                        // A new Flyout is made on every tap and replaces any flyout attached
                        // earlier to the same element.
                        var acctFlyout = new Flyout
                            { AreOpenCloseAnimationsEnabled = false};
                        acctFlyout.FlyoutPresenterStyle =
                            Microsoft.UI.Xaml.Application.Current.Resources["MoreButtonFlyoutStyle"] as Style;

                        var pick = new ActionItemListCtrl { PlacementTargetButton = sender as Button };
                        pick.DataContext = VMActionFlyout;

                        acctFlyout.Content = pick;
                        FlyoutBase.SetAttachedFlyout(button, acctFlyout);
                        // ShowAttachedFlyout opens whatever flyout is attached to the element, so
                        // the flyout must be attached first, on the line above.
                        FlyoutBase.ShowAttachedFlyout(button);
                    }
                }
            }
        }
        
        private void InitVMActionFlyout()
        {
            VMSOI? soi = DataContext as VMSOI;
            if (soi is null)
            {
                return;
            }
            
            // Reads the person location through GetMainAccountPersonLocation, not through the
            // MainAccount property the tap handler checks.
            var mainAccount = soi.GetMainAccountPersonLocation();
            if (mainAccount != null && mainAccount.Account != null)
            {
                // New Order is offered only when the account has a DefaultOrderType.
                if (mainAccount.Account != null && mainAccount.Account!.DefaultOrderType != null)
                {
                    _isNewOrderVisible = true;
                }
                else
                {
                    _isNewOrderVisible = false;
                }
            }
           
            List<ActionItem> actionItems = new List<ActionItem>(); 
            
            // Record Call is always the first entry.
            actionItems.Add(new ActionItem
            {
                DisplayName = soi.LabelRecordCall,
                CommandPath = "RecordCallCommand",
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.ListItemActionSmall,
                DSIconType = DSIconType.Call
            });
             if(_isNewOrderVisible)
             {
                 actionItems.Add(new ActionItem { DisplayName = soi.LabelNewOrder, CommandPath = "NewOrderCommand", 
                     DSButtonStyle = DSButtonStyle.Accent,
                     DSButtonType = DSButtonType.ListItemActionSmall,
                     DSIconType = DSIconType.Orders });
             }
             
             VMActionFlyout = new VMActionItems((VMSOI)DataContext, actionItems) { ActionObject = this };

            // View Account is appended last, and only when an account exists and ShowBackButton is
            // set. For example, an account with a DefaultOrderType and ShowBackButton false yields
            // Record Call then New Order.
            if (mainAccount != null && mainAccount.Account != null && (soi.ShowBackButton))
            {
                actionItems.Add(new ActionItem
                {
                    DisplayName = soi.LabelViewAccount,
                    CommandPath = "OpenAccountCommand",
                    DSButtonStyle = DSButtonStyle.Accent,
                    DSButtonType = DSButtonType.ListItemAction
                });
            }
            
            VMActionFlyout = new VMActionItems((VMSOI)DataContext, actionItems) { ActionObject = this };
        }
    }
}
