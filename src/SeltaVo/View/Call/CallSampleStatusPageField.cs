/*
 * Shows the sample status of a call as a read-only VCallSampleStatus control, and only on person
 * calls; for any other call both the label and the control come back null. The bound path depends
 * on the call. It is the sample opt-in status when opt-in is configured and the call has one, the
 * receiver address's sample status in child call mode, and otherwise the field's own binding path.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Repository;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call;

class CallSampleStatusPageField : TortenexPageField
{
    internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

    public CallSampleStatusPageField(DescribeFieldConfig ctrl) : base(ctrl) { }

    public override FrameworkElement? CreateLabel()
    {
        if (!CallData.IsPersonCall()) return null;

        return base.CreateLabel();
    }

    internal override FrameworkElement? CreateControlInstance()
    {
        if (!CallData.IsPersonCall()) return null;

        var ctrl = new VCallSampleStatus();

        var binding = new Binding
        {
            Source = CallData,
            Path = GetStatusPath(),
            Converter = PageFieldBinding.Converter,
            Mode = BindingMode.OneWay
        };

        ctrl.SetBinding(VCallSampleStatus.StatusProperty, binding);

        return ctrl;
    }

    Microsoft.UI.Xaml.PropertyPath GetStatusPath()
    {
        if (RepoCallReports.IsSampleOptInConfigured() && CallData.HasZvodSampleOptIn)
        {
            return new PropertyPath(nameof(VMCallReport.SampleOptInStatus));
        }

        if (CallData.IsChildCallMode)
        {
            return new PropertyPath("ReceiverSampleAddr.sample_status__v");
        }

        return PageFieldBinding.Path;
    }
}
