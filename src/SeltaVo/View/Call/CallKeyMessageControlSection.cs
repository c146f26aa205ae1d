/*
 * Call section for key messages that shows the combined key messages control unless the call uses
 * CLM mass detailing with required discussion products, or is read-only with no call key messages.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Metadata;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    public class CallKeyMessageControlSection : CallControlSection
    {
        public CallKeyMessageControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        /// <summary>
        /// The section always claims a control even though GetTortenexControl can return null.
        /// </summary>
        protected override bool HasTortenexControl => true;

        protected override Control GetTortenexControl()
        {
            if (ParentPage.DataContext is not VMCallReport callReport)
            {
                return null;
            }

            if (callReport.CLMMassDetailWithRequireDiscussionProducts)
            {
                return null; // We don't want both the tortenex control and discussion control
            }
            else if (callReport.VMState == eObjectState.READ && callReport.CallKeyMessages.Count == 0)
            {
                // A read-only call with no key messages would show only an empty list, so the
                // section shows nothing.
                return null;
            }
            else
            {
                // Used both for edit states and for read-only calls that have at least one key
                // message.
                return new VKeyMessagesAndCallKeyMessages(callReport);
            }
        }
    }
}
