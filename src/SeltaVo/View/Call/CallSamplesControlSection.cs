/*
 * Supplies the samples control for a call page section, or null to leave it out. Nothing is shown
 * when call2_sample__v has no describe result. A new call gets the control only if at least one of
 * its six sample and promotion collections has items. An existing or planned call gets it only
 * when call2_sample__v is creatable. Cleaning up the section also cleans up the view model's
 * sampling state.
 */
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call;

public class CallSamplesControlSection : CallControlSection
{
    internal CallSamplesControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section) { }

    protected override bool HasTortenexControl => true;

    protected override FrameworkElement? GetTortenexControl()
    {
        var md = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        var samplesDec = md.GetDescribeObjectResult("call2_sample__v");
        if (samplesDec == null)
            return null;
        var viewModel = ParentPage.DataContext as VMCallReport;
        if (viewModel.VMState == eObjectState.New)
        {
            if (viewModel.CallBRCSamples.Count == 0 && viewModel.CallSamples.Count == 0 && viewModel.CallAltSamples.Count == 0 && viewModel.CallHVPromotions.Count == 0 && viewModel.CallPromotions.Count == 0 && viewModel.CallOtherSamples.Count == 0)
                return null;
            return new VCallSample(viewModel);
        }
        if (viewModel != null && (viewModel.VMState == eObjectState.Existing || viewModel.IsPlannedCall) && !samplesDec.Creatable)
            return null;
        return new VCallSample(viewModel);
    }


    public override void CleanUp()
    {
        base.CleanUp();
        var viewModel = ParentPage.DataContext as VMCallReport;
        // The null-conditional calls make this a no-op when the data context is not a VMCallReport
        // or has no sampling view model.
        viewModel?.VMCallSampling?.Cleanup();
    }
}
