/*
 * Adds a CornerRadius dependency property to the platform radio button, so styles and templates
 * can set or bind corner rounding on each instance.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Media.Animation;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;

namespace SeltaVo.View.Controls
{
    /// <summary>
    /// A Rounded Radio Button that is used for the TopMenu
    /// </summary>
    public class TopMenuRadioButton : RadioButton
    {
        public CornerRadius CornerRadius
        {
            // Goes through the dependency property system, so values set by styles, bindings or
            // animations are returned rather than a backing field.
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// The default CornerRadius leaves all four corners at zero until a style or caller sets
        /// one.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(TopMenuRadioButton), new PropertyMetadata(default(CornerRadius)));
    }
}
