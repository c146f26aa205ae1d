/*
 * Expenses section of a call report. It first merges the expense records of the main call and of
 * each attendee call into the report's Expenses list, skipping ids already present. In READ state
 * it returns a view control, or none when there are no expenses. Otherwise it prepares each
 * expense for editing, fills the list of entities an expense can be charged to, and returns the
 * edit control.
 */
using System.Linq;
using Microsoft.UI.Xaml;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    public class CallExpensesControlSection : CallControlSection
    {
        protected override bool HasTortenexControl => ParentPage.DataContext is VMCallReport;

        public CallExpensesControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        protected override FrameworkElement GetTortenexControl()
        {
            // Find any existing call2_expense__v and copy it locally
            if (ParentPage.DataContext is not VMCallReport callReport)
            {
                return null;
            }

            // The id check makes repeated calls safe, since existing entries are not added a
            // second time.
            foreach (var item in callReport.Call.GetChild("call2_expense__vr"))
            {
                if (item is MCallExpense expense && callReport.Expenses.All(x => x.Model.id != item.id))
                {
                    callReport.Expenses.Add(new VMCallExpense(expense, callReport.Entity));
                }
            }
            // Attendees without an attendee call are skipped, and attendee expenses are tied to
            // that attendee rather than to the main call entity.
            foreach (var attendee in callReport.Attendees)
            {
                var attendeeCall = attendee.AttendeeCall?.Call;
                if (attendeeCall == null)
                    continue;

                var callExpenses = attendeeCall.GetChild("call2_expense__vr");
                foreach (var item in callExpenses)
                {
                    if (item is MCallExpense attendeeExpense && callReport.Expenses.All(x => x.Model.id != item.id))
                    {
                        callReport.Expenses.Add(new VMCallExpense(attendeeExpense, attendee));
                    }
                }
            }

            if (callReport.VMState == eObjectState.READ)
            {
                return callReport.Expenses.Count == 0
                    ? null
                    : new VCallExpensesView();
            }

            // Preparing picklists, clearing amount errors and formatting the amount happens each
            // time the edit control is built.
            const string typeField = "type__v";
            foreach (var expense in callReport.Expenses)
            {
                expense.ExcludeNonePicklistFields.Add(typeField);
                expense.LoadPicklistValues();
                expense.ClearFieldError("amount__v", null);

                try
                {
                    if (expense.Expense.amount__v != null)
                    {
                        // Formats with two decimals and grouping in the app culture, so 1234.5
                        // becomes "1,234.50" under an en-US culture; any failure is logged and the
                        // amount text is left as it was.
                        expense.StrAmount = expense.Expense.amount__v.Value.ToString("n2", LocalizationUtils.Culture);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WriteException(ex);
                }
            }

            // Find the attendee or account
            callReport.ExpenseEntities = [];
            // When attendees are shown in edit mode, an "all accounts" entry comes first and
            // InitExpenseEntities adds the rest; otherwise the call's own entity is the only
            // choice.
            if (callReport.ShowAttendeesInEdit())
            {
                var allAttendee = new VMCallEntity(callReport, null)
                {
                    Entity = MAccount.AccountAll
                };

                callReport.ExpenseEntities.Add(allAttendee);
                callReport.InitExpenseEntities();
            }
            else
            {
                callReport.ExpenseEntities.Add(callReport.Entity);
            }

            // Defaults to no add-line button when the section's describe is not a control config.
            var showAddLine = (DescribeSection as DescribeControlConfig)?.ShowAddLine ?? false;
            return new VCallExpensesEdit(showAddLine);
        }
    }
}
