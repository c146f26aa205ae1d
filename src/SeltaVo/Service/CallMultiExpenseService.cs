/*
 * Chooses how expenses are entered for a call and moves data between the call's expense children
 * and the row view models. GetMultiExpenseMode reads metadata to pick one of three modes. The
 * other methods read callReport.MultiExpenseMode and behave differently for single-line and
 * multi-line modes. InitiMultiExpenses builds the rows from the call's expenses__vr children, and
 * CreateMultiExpense adds a blank row. ProcessMultiExpenses writes the row text and dates back
 * into the expense models, updates the call's expense_amount__v, and adds the expenses to the
 * child collection.
 */
using Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;

namespace SeltaVo.Service;

public class CallMultiExpenseService : ICallMultiExpenseService
{
    public CallMultiExpenseMode GetMultiExpenseMode(IMetadataProvider metadataProvider, string callObjectTypeId)
    {
        // Without a describe result for expense__v there is no expense object, so the service is
        // disabled before the layout is checked.
        if (metadataProvider.GetDescribeObjectResult("expense__v") == null)
            return CallMultiExpenseMode.Disabled;

        var describeLayout = metadataProvider.GetDescribeLayout("call2__v", callObjectTypeId);

        // A missing layout, or a layout with no expenses section (including one with no sections
        // at all), falls back to single-line mode without checking the fields.
        if (describeLayout == null ||
            describeLayout.ControlSections.All(i => i.ControlSectionType != ControlSectionType.expenses_section__v))
            return CallMultiExpenseMode.SingleLineMode;

        var amountField = metadataProvider.GetFieldDefn("expense__v", "amount__v", true);
        var dateField = metadataProvider.GetFieldDefn("expense__v", "transaction_date__v", true);
        var mobileIdField = metadataProvider.GetFieldDefn("expense__v", "mobile_id__v", true);
        var callReferenceField = metadataProvider.GetFieldDefn("expense__v", "call2__v", true);

        // All four fields must be present, editable and creatable for multi-line mode. For
        // example, an amount field that is editable but not creatable disables the feature.
        if (amountField == null || !amountField.Editable || !amountField.Creatable
            || dateField == null || !dateField.Editable || !dateField.Creatable
            || mobileIdField == null || !mobileIdField.Editable || !mobileIdField.Creatable
            || callReferenceField == null || !callReferenceField.Editable || !callReferenceField.Creatable)
            return CallMultiExpenseMode.Disabled;

        return CallMultiExpenseMode.MultiLineMode;
    }

    public IReadOnlyList<VMCallMultiExpense> InitiMultiExpenses(VMCallReport callReport)
    {
        if (callReport.MultiExpenseMode == CallMultiExpenseMode.Disabled)
            return Array.Empty<VMCallMultiExpense>();

        List<VMCallMultiExpense> multiExpenses = new();
        
        if (callReport.MultiExpenseMode == CallMultiExpenseMode.MultiLineMode)
        {
            // Children that are not MCallMultiExpense are skipped. A second child with the same id
            // as an earlier row is also ignored, so each expense gets only one row.
            foreach (var item in callReport.Call.GetChild("expenses__vr"))
            {
                if (item is MCallMultiExpense expense && multiExpenses.All(x => x.Model.id != item.id))
                {
                    // Only the first row gets LabelVisibilty true, because the list is still empty
                    // when that row is built.
                    var multiExpense = new VMCallMultiExpense(expense, callReport, false, false)
                    {
                        FieldErrors =
                        {
                            ["amount__v"] = new(),
                            ["expense_type__v"] = new()
                        },
                        LabelVisibilty = multiExpenses.Count == 0,
                    };
                    multiExpenses.Add(multiExpense);
                }
            }

            return multiExpenses;
        }

        // Single-line mode shows only the first expense child. Any further expense children get no
        // row.
        var singleExpense = callReport.Call.GetChild("expenses__vr").OfType<MCallMultiExpense>().FirstOrDefault();

        if (singleExpense != null)
        {
            multiExpenses.Add(new VMCallMultiExpense(singleExpense, callReport, false, true));
        }
        else
        {
            // With no existing expense, a new one is built and seeded from the call's date. It is
            // flagged as new so that ProcessMultiExpenses can drop it if no amount is entered.
            var multiExpense = new VMCallMultiExpense((MCallMultiExpense)SObjectBuilder.CreateNewInstance("expense__v", string.Empty), callReport, true, true)
            {
                FieldErrors =
                {
                    ["amount__v"] = new()
                },
                TransactionDate = callReport.Call.call_date__v,
            };
            // This is set after the initializer because the formatting uses the CurrencyIsoCode of
            // the view model that was just built.
            multiExpense.StrAmount = ValueFormatter.ValueToCurrency(callReport.Call.expense_amount__v, multiExpense.CurrencyIsoCode);
            multiExpense.IsSingleExpense = true;
            multiExpenses.Add(multiExpense);
        }

        return multiExpenses;
    }

