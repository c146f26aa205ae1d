/*
 * Chooses the commercial insights shown on a call. A group child shows the parent report's
 * insights for its own account, while a parent or non-group call uses its own list. Refresh then
 * flags the first item shown.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using SeltaVo.ViewModel;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call
{
    public class VMAgenticCallCommercialInsightsSection : VMAgenticCallSection
    {
        public ObservableCollection<VMCommercialInsight> CallCommercialInsights { get; } = new();
        private HashSet<string> _accountAttendeeIds = new();

        public VMAgenticCallCommercialInsightsSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
            : base(AgenticCallSectionType.CallCommercialInsights, true, title, callReport, parentAgenticCall)
        {
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            CallCommercialInsights.Clear();
            // Account ids of all attendees, rebuilt on each refresh for the filter; attendees
            // without an account are left out.
            _accountAttendeeIds = CallReport.Attendees.Select(attendee => attendee.Account?.id ?? string.Empty)
                .Where(id => !string.IsNullOrEmpty(id))
                .ToHashSet();

            if (IsChildCall && CallReport.ParentVM != null)
            {
                CallCommercialInsights.AddRange(CallReport.ParentVM.CommercialInsights
                    .Where(FilterCommercialInsight));
            }
            else
            {
                CallCommercialInsights.AddRange(CallReport.CommercialInsights
                        .Where(FilterCommercialInsight));
            }

            IsVisible = CallCommercialInsights.Any();
            if (IsVisible)
            {
                // The others are reset because the same insight objects stay in the report and may
                // have been first in an earlier refresh.
                CallCommercialInsights[0].IsFirstItem = true;
                for (int i = 1; i < CallCommercialInsights.Count; i++)
                {
                    CallCommercialInsights[i].IsFirstItem = false;
                }
            }
        }

        /// <summary>
        /// Non-group calls keep every insight. A group parent keeps insights with no account or for
        /// its own account, and otherwise only those whose account is not an attendee's: with
        /// attendee accounts A and B, an insight for B is dropped and one for C is kept.
        /// </summary>
        private bool FilterCommercialInsight(VMCommercialInsight vmCommercialInsight)
        {
            if (vmCommercialInsight.Model is not MCommercialInsight model)
            {
                return false;
            }

            if (IsChildCall)
            {
                return model.account__v == CallReport.Account.id;
            }

            if (!ParentAgenticCall.CallReport.IsGroupUnique)
            {
                return true;
            }

            if (string.IsNullOrEmpty(model.account__v) ||
                model.account__v == CallReport.Account.id)
            {
                return true;
            }

            return !_accountAttendeeIds.Contains(model.account__v);
        }
    }
}
