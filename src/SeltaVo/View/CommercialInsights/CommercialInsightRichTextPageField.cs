/*
 * Renders a rich-text field on a commercial insight page. Read-only fields show their HTML through
 * a RichTextBlock, which is wrapped in a disabled-looking bordered frame when the page is in edit
 * mode. Editable fields get a CKEditor control bound to the same field binding. The editor
 * instance is kept so Cleanup can release it after the base cleanup.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Suggestions;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.CommercialInsights
{
    internal class CommercialInsightRichTextPageField : TortenexPageField
    {
        /// <summary>
        /// Set only when the editable branch runs and stays null for read-only fields, which is why
        /// Cleanup uses a null-conditional call.
        /// </summary>
        private TortenexCKEditorControl _ckEditorControl;

        public CommercialInsightRichTextPageField(DescribeFieldConfig descr)
            : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            FrameworkElement result;

            if (VMField.ReadOnly)
            {
                var richtextBlock = new RichTextBlock()
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };

                // The attached HtmlTextProperty from RichTextBlockHelper takes the field value
                // from the binding and fills the block with it.
                richtextBlock.SetBinding(RichTextBlockHelper.HtmlTextProperty, PageFieldBinding);

                if (Parent.IsEditMode)
                {
                    // The frame uses the theme's disabled text-control resources, so a read-only
                    // rich-text field looks like the other disabled inputs on an edit page.
                    result = new Border()
                    {
                        Background = Application.Current.Resources["TextControlBackgroundDisabled"] as SolidColorBrush,
                        BorderBrush = Application.Current.Resources["TextControlBorderBrushDisabled"] as SolidColorBrush,
                        BorderThickness = (Thickness)Application.Current.Resources["TextControlBorderThemeThickness"],
                        CornerRadius = (CornerRadius)Application.Current.Resources["ControlCornerRadius"],
                        Child = richtextBlock,
                        Padding = (Thickness)Application.Current.Resources["TextControlThemePadding"]
                    };
                }
                else
                {
                    result = richtextBlock;
                }
            }
            else
            {
                result = _ckEditorControl = new TortenexCKEditorControl();

                result.SetBinding(TortenexCKEditorControl.RichTextProperty, PageFieldBinding);
            }

            return result;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            _ckEditorControl?.Cleanup();
        }
    }
}
