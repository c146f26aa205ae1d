namespace MelneDor.HostApp.Applications.Views
{
    /// <summary>
    /// One row of the screen-sharing window list: the view that shows an application window's preview (ApplicationWindowItemView).
    /// </summary>
    public interface IApplicationWindowItemView
    {
    }
}
