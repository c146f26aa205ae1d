/*
 * Shows the product choice for a commercial insight. A read-only field gets a text control bound
 * one-way to SelectedProduct. An editable field gets a combo box listing Products, with its
 * selection tied two-way to SelectedProductIndex and styled from the shared page-field combo box
 * resource.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Converter;

namespace SeltaVo.View.CommercialInsights
{
    public class CommercialInsightProductPageField : TortenexPageField
    {
        public CommercialInsightProductPageField(Metadata.DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                var selectedProduct = new Binding
                {
                    Path = new PropertyPath("SelectedProduct"),
                    Mode = BindingMode.OneWay
                };

                // Displays the selected product object through GetReadonlyTextControl instead of a
                // combo box.
                return GetReadonlyTextControl(selectedProduct);
            }

            ComboBox comboBox = new ComboBox();

            var productsBinding = new Binding
            {
                Path = new PropertyPath("Products"),
                Mode = BindingMode.OneWay
            };
            var selectedIndexBinding = new Binding
            {
                Path = new PropertyPath("SelectedProductIndex"),
                Mode = BindingMode.TwoWay
            };
            comboBox.SetBinding(ComboBox.ItemsSourceProperty, productsBinding);
            // Selection travels by position, not by value, so SelectedProductIndex is only
            // meaningful against the Products list currently bound; index 0 is the first product.
            comboBox.SetBinding(ComboBox.SelectedIndexProperty, selectedIndexBinding);
            comboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

            return comboBox;
        }
    }
}
