/*
 * A reusable widget frame that exposes two bindable slots, a title and a body, which callers fill
 * with any content in XAML. Each CLR property only wraps its registered dependency property, so
 * bindings, styles and direct assignment all read and write the same stored value.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.HomePage.WidgetTypes
{
    public sealed partial class HPWidgetContainer : UserControl
    {
        /// <summary>
        /// Both slots are registered with a null default, so an unset slot shows nothing until
        /// content is assigned or bound.
        /// </summary>
        public static readonly DependencyProperty WidgetTitleContentProperty =
            DependencyProperty.Register(nameof(WidgetTitleContent), typeof(object), typeof(HPWidgetContainer),
                new PropertyMetadata(null));

        public static readonly DependencyProperty WidgetContentProperty =
            DependencyProperty.Register(nameof(WidgetContent), typeof(object), typeof(HPWidgetContainer),
                new PropertyMetadata(null));

        public HPWidgetContainer()
        {
            InitializeComponent();
        }

        public object WidgetTitleContent
        {
            get => GetValue(WidgetTitleContentProperty);
            set => SetValue(WidgetTitleContentProperty, value);
        }

        public object WidgetContent
        {
            get => GetValue(WidgetContentProperty);
            set => SetValue(WidgetContentProperty, value);
        }
    }
}