    public VMCallMultiExpense? CreateMultiExpense(VMCallReport callReport)
    {
        // Returns null instead of throwing when the builder does not produce an expense model.
        if (SObjectBuilder.CreateNewInstance("expense__v", string.Empty) is not MCallMultiExpense newExpense)
            return null;

        var multiExpense = new VMCallMultiExpense(newExpense, callReport, true, false)
        {
            FieldErrors =
            {
                ["amount__v"] = new(),
                ["expense_type__v"] = new()
            },
            TransactionDate = callReport.Call.call_date__v,
            LabelVisibilty = callReport.MultiExpenses.Count == 0,
        };

        // With exactly one expense type available, that type is chosen automatically.
        if (multiExpense.ExpenseTypes.Count == 1)
        {
            multiExpense.Expense.expense_type__v = multiExpense.ExpenseTypes[0].Value;
        }

        return multiExpense;
    }

    public void ProcessMultiExpenses(VMCallReport callReport)
    {
        var multiExpenseMode = callReport.MultiExpenseMode;
        var multiExpenses = callReport.MultiExpenses;
        var call = callReport.Call;

        if (multiExpenses == null || call == null || multiExpenseMode == CallMultiExpenseMode.Disabled)
            return;

        if (multiExpenseMode == CallMultiExpenseMode.MultiLineMode)
        {
            // The call total is the sum of the parsed amounts of the rows that are not single
            // expenses. If the rows parse to 10, null and 5.5, the total is 15.5.
            decimal totalAmount = 0m;

            foreach (var expense in multiExpenses)
            {
                if (!expense.IsSingleExpense)
                {
                    var convertedAmount = expense.ConvertStringAmountToDecimal(expense.StrAmount);
                    if (convertedAmount != null && convertedAmount != 0m)
                        totalAmount += convertedAmount.Value;
                }
            }

            call.expense_amount__v = totalAmount;
        }

        // Each expense is added to this child collection after its fields are updated from the
        // row.
        var expensesChild = call.GetChild("expenses__vr");

        foreach (var multiExpense in multiExpenses)
        {
            multiExpense.Expense.local_currency__sys = call.local_currency__sys;
            multiExpense.Expense.transaction_date__v = multiExpense.TransactionDate;
            // The amount is parsed again from the row text at this point, so any edits not yet
            // saved are included.
            multiExpense.Expense.amount__v = multiExpense.ConvertStringAmountToDecimal(multiExpense.StrAmount);

            if (multiExpense.IsSingleExpense)
            {
                // A single expense always takes the call date, and the call amount mirrors it,
                // replacing any total from the multi-line branch.
                multiExpense.Expense.transaction_date__v = call.call_date__v;
                call.expense_amount__v = multiExpense.Expense.amount__v;

                // A zero, negative or missing amount marks the expense deleted. A deleted expense
                // that already existed is still added, so its deletion is recorded. A new one
                // returns from the whole method, so it is never added.
                if (multiExpense.Expense.amount__v is <= 0m or null)
                {
                    multiExpense.Expense.IsDeleted = true;

                    if (multiExpense.IsNewExpense)
                        return;
                }
            }

            expensesChild.Add(multiExpense.Expense);
        }
    }
}
