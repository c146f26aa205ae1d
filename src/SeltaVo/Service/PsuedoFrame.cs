/*
 * Raises navigation events for code that listens like a page frame. OnNavigatedTo sends the page
 * type and navigation parameter, and OnNavigatedFrom sends an initialization result. Each is
 * wrapped in a small event-args class whose values can be read but not changed.
 */
using SeltaVo.Service.InitializationHelpers;

namespace SeltaVo.Service;

public class PsuedoFrame
{
    public delegate void NavigatedFromHandler(object sender, PsuedoFrameNavigationFromEventArgs e);
    public delegate void NavigatedTotHandler(object sender, PsuedoFrameNavigationToEventArgs e);

    public event NavigatedFromHandler NavigatedFrom = default!;
    public event NavigatedTotHandler NavigatedTo = default!;

    public void OnNavigatedTo(Type SourcePage, object Parameter)
    {
        PsuedoFrameNavigationToEventArgs args = new(SourcePage, Parameter);

        // The event is raised synchronously, so each subscriber runs on the calling thread before
        // this method returns.
        NavigatedTo.Invoke(this, args);
    }
    public void OnNavigatedFrom(BaseInitializationResult VMDetails)
    {
        PsuedoFrameNavigationFromEventArgs args = new(VMDetails);

        NavigatedFrom.Invoke(this, args);
    }

}

public class PsuedoFrameNavigationFromEventArgs : EventArgs
{
    /// <summary>
    /// The initialization result is kept as given; these args neither copy nor check it.
    /// </summary>
    private BaseInitializationResult _vmDetails;

    public PsuedoFrameNavigationFromEventArgs(BaseInitializationResult VMDetails)
    {
        _vmDetails = VMDetails;
    }
    public BaseInitializationResult VMDetails
    {
        get { return _vmDetails; }
    }
}

public class PsuedoFrameNavigationToEventArgs : EventArgs
{
    /// <summary>
    /// Holds the page type passed to OnNavigatedTo, which is exposed through the lower-case
    /// sourcePageType property.
    /// </summary>
    private Type _sourcePage;
    private object _parameter;

    public PsuedoFrameNavigationToEventArgs(Type sourcePageType, object Parameter)
    {
        _sourcePage = sourcePageType;
        _parameter = Parameter;
    }
    public Type sourcePageType
    {
        get { return _sourcePage; }
    }
    public object Parameter
    {
        get { return _parameter; }
    }
}
