/*
 * Shows the call expense as a single VCallSingleExpense control with a plain label; the section
 * uses it when the call is in single line expense mode. The label text and the required flag both
 * come from the field configuration.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Call;

public class CallSingleExpensePageField(DescribeFieldConfig describeFieldConfig) : TortenexPageField(describeFieldConfig)
{
    public override FrameworkElement CreateLabel()
    {
        return new TextBlock
        {
            Style = Application.Current.Resources["FieldLabel"] as Style,
            Text = describeFieldConfig.Label
        };
    }

    public override FrameworkElement CreateControl()
    {
        return new VCallSingleExpense(describeFieldConfig.Required);
    }
}
