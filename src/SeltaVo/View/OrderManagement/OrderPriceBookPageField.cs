/*
 * Price book field of an order: editable fields show a combo box of ActivePriceBooks whose
 * selected item is two-way bound to PriceBook, and read-only fields fall back to the link label
 * with an overridden text binding.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.OrderManagement
{
    public class OrderPriceBookPageField : TortenexLinkLabel
    {
        private Binding _textBinding;

        public OrderPriceBookPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Read-only fields skip the combo box and use the link label, whose text comes from
            // TextBinding below.
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }
            Binding itemsSourceBinding = new Binding()
            {
                Path = new PropertyPath("ActivePriceBooks")
            };
            ComboBox comboBox = new ComboBox()
            {
                Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style
            };
            AutomationProperties.SetAutomationId(comboBox, GetAutomationId());
            comboBox.SetBinding(ComboBox.ItemsSourceProperty, itemsSourceBinding);
            Binding selectedItemBinding = new Binding()
            {
                Path = new PropertyPath("PriceBook"),
                Mode = BindingMode.TwoWay
            };
            comboBox.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
            return comboBox;
        }

        /// <summary>
        /// Built once and cached. New and duplicated records use the base text binding; all other
        /// states bind one-way to PriceBook.name__v so the label shows the price book's name.
        /// </summary>
        protected override Binding TextBinding
        {
            get
            {
                if (_textBinding == null)
                {
                    if (Parent.ParentPage.VMState == eObjectState.New || Parent.ParentPage.VMState == eObjectState.Duplicate)
                    {
                        _textBinding = base.TextBinding;
                    }
                    else
                    {
                        _textBinding = new Binding();
                        _textBinding.Path = new PropertyPath("PriceBook.name__v");
                        _textBinding.Mode = BindingMode.OneWay;
                    }
                }
                return _textBinding;
            }
        }
    }
}
