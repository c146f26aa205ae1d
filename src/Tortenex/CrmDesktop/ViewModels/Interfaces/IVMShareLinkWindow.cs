namespace Tortenex.CrmDesktop.ViewModels.Interfaces
{
    /// <summary>
    /// The share-link window's view model: the send-presentation flow under its own name.
    /// </summary>
    public interface IVMShareLinkWindow : ISendPresentationVM
    {
    }
}
