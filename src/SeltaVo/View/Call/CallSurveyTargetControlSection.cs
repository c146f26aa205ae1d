/*
 * Supplies the survey target editor for a call page. A presence check on the page state and the
 * survey metadata decides whether the section has a control at all. The control itself is a
 * VCallSurveyTargetsEdit built over the page's call view model. The builder repeats the page
 * checks but not the metadata checks.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using SeltaVo.Common;
using SeltaVo.Resources;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call;

public class CallSurveyTargetControlSection(TortenexPage parentPage, DescribeSectionConfig section) : CallControlSection(parentPage, section)
{
    /// <summary>
    /// Needs an editable page with a call view model and describe results for both survey_target__v
    /// and survey__v.
    /// </summary>
    protected override bool HasTortenexControl
    {
        get
        {
            if (ParentPage.ViewMode || ParentPage.DataContext is not VMCallReport)
                return false;

            // The provider is resolved from the service locator on every read of this property.
            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            var describeSurveyTarget = metadataProvider.GetDescribeObjectResult("survey_target__v"); 
            if (describeSurveyTarget == null)
                return false;
            // The survey describe result is looked up only after the survey target result has been
            // found.
            var describeSurvey = metadataProvider.GetDescribeObjectResult("survey__v"); 
            if (describeSurvey == null)
                return false;

            return true;
        }
    }

    protected override FrameworkElement? GetTortenexControl()
    {
        var vPage = ParentPage;
        // View mode or another data context yields no control.
        var vm = vPage is { ViewMode: false } ? vPage.DataContext as VMCallReport : null;

        return vm == null ? null : new VCallSurveyTargetsEdit(vm);
    }
}
