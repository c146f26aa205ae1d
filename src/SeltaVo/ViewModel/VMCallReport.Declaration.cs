using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.ValroNor;

using Metadata.SeltaVo.Metadata.VaultObject;

// ReSharper disable InconsistentNaming

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, IEmailReceiptVM, ICallReportForRemoteMeeting, IModal, IHpcrVM
    {

    }
}
