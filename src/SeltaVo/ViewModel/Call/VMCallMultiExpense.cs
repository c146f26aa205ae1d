/*
 * Represents one expense row in a call report's multi-expense list, wrapping an MCallMultiExpense
 * as both Model and Expense. The constructor subscribes to the model's property changes, copies
 * its date, and fills in the local currency from the call report or the user info. It also formats
 * the stored amount as currency text in StrAmount. Expense type choices come from a single query
 * of active expense type records, and StrExpenseType maps the model's type id back to a label from
 * that list. Commands let the view remove the row from CallReport.MultiExpenses and reformat an
 * amount text box, while the field error flags for amount and expense type drive the border
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.Mvvm.Input;

using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Universal;
using Metadata.SeltaVo.Metadata.VaultObject;

using Tortenex.CrmDesktop.Common.Models.Visuals;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.Settings;
using SeltaVo.Repository;
using SeltaVo.ViewModel;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallMultiExpense : VMBase
    {
        public MCallMultiExpense Expense { get; private set; }
        public VMCallReport CallReport { get; private set; }
        private DateTime? _transactionDate;
        /// <summary>
        /// The setter notifies only when the value differs and writes nothing back to the model.
        /// </summary>
        public DateTime? TransactionDate
        {
            get
            {
                return _transactionDate;
            }
            set
            {
                 SetProperty(ref _transactionDate, value);
            }
        }
        private string _strAmt;
        public string StrAmount
        {
            get
            {
                return _strAmt;
            }
            set
            {
                // Any real change to the amount text clears an existing amount__v field error.
                if (SetProperty(ref _strAmt, value))
                { ClearFieldError("amount__v", null); }
            }
        }

        public string StrExpenseType
        {
            get
            {
                // A type id that matches an active entry returns that entry's label; an id for an
                // inactive or unknown type finds no entry and gives an empty string.
                if (!string.IsNullOrEmpty(Expense.expense_type__v))
                {
                    return ExpenseTypes.FirstOrDefault(i => i.Value == Expense.expense_type__v)?.Label ?? string.Empty;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Computed on the first read and reused afterwards, so later changes to
        /// transaction_date__v are not reflected.
        /// </summary>
        private string _strTransactionDate;
        
        public string StrTransactionDate
        {
            get
            {
                if (_strTransactionDate == null)
                {
                    // A null Expense and a null date both yield an empty string.
                    if (Expense?.transaction_date__v == null)
                    {
                        _strTransactionDate = string.Empty;
                    }
                    else
                    {
                        Field trasactionField = MetadataProvider.GetObjectField(ConstantsAPI.FLD_EXPENSE_TRANSACTION_DATE, ConstantsAPI.OBJ_CALL_MULTI_EXPENSE);
                        if (trasactionField == null)
                        {
                            _strTransactionDate = string.Empty;
                        }
                        else
                        {
                            // Converted through the view converter using the field definition and
                            // the model's culture; a result that is not a string becomes empty.
                            object dateTime = VMSourceToViewTarget.ConvertForView(Expense.transaction_date__v, trasactionField, Expense.GetCultureInfo(), this, Expense.SObjName);
                            _strTransactionDate = dateTime as string ?? string.Empty;
                        }
                    }
                }

                return _strTransactionDate;
            }
        }
        private ObservableCollection<TortenexPicklistEntry> _expenseTypes;
        public ObservableCollection<TortenexPicklistEntry> ExpenseTypes
        {
            get
            {
                if (_expenseTypes == null)
                {
                    _expenseTypes = new ObservableCollection<TortenexPicklistEntry>();
                    // Runs the query the first time the getter is read, selecting only id, name
                    // and the active flag of expense_type__v records.
                    IDataService ds = DataServiceFactory.GetInstance();
                    ds.ObjectName = "expense_type__v";
                    ds.SelectFields = new HashSet<string>()
                    {
                        "id", "name__v", "active__v"
                    };
                    ds.ResultType = SObjectBuilder.GetModelType("expense_type__v");

                    ds.Execute(true);
                    // Records are added ordered by name, so the picklist follows that order.
                    foreach (SObject result in ds.GetSObjects().OrderBy(i => i.Name))
                    {
                        foreach (var item in result.CustomFields)
                        {
                            // Only the active__v entry is inspected; records whose flag is false,
                            // or that lack the entry, are left out.
                            if (item.Key != "active__v")
                            {
                                continue;
                            }

                            if ((bool)item.Value)
                            {
                                // Value holds the record id, which is what StrExpenseType compares
                                // against the model's expense_type__v.
                                TortenexPicklistEntry entry = new TortenexPicklistEntry
                                {
                                    DefaultValue = false,
                                    Label = result.Name,
                                    Value = result.id
                                };
                                _expenseTypes.Add(entry);
                            }
                        }
                    }
                }
                return _expenseTypes;
            }
        }

        /// <summary>
        /// Empty when there is no model or no code, which turns off code stripping in
        /// ConvertStringAmountToDecimal.
        /// </summary>
        public string CurrencyIsoCode => Model?.CurrencyIsoCode ?? string.Empty;

        public bool IsNewExpense { get; }

        public VMCallMultiExpense()
        {
        }
        public VMCallMultiExpense(MCallMultiExpense expense, VMCallReport callReport, bool newExpense, bool isSingle = false)
        {
            SObjectName = "expense__v";
            expense.PropertyChanged -= Expense_PropertyChanged;
            // Lets a change to the model's expense type clear its field error and refresh
            // StrExpenseType.
            expense.PropertyChanged += Expense_PropertyChanged;
            Model = Expense = expense;
            CallReport = callReport;
            IsNewExpense = newExpense;
            // Seeds the date from the model; from here on TransactionDate holds its own value.
            TransactionDate = expense.transaction_date__v;
            // Prefers the call report model's local currency, then the current user's; it stays
            // null when neither is available.
            Expense.local_currency__sys = callReport?.Model?.local_currency__sys ?? GetMetadataProvider().GetUserInfo()?.LocalCurrencyId;
            IsSingleExpense = isSingle;
            // Runs after Model is assigned, so CurrencyIsoCode is available for formatting;
            // assigning through the property also clears any amount__v field error when the text
            // changes.
            StrAmount = ValueFormatter.ValueToCurrency(
                expense.amount__v,
                CurrencyIsoCode
            );
        }

        private void Expense_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only expense type changes are handled; other model properties are ignored here.
            if (e.PropertyName == "expense_type__v")
            {
                ClearFieldError(e.PropertyName, null);
                RaisePropertyChanged(nameof(StrExpenseType));
            }
        }

        /// <summary>
        /// For example, with code "USD" and input "USD 12.50", the first occurrence of the code is
        /// cut out and " 12.50" is parsed with currency styles under the app culture, giving 12.50
        /// under an en-US culture. Text that does not parse returns null. The amount must be
        /// non-null whenever a code is set.
        /// </summary>
        public decimal? ConvertStringAmountToDecimal(string amount)
        {
            if (CurrencyIsoCode.IsSomething())
            {
                var currencyIsoCodeIndex = amount.IndexOf(CurrencyIsoCode);
                if (currencyIsoCodeIndex >= 0)
                {
                    amount = amount.Remove(currencyIsoCodeIndex, CurrencyIsoCode.Length);
                }
            }
            var parsableAmount = decimal.TryParse(amount, System.Globalization.NumberStyles.Currency,
                LocalizationUtils.Culture, out var decimalAmount);
            return parsableAmount ? decimalAmount : null;
        }
        public string TransactionDateLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("expense__v", "transaction_date__v", true);
                return fld?.Label ?? string.Empty;
            }
        }
        public string ExpenseTypeLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("expense__v", "expense_type__v", true);
                return fld?.Label ?? string.Empty;
            }
        }
        public string AmountLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("expense__v", "amount__v", true);
                return fld?.Label ?? string.Empty;
            }
        }
        public string DescriptionLabelText
        {
            get
            {
                Field fld = MetadataProvider.GetFieldDefn("expense__v", "description__v", true);
                return fld?.Label ?? string.Empty;
            }
        }

        public string AccountLabelText
        {
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EXPENSE_NAME, MessageCatalogConstants.MSG_CAT_CALLREPORT, "Name"); }
        }

        public string InvalidNumberFormatText
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_INVALID_NUMBER, MessageCatalogConstants.MSG_CAT_TABLET, "Invalid Number Format");
            }
        }

        private bool _isAmountFormatInvalid;
        public bool IsAmountFormatInvalid 
        { 
            get 
            { 
                return _isAmountFormatInvalid;
            } 
            set 
            { 
                SetProperty(ref _isAmountFormatInvalid, value);
            } 
        }

        public bool AmountBorder
        {
            // The getter reflects the amount__v error; assigning any value only raises
            // AmountBorder so that bindings read it again.
            get { return HasFieldError("amount__v", null); }
            set { RaisePropertyChanged("AmountBorder"); }
        }


        public bool ExpenseTypeBorder
        {
            // Same pattern as AmountBorder, but for the expense_type__v error.
            get { return HasFieldError("expense_type__v", null); }
            set { RaisePropertyChanged("ExpenseTypeBorder"); }
        }

        private bool _labelVisibilty;
        /// <summary>
        /// RemoveMultiExpense sets this on whichever row becomes first after a removal.
        /// </summary>
        public bool LabelVisibilty
        {
            get { return _labelVisibilty; }
            set
            {
                SetProperty(ref _labelVisibilty, value);
            }
        }
        private bool _isSingleExpense;
        public bool IsSingleExpense
        {
            get { return _isSingleExpense; }
            set { SetProperty(ref _isSingleExpense, value); }
        }


        private bool _isRequired;
        public bool IsRequired
        {
            get { return _isRequired; }
            set { SetProperty(ref _isRequired, value); }
        }

        private RelayCommand _removeMultiExpenseCommand;
        public RelayCommand RemoveMultiExpenseCommand
        {
            get
            {
                // Created on the first read and reused afterwards.
                return _removeMultiExpenseCommand ?? (_removeMultiExpenseCommand = new RelayCommand(RemoveMultiExpense));
            }
        }

        private RelayCommand<TextBox> _formatAmountCommand;
        public RelayCommand<TextBox> FormatAmountCommand
        {
            get
            {
                return _formatAmountCommand ?? (_formatAmountCommand = new RelayCommand<TextBox>(FormatAmount));
            }
        }

        public void RemoveMultiExpense()
        {

            // Does nothing without a call report list; otherwise the model is marked deleted
            // before this row leaves the list.
            if (CallReport?.MultiExpenses == null)
            {
                return;
            }
            Expense.IsDeleted = true;
            CallReport.MultiExpenses.Remove(this);
            // Keeps the label shown on the first remaining row; when the list becomes empty, the
            // call's expense amount is cleared instead.
            if (CallReport.MultiExpenses.Count > 0)
            {
                CallReport.MultiExpenses[0].LabelVisibilty = true;
            }
            else
            {
                CallReport.Call.expense_amount__v = null;
            }
        }

        public void FormatAmount(TextBox amountTextBox)
        {
            if (amountTextBox == null)
            {
                return;
            }

            // Strips commas, dollar signs, periods and leading zeros, e.g. "$0,012" becomes "12",
            // which is then formatted as "$12.00" under an en-US culture.
            amountTextBox.Text = amountTextBox.Text.Replace(",", "").Replace("$", "").Replace(".", "").TrimStart('0');

            if (decimal.TryParse(amountTextBox.Text, out var number))
            {
                amountTextBox.Text = string.Format(LocalizationUtils.Culture, "{0:C2}", number);
            }
            else
            {
                // On a parse failure, number is 0, so the box shows zero in currency format, e.g.
                // "$0.00" under en-US.
                amountTextBox.Text = string.Format(LocalizationUtils.Culture, "{0:C2}", number);
            }
        }

        public string DateFormat
        {
            get
            {
                // Derives the picker's pattern from the app culture's short date pattern and
                // separator.
                var shortDatePattern = LocalizationUtils.Culture.DateTimeFormat.ShortDatePattern;
                var dateSeparator = LocalizationUtils.Culture.DateTimeFormat.DateSeparator;
                return LocalizationUtils.ShortDatePatterntoDatePattern(shortDatePattern, dateSeparator);
            }
        }

        /// <summary>
        /// The culture's name, e.g. "en-US".
        /// </summary>
        public string DateLanguage => LocalizationUtils.Culture.ToString();
    }
}
