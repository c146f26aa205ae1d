namespace SeltaVo.ViewModel.Network
{
    /// <summary>
    /// Marks the modal view model that picks the parent account of a new account.
    /// </summary>
    public interface IVMAccountParentSelector
    {
    }
}
