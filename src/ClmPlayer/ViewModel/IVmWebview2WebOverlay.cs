namespace ClmPlayer.ViewModel
{
    /// <summary>
    /// A web overlay shown in a WebView2 (VmWebview2WebOverlay).
    /// </summary>
    public interface IVmWebview2WebOverlay
    {
    }
}
