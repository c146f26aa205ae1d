using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;

namespace SeltaVo.View.Controls.EM;

/// <summary>
/// A control representing a section in EM pages.
/// </summary>
[ContentProperty(Name = "InnerContent")]
public sealed partial class EMSectionControl : UserControl
{
    /// <summary>
    /// A dependency property for the title of the section.
    /// </summary>
    public static readonly DependencyProperty SectionTitleProperty =
        DependencyProperty.Register(nameof(SectionTitle), typeof(string), typeof(EMSectionControl), new PropertyMetadata(null));

    /// <summary>
    /// A dependency property for the count shown in the section header.
    /// </summary>
    public static readonly DependencyProperty SectionCountProperty =
        DependencyProperty.Register(nameof(SectionCount), typeof(int), typeof(EMSectionControl), new PropertyMetadata(0));


    /// <summary>
    /// A dependency property for the inner content.
    /// </summary>
    public static readonly DependencyProperty InnerContentProperty =
        DependencyProperty.Register(nameof(InnerContent), typeof(object), typeof(EMSectionControl), new PropertyMetadata(null));

    /// <summary>
    /// Create a new instance of the EMSectionControl class.
    /// </summary>
    public EMSectionControl()
    {
        // InitializeComponent must run before the x:Bind bindings to the title, count and content
        // can update.
        this.InitializeComponent();
    }

    /// <summary>
    /// Gets or sets the title of the section.
    /// </summary>
    public string? SectionTitle
    {
        // Null by default, so the header text is empty until a title is set.
        get { return (string?)GetValue(SectionTitleProperty); }
        set { SetValue(SectionTitleProperty, value); }
    }

    /// <summary>
    /// Gets or sets the count shown in the section header.
    /// </summary>
    public int SectionCount
    {
        // Defaults to 0; the XAML feeds this value to the badge's visibility converter, so the
        // badge's appearance depends on the count, including at zero.
        get { return (int)GetValue(SectionCountProperty); }
        set { SetValue(SectionCountProperty, value); }
    }

    /// <summary>
    /// Gets or sets the inner content of the section.
    /// </summary>
    public object? InnerContent
    {
        // ContentProperty makes child elements written inside the control in XAML land here and
        // render in the second row.
        get { return GetValue(InnerContentProperty); }
        set { SetValue(InnerContentProperty, value); }
    }
}
