/*
 * Shows the suggestion reason read-only in a RichTextBlock, filled from the field's binding
 * through the HtmlText attached property.
 */
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls.Suggestions;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Call;

class CallSuggestionReasonPageField(DescribeFieldConfig descr) : TortenexPageField(descr)
{
    internal override FrameworkElement? CreateControlInstance()
    {
        var ctrl = new Microsoft.UI.Xaml.Controls.RichTextBlock();
        ctrl.SetBinding(RichTextBlockHelper.HtmlTextProperty, PageFieldBinding);
        return ctrl;
    }
}
