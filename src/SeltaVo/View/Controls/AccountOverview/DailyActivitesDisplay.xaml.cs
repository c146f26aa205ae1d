/*
 * A user control with its own UI Automation peer, so accessibility tools treat it as a control
 * element named after the activity date of its bound day.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.View.Controls.AccountOverview {
    public sealed partial class DailyActivitesDisplay : UserControl {
        public DailyActivitesDisplay() {
            this.InitializeComponent();
        }

        protected override AutomationPeer OnCreateAutomationPeer() {
            return new DailyActivitesDisplayAutomationPeer(this);
        }

        class DailyActivitesDisplayAutomationPeer : FrameworkElementAutomationPeer {
            /// <summary>
            /// Kept so that the name is built from the control's DataContext at the moment it is
            /// asked for.
            /// </summary>
            DailyActivitesDisplay _expander;

            public DailyActivitesDisplayAutomationPeer(DailyActivitesDisplay userControl) : base(userControl) {
                _expander = userControl;
            }

            /// <summary>
            /// Returning true puts the control in the control view of the automation tree.
            /// </summary>
            protected override bool IsControlElementCore() {
                return true;
            }

            protected override string GetItemTypeCore() {
                return "DailyActivitesDisplay";
            }

            /// <summary>
            /// Formats the date as two-digit month and day and four-digit year; when DataContext is
            /// not a VMOverviewDayDetails the name ends after the word "for".
            /// </summary>
            protected override string GetNameCore() {
                VMOverviewDayDetails dayDetails = _expander.DataContext as VMOverviewDayDetails;
                string name = string.Empty;
                if (dayDetails != null) {
                    name = dayDetails.ActivityDate.ToString("MM/dd/yyyy");
                }
                return "Daily Activites for " + name;
            }
        }
    }
}
