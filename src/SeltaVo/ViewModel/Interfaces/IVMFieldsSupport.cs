namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// A view model that holds a collection of VM fields; a clone clears it so the original's stays.
    /// </summary>
    public interface IVMFieldsSupport
    {
        void ClearVMFieldCollection();
    }
}
