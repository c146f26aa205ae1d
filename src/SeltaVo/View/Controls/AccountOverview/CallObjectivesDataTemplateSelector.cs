/*
 * Picks the DataTemplate for a call objective item from its status, checked in order: overdue, at
 * risk, then on schedule. On-schedule items are split further by whether to_date__v is null and by
 * whether the objective is recurring with no parent_objective__v. Items that match no branch, and
 * objects that are not VMCallObjectiveItem, get the base selector's result. The six template
 * properties are meant to be set where the selector is declared.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Account.Overview;

namespace SeltaVo.View.Controls.AccountOverview
{
    public class CallObjectivesDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate OverdueTemplate { get; set; }
        public DataTemplate AtRiskTemplate { get; set; }
        public DataTemplate OnScheduleTemplate { get; set; }
        public DataTemplate OnScheduleToDateNullTemplate { get; set; }
        public DataTemplate OnScheduleRecurringTemplate { get; set; }
        public DataTemplate OnScheduleRecurringToDateNullTemplate { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            if (item != null && item is VMCallObjectiveItem)
            {
                var payload = item as VMCallObjectiveItem;

                if (payload.IsOverdue)
                {
                    return OverdueTemplate;
                }
                else if (payload.IsAtRisk)
                {
                    return AtRiskTemplate;
                }
                else if (payload.IsOnSchedule)
                {
                    // A null to_date__v selects one of the ToDateNull templates. A recurring
                    // objective that has a parent matches neither inner branch here, so it falls
                    // through to the base selector.
                    if (payload.CallObjectiveModel.to_date__v == null)
                    {
                        if (payload.CallObjectiveModel.recurring__v && string.IsNullOrEmpty(payload.CallObjectiveModel.parent_objective__v))
                        {
                            return OnScheduleRecurringToDateNullTemplate;
                        }
                        else if (!payload.CallObjectiveModel.recurring__v)
                        {
                            return OnScheduleToDateNullTemplate;
                        }
                    }
                    else
                    {
                        // With a to-date set, only a recurring objective without a parent gets the
                        // recurring template. Every other case, including a recurring child, uses
                        // OnScheduleTemplate.
                        if (payload.CallObjectiveModel.recurring__v && string.IsNullOrEmpty(payload.CallObjectiveModel.parent_objective__v))
                        {
                            return OnScheduleRecurringTemplate;
                        }
                        else
                        {
                            return OnScheduleTemplate;
                        }
                    }
                }
            }

            return base.SelectTemplateCore(item, container);
        }
    }
}
