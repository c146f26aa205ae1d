/*
 * Summarizes the call's expenses as one line per expense type, grouped and sorted by type ignoring
 * case, plus a total across all expenses formatted in the first expense's currency.
 */
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Universal;
using System.Linq;
using SeltaVo.Localization;

namespace SeltaVo.ViewModel.Call
{
    public class VMAgenticCallExpensesSection : VMAgenticCallSection
    {
        public Tortenex.CrmDesktop.Universal.BatchObservableCollection<string> Expenses { get; } = new();

        public string TotalLabel { get; }

        private string _totalAmmount = string.Empty;

        public string TotalAmount
        {
            get => _totalAmmount;
            private set => SetProperty(ref _totalAmmount, value);
        }

        public VMAgenticCallExpensesSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
            : base(AgenticCallSectionType.Expenses, true, title, callReport, parentAgenticCall)
        {
            TotalLabel = CrmAIMessageManager.AgenticViewCallExpenseTotalMessage;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            Expenses.Clear();
            // Materialized once so the grouping, the currency lookup and the total all read the
            // same snapshot.
            var expenses = CallReport.MultiExpenses.ToList();
            var groupedExpenses = expenses
                .GroupBy(expense => expense.StrExpenseType, System.StringComparer.OrdinalIgnoreCase)
                .OrderBy(group => group.Key, System.StringComparer.OrdinalIgnoreCase)
                .ToList();

            Expenses.AddRange(groupedExpenses.Select(FormatExpenseGroup));
            IsVisible = Expenses.Count > 0;

            var currencyIsoCode = expenses.FirstOrDefault()?.CurrencyIsoCode;
            // Amounts that do not convert count as zero; with no expenses the total is zero and
            // the currency is null.
            var totalAmount = expenses.Count > 0
                ? expenses.Sum(expense => expense.ConvertStringAmountToDecimal(expense.StrAmount) ?? decimal.Zero)
                : decimal.Zero;
            TotalAmount = ValueFormatter.ValueToCurrency(totalAmount, currencyIsoCode);
        }

        /// <summary>
        /// Two Meal expenses of 10 and 15 give Meal followed by the formatted 25; a blank type
        /// gives just the amount, and an empty amount gives just the type.
        /// </summary>
        private static string FormatExpenseGroup(IGrouping<string, VMCallMultiExpense> group)
        {
            var type = group.Key;
            var currencyIsoCode = group.FirstOrDefault()?.CurrencyIsoCode;
            var total = group.Sum(expense => expense.ConvertStringAmountToDecimal(expense.StrAmount) ?? decimal.Zero);
            var amount = ValueFormatter.ValueToCurrency(total, currencyIsoCode);

            if (string.IsNullOrEmpty(type))
            {
                return amount ?? string.Empty;
            }

            return !string.IsNullOrEmpty(amount) ? type + ": " + amount : type;
        }
    }
}
