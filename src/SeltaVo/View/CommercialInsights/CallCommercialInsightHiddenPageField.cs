/*
 * Stands in for a field that must stay invisible. The constructor marks its view-model field as
 * hidden by rule, the control is an empty collapsed Border, and no label is produced.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.CommercialInsights
{
    public class CallCommercialInsightHiddenPageField : TortenexPageField
    {
        public CallCommercialInsightHiddenPageField(DescribeFieldConfig describeControl) : base(describeControl)
        {
            VMField.IsHiddenByRule = true;
        }

        public override FrameworkElement CreateControl()
        {
            Border border = new Border();
            border.Visibility = Visibility.Collapsed;
            return border;
        }

        public override FrameworkElement CreateLabel()
        {
            // Callers have to allow for a null label here.
            return null;
        }
    }
}
