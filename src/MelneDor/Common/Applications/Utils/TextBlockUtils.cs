using Microsoft.UI.Xaml;

namespace MelneDor.Common.Applications.Utils
{
    /// <summary>
    /// Holder of text block helpers that the CLM player and SeltaVo resource dictionaries create as a
    /// XAML resource.
    /// </summary>
    public class TextBlockUtils : DependencyObject
    {
    }
}
