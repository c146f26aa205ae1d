/*
 * Builds the single-select picklist editor used for commercial insights. An editable field becomes
 * a Grid holding a read-only MessageDependentInfo text and the base picklist control. The text's
 * visibility is driven by SelectedProduct.id via InvertedEmptyToVisibilityConverter. The
 * picklist's visibility is bound to that text's Visibility via InvertedVisibilityConverter, and
 * its enabled state to VMField.IsEnabled. Read-only fields return the base control unchanged.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;

namespace SeltaVo.View.CommercialInsights
{
    public class CommercialInsightPicklistPageField : TortenexPicklistField
    {
        public CommercialInsightPicklistPageField(Metadata.DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }

            Grid parentGrid = new Grid();

            // The message is bound once, so it shows the value present when the data context was
            // applied.
            var messageInfoControl = GetReadonlyTextControl(new Binding
                { Path = new PropertyPath("MessageDependentInfo"), Mode = BindingMode.OneTime });
            {
                messageInfoControl.SetBinding(UIElement.VisibilityProperty, new Binding
                {
                    Path = new PropertyPath("SelectedProduct.id"),
                    Converter = new InvertedEmptyToVisibilityConverter()
                });
            }
            parentGrid.Children.Add(messageInfoControl);

            // The base picklist keeps its own bindings; only visibility and enabling are added on
            // top.
            var baseControl = base.CreateControlInstance();
            baseControl.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Source = messageInfoControl,
                Path = new PropertyPath("Visibility"),
                Converter = new InvertedVisibilityConverter()
            });
            // Binding to VMField directly makes enabling independent of whatever object is the
            // data context.
            baseControl.SetBinding(Control.IsEnabledProperty, new Binding
            {
                Source = this.VMField,
                Path = new PropertyPath("IsEnabled")
            });
            parentGrid.Children.Add(baseControl);

            return parentGrid;
        }
    }
}
