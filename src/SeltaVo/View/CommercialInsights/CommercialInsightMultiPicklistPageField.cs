/*
 * Wraps the base multi-select picklist in a Grid together with a read-only message text when the
 * field is editable. The message's visibility comes from SelectedProduct.id through
 * InvertedEmptyToVisibilityConverter. The picklist's visibility is bound to the message control's
 * Visibility through InvertedVisibilityConverter, which ties the two elements together. Enabling
 * follows the view-model field, and read-only fields skip the wrapper entirely.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.CommercialInsights
{
    class CommercialInsightMultiPicklistPageField : TortenexMultiPicklistField
    {
        public CommercialInsightMultiPicklistPageField(DescribeFieldConfig descr) : base(descr)
        {
        }
        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                return base.CreateControlInstance();
            }

            Grid parentGrid = new Grid();

            // With OneTime mode, MessageDependentInfo is read when the binding resolves or the
            // data context changes; later property change notifications are ignored.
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

            // The Grid has no row or column definitions, so both children share one cell and the
            // picklist, added second, is drawn above the message.
            var baseControl = base.CreateControlInstance();
            baseControl.SetBinding(UIElement.VisibilityProperty, new Binding
            {
                Source = messageInfoControl,
                Path = new PropertyPath("Visibility"),
                Converter = new InvertedVisibilityConverter()
            });
            // The source is VMField itself rather than the data context, so IsEnabled is read from
            // the field object.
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
