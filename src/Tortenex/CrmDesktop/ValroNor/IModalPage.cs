namespace Tortenex.CrmDesktop.ValroNor
{
    /// <summary>
    /// Default interface members let a page opt in by implementing this without overriding
    /// anything; it is then treated as modal with an empty title.
    /// </summary>
    public interface IModalPage
    {
        /// <summary>
        /// Check whether this page should be controlled by ControlDialog.
        /// </summary>
        public bool IsModalMode(object parameter = null) => true;

        /// <summary>
        /// Default title is empty, so a page that does not override this shows no title text.
        /// </summary>
        public string GetTitle(object parameter) => string.Empty;
    }
}
