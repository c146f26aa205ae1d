using Microsoft.UI.Xaml;

namespace SeltaVo.View.ProductInformation;

// AllMetrics tabs are IProductInfoTab
// All tabs implement IProductInfoTab
public interface IProductInfoTab
{
    /// <summary>
    /// Checked first, on the calling thread; a tab that returns false should not have its content
    /// built.
    /// </summary>
    public bool IsAllowedToShowTabInfo(); // Sync execution

    // The following methods will run in parallel, async
    public FrameworkElement GetContentUI();
    public string TabTitle { get; }

    /// Single threaded pre-get work
    void PreGetContent();

    /// Single threaded post-get work
    void PostGetContent();
}
