using SeltaVo.ViewModel.Network;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// A view model whose fields can raise data change requests (VMBaseDCR). Pages and fields read
    /// the pending state per field and the submit notes through it.
    /// </summary>
    public interface IVMBaseDCR
    {
        bool DCRFieldsValueChanged { get; }

        VMDCRNotes DCRSubmitNotes { get; }

        bool HasPendingDRC(string field);
    }
}
