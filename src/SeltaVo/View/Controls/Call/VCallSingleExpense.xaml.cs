/*
 * An expense row whose required-line marker is set by a constructor argument. When the amount box
 * loses focus, its text is parsed by the VMCallMultiExpense data context. A parsed amount is
 * reformatted as currency, and unparseable text sets the view model's invalid-format flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

using Tortenex.CrmDesktop.Common.Localization;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallSingleExpense
    {
        public VCallSingleExpense(bool isRequired)
        {
            this.InitializeComponent();
            RequiredLine.Visibility = isRequired ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Amount_OnLosingFocus(UIElement sender, LosingFocusEventArgs args)
        {
            if (sender is not TextBox textBox) return;
            if (textBox.DataContext is not VMCallMultiExpense vmMultiExpense) return;
            // The flag is cleared first, so leaving the box with empty text also removes an
            // earlier error.
            if (vmMultiExpense.IsAmountFormatInvalid) vmMultiExpense.IsAmountFormatInvalid = false;
            if (string.IsNullOrEmpty(textBox.Text)) return;
            var amount = vmMultiExpense.ConvertStringAmountToDecimal(textBox.Text);
            // The formatted text uses the view model's CurrencyIsoCode.
            if (amount.HasValue) textBox.Text = ValueFormatter.ValueToCurrency(amount, vmMultiExpense.CurrencyIsoCode);
            else vmMultiExpense.IsAmountFormatInvalid = true;
        }
    }
}
