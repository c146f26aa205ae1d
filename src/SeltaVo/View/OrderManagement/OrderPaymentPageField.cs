/*
 * Edits an order's payment value. When editable, it returns a panel with a text box and a combo
 * box that share the OrderPayment binding, with visibility of each driven by ShowPaymentOptions;
 * the combo box lists PaymentOptions and selects by Name. It subscribes to the order's
 * PropertyChanged to refresh the text box and unsubscribes in Cleanup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using System.ComponentModel;
using System.Linq;
using SeltaVo.Common;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using BooleanToVisibilityConverter = SeltaVo.View.Converter.BooleanToVisibilityConverter;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderPaymentPageField : TortenexPageField
    {
        private ComboBox _comboBox;

        private TortenexTextBox _textBox;

        public OrderPaymentPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Set before the base builds the text control so it binds to OrderPayment.
            PageFieldBinding.Path = new PropertyPath("OrderPayment");
            FrameworkElement rtn = base.CreateControlInstance();
            // Read-only fields keep the plain base control with no combo box or event
            // subscription.
            if (VMField.ReadOnly)
            {
                return rtn;
            }
            // Without an order as data context the method returns null and no control is built.
            VMOrder vmorder = GetDataContext() as VMOrder;
            if (vmorder == null)
            {
                return null;
            }
            vmorder.PropertyChanged += Vmorder_PropertyChanged;
            _textBox = rtn as TortenexTextBox;
            // The text box and combo box bind Visibility to the same ShowPaymentOptions flag
            // through two different converters.
            _textBox.SetBinding(TextBox.VisibilityProperty, new Binding
            {
                Path = new PropertyPath("ShowPaymentOptions"),
                Converter = new BooleanToCollapsedConverter()
            });
            _textBox.SetBinding(Control.IsEnabledProperty, new Binding
            {
                Path = new PropertyPath("AllowPaymentTextEdit"),
            });
            StackPanel rtnpanel = new StackPanel { Children = { _textBox } };
            _comboBox = new ComboBox
            {
                Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style
            };
            rtnpanel.Children.Add(_comboBox);

            //Add the current value to the dropdown list if it is NOT in the list.
            if (!string.IsNullOrEmpty(vmorder.Order.payment__v) && (vmorder.PaymentOptions.Count > 0) && vmorder.PaymentOptions.FirstOrDefault(x => x.Name == vmorder.Order.payment__v) == null)
            {
                vmorder.PaymentOptions.Add(new PaymentOption(vmorder.Order.payment__v, vmorder.Order.payment__v));
            }

            _comboBox.ItemsSource = vmorder.PaymentOptions;
            // SelectedValue is compared with each option's Name, and the two-way binding writes
            // the chosen Name back to OrderPayment.
            _comboBox.SelectedValuePath = "Name";
            _comboBox.SetBinding(Selector.SelectedValueProperty, new Binding
            {
                Path = new PropertyPath("OrderPayment"),
                Mode = BindingMode.TwoWay
            });
            _comboBox.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Path = new PropertyPath("ShowPaymentOptions"),
                Converter = new BooleanToVisibilityConverter()
            });

            // Used for UI automation by the test framework
            AutomationProperties.SetAutomationId(_comboBox, GetAutomationId());

            return rtnpanel;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            VMOrder vm = GetDataContext() as VMOrder;
            if (vm == null)
            {
                return;
            }
            vm.PropertyChanged -= Vmorder_PropertyChanged;
        }

        /// <summary>
        /// When OrderPayment changes while ShowPaymentOptions is false, re-applying the text box's
        /// own binding makes it read the new value.
        /// </summary>
        private void Vmorder_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bool propChange = e.PropertyName == "OrderPayment";
            if (!(GetDataContext() as VMOrder).ShowPaymentOptions && propChange)
            {
                Binding textbinding = _textBox.GetBindingExpression(TextBox.TextProperty).ParentBinding;
                _textBox.SetBinding(TextBox.TextProperty, textbinding);
            }
        }
    }
}
