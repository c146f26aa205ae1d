using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// CLM key message list of a call report (CallReport.CallCLMKeyMessages). Removing a message is
    /// allowed only outside view mode and when the user may delete call2_key_message__v records.
    /// </summary>
    internal class VMCallCLMKeyMessage : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMCallCLMKeyMessage()
        {
        }

        public VMCallCLMKeyMessage(VMCallReport callReport)
        {
            CallReport = callReport;
            if (callReport.VMState != Metadata.eObjectState.VIEW && _metadataProvider.CanDelete("call2_key_message__v"))
                CanDelete = true;
        }

        public VMCallReport CallReport { get; set; }
        public bool CanDelete { get; set; }
    }
}
