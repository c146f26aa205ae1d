/*
 * Numeric order-line field whose text color follows the bound Remaining value: after the base
 * builds the control, the Foreground of either the editable TextBox or an ExtField's read-only
 * text block is bound to Remaining through RemainingFieldColorConverter.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Converter;
using Tortenex.CrmDesktop.Services;

namespace SeltaVo.View.OrderManagement
{
    internal class OrderLineRemainingPageField : TortenexNumericField
    {
        public OrderLineRemainingPageField(DescribeFieldConfig descrField)
            : base(descrField)
        {
        }
        internal override FrameworkElement CreateControlInstance()
        {
            FrameworkElement rtn = base.CreateControlInstance();

            // TextBox
            TextBox tb = rtn as TextBox;
            // The two casts cover both shapes the base can return; if neither matches, the control
            // comes back without the color binding.
            if (tb != null)
            {
                tb.SetBinding(TextBox.ForegroundProperty, new Binding
                {
                    Path = new PropertyPath("Remaining"),
                    Converter = new RemainingFieldColorConverter(),
                });
            }

            // TextBlock (EditableControl / read-only TortenexTextBlock)
            ExtField tbc = rtn as ExtField;
            if (tbc != null)
            {
                tbc.ReadOnlyTextBlock.SetBinding(TextBlock.ForegroundProperty, new Binding
                {
                    Path = new PropertyPath("Remaining"),
                    Converter = new RemainingFieldColorConverter(),
                });
            }
            return rtn;

        }


    }
}
