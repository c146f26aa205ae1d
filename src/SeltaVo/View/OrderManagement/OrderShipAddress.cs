/*
 * Shows the order's shipping address. When read-only, it is the base text control bound to
 * ShipAddress.Text, and its foreground colour depends on UseCustomShipAddress. When editable, it
 * is a combo box over ShipAddresses, with the selection bound to ShipAddress. If the parent
 * section carries SHOW_CUSTOM_ADDR, the combo box is disabled while a custom address is in use.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Common;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Converter;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata.OrderManagement;
using SeltaVo.ViewModel.OrderManagement;
using System;
using System.Linq;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderShipAddress : TortenexPageField
    {
        public OrderShipAddress(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                // The path is changed before the base builds the control, so the control binds the
                // address text rather than the address object.
                PageFieldBinding.Path = new PropertyPath("ShipAddress.Text");
                
                var textBinding = new Binding();
                textBinding.Mode = BindingMode.OneWay;
                textBinding.Path = new PropertyPath("UseCustomShipAddress");
                // A true value gives the ColorC resource brush; a false value gives black.
                BooleanToBrushConverter converter = new BooleanToBrushConverter();
                converter.TrueValue = Application.Current.Resources["ColorC"] as SolidColorBrush;
                converter.FalseValue = new SolidColorBrush(Colors.Black);
                textBinding.Converter = converter;

                FrameworkElement control = base.CreateControlInstance();
                // The colour binding is applied only when the base returns a TextBox; any other
                // control keeps its default foreground.
                if(control is TextBox)
                {
                    control.SetBinding(Control.ForegroundProperty, textBinding);
                }

                return control;
            }

            PageFieldBinding.Path = new PropertyPath("ShipAddress");
            // Clears any converter on the shared binding, so the selected item binds to the
            // address object directly.
            PageFieldBinding.Converter = null;

            Binding ShipBinding = new Binding { Mode = BindingMode.TwoWay };
            ShipBinding.Path = new PropertyPath("ShipAddresses");

            ComboBox shipAddress = new ComboBox();
            shipAddress.SetBinding(ItemsControl.ItemsSourceProperty, ShipBinding);
            shipAddress.SetBinding(Selector.SelectedItemProperty, PageFieldBinding);
            // Selects the current address at once, read from the page's data context rather than
            // through the binding.
            shipAddress.SelectedItem = (Parent.ParentPage.DataContext as VMOrder).ShipAddress;
            shipAddress.Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style;

            var describeOrderSection = GetDescribe();
            // The parent is cast to DescribeOrderSectionConfig, so this field expects to sit
            // inside an order section.
            if (describeOrderSection.Parent != null &&
                ((DescribeOrderSectionConfig)describeOrderSection.Parent).SectionSignals.Contains(global::Metadata.SectionSignalType.SHOW_CUSTOM_ADDR))
            {
                // The negation disables the combo box while UseCustomShipAddress is true and
                // enables it when it is false.
                var disableBinding = new Binding();
                disableBinding.Mode = BindingMode.OneWay;
                disableBinding.Path = new PropertyPath("UseCustomShipAddress");
                disableBinding.Converter = new BooleanNegationConverter();

                shipAddress.SetBinding(Control.IsEnabledProperty, disableBinding);
            }
            AutomationProperties.SetAutomationId(shipAddress, GetAutomationId());
            return shipAddress;
        }
    }
}
