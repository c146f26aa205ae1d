/*
 * Builds a page field's label and status control from the page's call report, showing both only
 * for person calls and binding the control's status to a path chosen by call mode.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Localization;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Call
{
    /// <summary>
    /// Shows the controlled-substance license status only on calls to a person; for any other call
    /// both the label and the control are omitted.
    /// </summary>
    internal class CallDEAStatusPageField : TortenexPageField
    {
        public CallDEAStatusPageField(DescribeFieldConfig ctrl) : base(ctrl)
        {
        }

        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

        public override FrameworkElement CreateLabel()
        {
            return CallData.IsPersonCall() ? base.CreateLabel() : null;
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (!CallData.IsPersonCall())
            {
                return null;
            }

            FrameworkElement statusControl = new VCallSampleStatus();
            // In child call mode the binding reads dea_status__v from ChildCallModeAddress instead
            // of the field's own path, keeping the field's converter; when the path cannot
            // resolve, the control shows StatusState.Invalid.
            Binding bind = new Binding()
            {
                Source = CallData,
                Path = CallData.IsChildCallMode ? 
                    new PropertyPath($"{nameof(VMCallReport.ChildCallModeAddress)}.dea_status__v") : 
                    new PropertyPath(PageFieldBinding.Path.Path),
                Converter = PageFieldBinding.Converter,
                FallbackValue = StatusState.Invalid,
                Mode = BindingMode.OneWay
            };

            // One-way, so changes on the call report update the control but the control never
            // writes back.
            statusControl.SetBinding(VCallSampleStatus.StatusProperty, bind);
            return statusControl;
        }
    }
}
