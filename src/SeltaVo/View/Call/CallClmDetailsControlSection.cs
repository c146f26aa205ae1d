/*
 * Shows the key message grid of a call, using the display control in view mode and the edit
 * control in any other state. The section always reports that it has a control, but it collapses
 * itself when no describe result exists for the call2_key_message__v object.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Tortenex.CrmDesktop.Common.Interfaces.Core;

using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

using CommonServiceLocator;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Controls display of the key message sample grid on the call record. 
    /// </summary>
    internal class CallClmDetailsControlSection : CallControlSection
    {
        internal VMCallReport CallData
        {
            get { return this.ParentPage.DataContext as VMCallReport; }
        }

        protected override bool HasTortenexControl => true;

        protected override bool HideSectionMargin => true;

        /// <summary>
        /// Resolved from the service locator when the section is constructed, so a provider must be
        /// registered before any such section is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public CallClmDetailsControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        protected override Control GetTortenexControl()
        {
            var result = this._metadataProvider.GetDescribeObjectResult("call2_key_message__v");

            // Collapsing here hides the whole section, not only the grid, when the object metadata
            // is absent.
            if (result == null)
            {
                this.Visible = Visibility.Collapsed;
                return null;
            }

            var callVM = this.ParentPage.DataContext as VMCallReport;

            if (callVM.VMState == SeltaVo.Metadata.eObjectState.e_Display)
            {
                return new VCallCLMKeyMessage(callVM);
            }
            else
            {
                return new VCallCLMKeyMessageEdit(callVM);
            }
        }
    }
}
