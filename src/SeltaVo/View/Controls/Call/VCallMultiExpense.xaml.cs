/*
 * Code-behind for a multi-line expense editor. The constructor labels the add-line button from the
 * message catalog, falling back to "Add Line", and gives it an automation name and id. When an
 * amount TextBox loses focus, its text is parsed through the row's VMCallMultiExpense and
 * rewritten as currency, or the view model is flagged as invalid. A date-change handler puts back
 * the previous date whenever the picker is cleared.
 */
using CommonServiceLocator;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using CalendarDatePicker = Microsoft.UI.Xaml.Controls.CalendarDatePicker;

namespace SeltaVo.View.Controls.Call
{
   public sealed partial class VCallMultiExpense
   {
      public VCallMultiExpense()
      {
         this.InitializeComponent();
         var txt = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_EXPENSE_LINE_BTN,
                  MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Line");
         AddExpense.Text = txt;
         AutomationProperties.SetName(AddExpense, txt);
         AutomationProperties.SetAutomationId(AddExpense, "AddExpense");
      }
      private void StrAmount_OnLosingFocus(Microsoft.UI.Xaml.UIElement sender, LosingFocusEventArgs args)
      {
         // Leaves quietly if the handler is attached to anything other than a TextBox or the box's
         // DataContext is not an expense row view model.
         var strAmount=sender as TextBox;
         if (strAmount == null)
         {
            return;
         }

         var viewModel = strAmount.DataContext as VMCallMultiExpense;
         if (viewModel == null)
         {
            return;
         }

         var amountFieldDef = ServiceLocator.Current.GetInstance<IMetadataProvider>()
            .GetFieldDefn("expense__v", "amount__v");
         // If there is no definition for expense__v.amount__v, or the box is empty, the invalid
         // flag is cleared and the text is left untouched.
         if (amountFieldDef == null || string.IsNullOrEmpty(strAmount.Text))
         {
            viewModel.IsAmountFormatInvalid = false;
            return;
         }

         // A null result means the text could not be parsed; the text then stays as typed so the
         // user can correct it.
         var amount = viewModel.ConvertStringAmountToDecimal(strAmount.Text);
         if (amount.HasValue)
         {
            // The parsed value is written back in the row's currency format, and the validity flag
            // is cleared.
            strAmount.Text = ValueFormatter.ValueToCurrency(amount, viewModel.CurrencyIsoCode);
            viewModel.IsAmountFormatInvalid = false;
         }
         else
         {
            viewModel.IsAmountFormatInvalid = true;
         }

      }

      /// <summary>
      /// Not allow clear the date manually by keyboard input
      /// </summary>
      private void CalendarDatePicker_OnDateChanged(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args)
      {
         if (args.NewDate == null)
         {
            // When there was no earlier date either, the picker is left empty.
            if (args.OldDate != null)
            {
               sender.Date = args.OldDate;
            }
         }
      }
   }
}
