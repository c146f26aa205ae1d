/*
 * Adds a call-report section that lists medical inquiry fulfillments. When no metadata describes
 * medical_inquiry_fulfillment__v, the section is collapsed and supplies no control. Otherwise the
 * section places one VCallMIFFControl for each VMMIFFs entry of the parent page's VMCallReport in
 * a single ItemsControl.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Metadata.SeltaVo.Metadata;

using SeltaVo.View.Controls.Call;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using SQLite;

namespace SeltaVo.View.Call.MedicalInquiryFulfillment;

public class CallMedicalInquiryControlSection : CallControlSection
{
    /// <summary>
    /// Null when the parent page is missing or its DataContext isn't a VMCallReport.
    /// </summary>
    private VMCallReport CallData { get { return ParentPage?.DataContext as VMCallReport;}}
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    
    private ItemsControl _itemsControl = new ItemsControl();

    public CallMedicalInquiryControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
    {
    }

    protected override bool HasTortenexControl => true;
    
    public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null,
        bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.SubheadingBoldSecondary)
    {
        // The caller's margin is ignored, and the toggle section is always built with zero margin.
        return base.BuildToggleSection(new Thickness(0), dataContext, showBorders, headerTypographyKey);
    }

    protected override Control GetTortenexControl()
    {
        var describeMIFF = _metadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment__v");
        if (describeMIFF == null)
        {
            Visible = Visibility.Collapsed;
            return null;
        }

        return BuildSectionControls();
    }

    private Control BuildSectionControls()
    {
        _metadataProvider.GetDescribeObjectResult("medical_inquiry_fulfillment_response__v");
        foreach (var mIFF in CallData.VMMIFFs)
        {
            // Inserting at index 0 reverses the order, so VMMIFFs a, b, c appear as c, b, a.
            _itemsControl.Items.Insert(0, new VCallMIFFControl(mIFF));
        }

        return _itemsControl;
    }
}
