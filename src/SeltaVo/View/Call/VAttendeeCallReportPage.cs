/*
 * Tailors the call report page to an attendee's child call. It drops the submit app-bar button and
 * turns off the submit, delete and add-attachment commands before the base action flyout is built.
 * It also adds a "Jump to" action that lists the parent call's other attending account attendees
 * in a flyout.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    class VAttendeeCallReportPage : VCallReportPage
    {
        /// <summary>
        /// Built once per jump action, and reused by its click handler to place and open the
        /// flyout.
        /// </summary>
        private TortenexFlyout _jumpActionsFlyout;

        public VAttendeeCallReportPage(DescribePageConfigBase descr) : base(descr) { }

        protected override ButtonBase BuildAppBarButton(TortenexButton detail)
        {
            // A null button tells the caller to show nothing for submit.
            if (detail.DescribeLayoutAction.Name == "submit__v")
            {
                return null; // submit is handled by flyout for attendee child call report.
            }
            return base.BuildAppBarButton(detail);
        }

        internal override void InitVMActionFlyout()
        {
            // Disable child detail actions for presentation level call or group call record.
            this.ViewModel.SubmitCmdVM.IsAllowing = false;
            // These flags are set before the base call so that the flyout it builds sees them
            // already disabled.
            this.ViewModel.DeleteCmdVM.IsAllowing = false;
            this.ViewModel.AddAttachmentCmdVM.IsAllowing = false;

            // Build regular action flyout.
            base.InitVMActionFlyout();
        }

        protected override ActionItem buildJumpToActionButton()
        {
            VMCallReport vm = this.DataContext as VMCallReport;
            // Without a parent call or an entity, there is no attendee list to jump to, so no
            // action is made.
            if (vm.ParentVM == null || vm.Entity == null)
            {
                return null;
            }

            // The current attendee is left out by its entity id. For example, a parent with three
            // attending accounts gives two targets.
            var accountAttendees = vm.ParentVM.Attendees.Where(x => x.Attending && x.IsAccount && !x.Entity.id.Equals(vm.Entity.Entity.id));
            if (accountAttendees.Count() <= 0)
            {
                return null;
            }

            // The flyout starts closed and only opens from the click handler below.
            this._jumpActionsFlyout = new TortenexFlyout() { IsOpen = false, StyleFlyout = (Style)Application.Current.Resources["SunriseFlyoutStyle"] };
            this._jumpActionsFlyout.Content = new JumpToAttendee(vm, accountAttendees, this._jumpActionsFlyout);
            return new ActionItem(null) {
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_JUMP_TO_ATTENDEE, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Jump to"),
                DSButtonStyle = Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Default,
                DSButtonType = Tortenex.CrmDesktop.Common.Features.DSButtonType.None,
                ActionItemClick = (s, args) =>
                {
                    // Open jump to flyout.
                    _jumpActionsFlyout.PlacementTarget = s as FrameworkElement;
                    _jumpActionsFlyout.Placement = PlacementMode.Bottom;
                    _jumpActionsFlyout.HorizontalOffset = 10;
                    _jumpActionsFlyout.IsOpen = true;
                }
            };
        }
    }
}
