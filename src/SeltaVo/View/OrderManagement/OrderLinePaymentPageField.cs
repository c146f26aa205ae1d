/*
 * Offers order line payment both as free text and as a picklist of payment options, stacked
 * together and both bound to LinePayment. When the line cannot edit payment, only the read-only
 * base control is returned. Both controls take their visibility from ShowPaymentOptions, through
 * BooleanToCollapsedConverter for the text field and BooleanToVisibilityConverter for the
 * picklist.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.Linq;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Core;

namespace SeltaVo.View.OrderManagement {
    internal class OrderLinePaymentPageField : TortenexPageField, ISpecialCustomExtControl {                
        private ExtField _picklist;
        public OrderLinePaymentPageField(DescribeFieldConfig descr) : base(descr) {            
        }

        /// <summary>
        /// Expects a VMOrderLine data context. ReadOnly is only ever set here, never cleared, so a
        /// field already configured read-only stays that way.
        /// </summary>
        internal override FrameworkElement CreateControlInstance() {
            // follow pagefield order convention to have a page field actually be editable.
            PageFieldBinding.Path = new PropertyPath("LinePayment");

            ViewModel.OrderManagement.OrderLine.VMOrderLine line = GetDataContext() as ViewModel.OrderManagement.OrderLine.VMOrderLine;

            if (!line.CanEditPayment) {
                VMField.ReadOnly = true;
            }
            Microsoft.UI.Xaml.FrameworkElement frameworkElement = base.CreateControlInstance();

            if (VMField.ReadOnly) {
                return frameworkElement;
            }
            ExtField extControl = frameworkElement as ExtField;
            // The text entry can be disabled separately through AllowPaymentTextEdit while staying
            // visible.
            extControl.SetBinding(ExtField.VisibilityProperty, new Binding { Path = new PropertyPath("ShowPaymentOptions"), Converter = new BooleanToCollapsedConverter() });
            extControl.SetBinding(ExtField.IsEnabledProperty, new Binding { Path = new PropertyPath("AllowPaymentTextEdit") });

            StackPanel panel = new StackPanel {
                Children =
                {
                    extControl
                }
            };
            _picklist = ExtField.CreateExtField(ExtFieldType.Picklist, this);
            // The suffix keeps the picklist's name apart from the text field's; an empty name is
            // left as is.
            if (!string.IsNullOrEmpty(_picklist.Name)) {
                _picklist.Name = _picklist.Name + "-Picklist";
            }
            panel.Children.Add(_picklist);

            _picklist.SelectedValuePath = "Name";
            _picklist.DisplayMemberPath = "Label";
            // A stored payment value missing from a non-empty options list is added with the value
            // as both name and label, so the picklist can still show it. Example: payment X with
            // options A and B yields A, B, X.
            if (!string.IsNullOrEmpty(line.OrderLine.payment__v) && line.PaymentOptions.Count > 0) {
                if (line.PaymentOptions.FirstOrDefault(x => x.Name == line.OrderLine.payment__v) is null) {
                    line.PaymentOptions.Add(new ViewModel.OrderManagement.PaymentOption(line.OrderLine.payment__v, line.OrderLine.payment__v));
                }
            }
            _picklist.ItemsSource = line.PaymentOptions;
            // TwoWay writes the chosen option's Name back to LinePayment, the same property the
            // text field edits.
            _picklist.SetBinding(ExtField.SelectedValueProperty, new Binding { Path = new PropertyPath("LinePayment"), Mode = BindingMode.TwoWay });
            _picklist.SetBinding(ExtField.VisibilityProperty, new Binding { Path = new PropertyPath("ShowPaymentOptions"), Converter = new BooleanToVisibilityConverter() });
            AutomationProperties.SetAutomationId(_picklist, GetAutomationId());
            return panel;
        }
    }
}
