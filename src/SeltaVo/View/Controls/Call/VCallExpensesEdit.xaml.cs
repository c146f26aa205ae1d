/*
 * Code-behind for an editable list of call expenses bound to a VMCallReport DataContext. The
 * constructor shows a currency picker only when metadata defines a currency field on the expense
 * object, and shows or hides the add-line row. Adding creates an expense tied to the first expense
 * entity and preselects its type. Removing flags the model as deleted before dropping the row from
 * the report's Expenses collection. On load, the item template is picked from the page config's
 * expense-note setting.
 */
using CommonServiceLocator;
using System.Collections.Generic;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallExpensesEdit : UserControl
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public VCallExpensesEdit(bool showAddLine)
        {
            InitializeComponent();
            // A null result means there is no currency field, so the picker's visibility and items
            // are left unchanged.
            var currencyField = _metadataProvider.GetFieldDefn("call2_expense__v", "CurrencyIsoCode", true);
            if (currencyField is not null)
            {
                CurrencyPicklist.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                CurrencyPicklist.ItemsSource = currencyField.ActivePicklistValues;
            }

            if (showAddLine)
            {
                AddLineBorder.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
            else
            {
                AddLineBorder.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        private void RemoveExpense_Tapped(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            VMCallExpense item = b.DataContext as VMCallExpense;
            if (item is not null)
            {
                // The model is flagged IsDeleted as well as being removed from the report's
                // Expenses collection.
                item.Expense.IsDeleted = true;

                var dc = this.DataContext as VMCallReport;

                dc.Expenses.Remove(item);
            }
        }

        private void AddLine_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var dc = this.DataContext as VMCallReport;
            if (dc is not null)
            {
                MCallExpense expense = SObjectBuilder.CreateNewInstance("call2_expense__v") as MCallExpense;
                // New lines default to the first expense entity, so ExpenseEntities must hold at
                // least one entry.
                VMCallEntity entity = dc.ExpenseEntities[0];
                expense.entity_reference_id__v = entity.Entity.id;
                VMCallExpense item = new VMCallExpense(expense, entity);
                // type__v is excluded from the none-picklist handling before LoadPicklistValues
                // builds the picklists, and any amount__v error is cleared on the new line.
                item.ExcludeNonePicklistFields.Add("type__v");
                item.LoadPicklistValues();
                item.ClearFieldError("amount__v");
                // Only select the default type if fieldDatas exist
                if (item.PickListDictionary.ContainsKey("type__v"))
                {
                    foreach (Tortenex.CrmDesktop.Common.Models.Visuals.TortenexPicklistEntry pick in item.PickListDictionary["type__v"])
                    {
                        if (pick.DefaultValue)
                        {
                            item.Expense.type__v = pick.Value;
                            break;
                        }
                    }

                    // There are no default values for the type field so use the first value in the picklist if
                    // we have one
                    if (string.IsNullOrEmpty(item.Expense.type__v) && item.PickListDictionary["type__v"].Count > 0)
                    {
                        item.Expense.type__v = item.PickListDictionary["type__v"][0].Value;
                    }
                }

                // The line is added to dc.Expenses only as the last step, so it appears with its
                // type already set.
                dc.Expenses.Add(item);
            }
        }

        private void Entity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1)
            {
                VMCallExpense expenseItem = (sender as FrameworkElement).DataContext as VMCallExpense;
                // Runs only when exactly one item was added, and copies the view model's EntityId
                // into the expense's entity_reference_id__v.
                expenseItem.Expense.entity_reference_id__v = expenseItem.EntityId;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            VMCallReport callReport = this.DataContext as VMCallReport;

            // Template1 is used when the page config's ShowExpenseNote is true, and Template2
            // otherwise. DescrPageControl must be a DescribeCallPageConfig.
            if ((callReport.DescrPageControl as DescribeCallPageConfig).ShowExpenseNote)
            {
                Expenses.ItemTemplate = this.Resources["Template1"] as DataTemplate;
            }
            else
            {
                Expenses.ItemTemplate = this.Resources["Template2"] as DataTemplate;
            }
        }
    }
}
