/*
 * Renders a call field as a CDS status indicator with its label, for person calls only. The label
 * and the status control both bind their visibility to ShowCdsIndicator on the call report taken
 * from the parent page's data context. The control binds its status to either the child-call
 * address or the field's own binding path.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// This is a subclass of TortenexPageField that supports showing CDS status.
    /// </summary>
    internal class CallCdsStatusPageField : TortenexPageField
    {
        /// <summary>
        /// Read again on each access from the parent page's data context; it is null when that
        /// context is not a call report, and then both builders return null.
        /// </summary>
        internal VMCallReport CallData
        {
            get { return this.Parent.ParentPage.DataContext as VMCallReport; }
        }

        public CallCdsStatusPageField(DescribeFieldConfig ctrl)
            : base(ctrl)
        {
        }

        public override FrameworkElement CreateLabel()
        {
            // Only person calls show the CDS label and indicator; null hides them entirely.
            if (this.CallData == null || !this.CallData.IsPersonCall())
            {
                return null;
            }
            FrameworkElement label = base.CreateLabel();
            // Visibility follows ShowCdsIndicator on the call report.
            Binding showCdsBinding = new Binding
            {
                Source = this.CallData,
                Path = new PropertyPath("ShowCdsIndicator")
            };
            label.SetBinding(UIElement.VisibilityProperty, showCdsBinding);
            return label;
        }

        internal override FrameworkElement CreateControlInstance()
        {
            // Only used for call review / detail modes.
            if (this.CallData == null || !this.CallData.IsPersonCall())
            {
                return null;
            }

            VCallSampleStatus ctrl = new VCallSampleStatus();
            // In child call mode the status comes from the child-call address's cds_status__v;
            // otherwise the field's own path and converter are reused. Pending is shown when the
            // binding yields no value.
            Binding statusBinding = new Binding()
            {
                Source = this.CallData,
                Path = this.CallData.IsChildCallMode
                    ? new PropertyPath("ChildCallModeAddress.cds_status__v")
                    : new PropertyPath(this.PageFieldBinding.Path.Path),
                Converter = this.PageFieldBinding.Converter,
                FallbackValue = Tortenex.CrmDesktop.Common.Features.StatusState.Pending,
            };
            ctrl.SetBinding(VCallSampleStatus.StatusProperty, statusBinding);

            Binding visibilityBinding = new Binding()
            {
                Source = this.CallData,
                Path = new PropertyPath("ShowCdsIndicator"),
            };
            ctrl.SetBinding(UIElement.VisibilityProperty, visibilityBinding);

            return ctrl;
        }
    }
}
