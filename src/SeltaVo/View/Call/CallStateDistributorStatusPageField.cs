/*
 * Builds the state distributor status field of a call page, pairing a VCallSampleStatus control
 * with its label. Both the control and the label are withheld when the page has no call view model
 * or the call is in child call mode.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call;

class CallStateDistributorStatusPageField(DescribeFieldConfig describeControl) : TortenexPageField(describeControl)
{
    /// <summary>
    /// Read from the parent page on every access; the as cast gives null when the page holds any
    /// other data context.
    /// </summary>
    internal VMCallReport DataContext => Parent.ParentPage.DataContext as VMCallReport;

    /// <summary>
    /// No control in child call mode or without a call view model.
    /// </summary>
    internal override FrameworkElement? CreateControlInstance()
    {
        if (DataContext == null || DataContext.IsChildCallMode)
            return null;

        var ctrl = new VCallSampleStatus();
        // The status value comes through the shared page field binding.
        ctrl.SetBinding(VCallSampleStatus.StatusProperty, PageFieldBinding);
        return ctrl;
    }

    public override FrameworkElement? CreateLabel()
    {
        if (DataContext == null || DataContext.IsChildCallMode)
            return null;

        var lbl = base.CreateLabel();
        // A null base label is passed through, and no visibility binding is attached.
        if(lbl == null)
            return null;

        // The label is visible only while the state distributor status is non-null.
        var visBinding = new Binding
        {
            Source = DataContext,
            Path = new PropertyPath(nameof(VMCallReport.StateDistributorStatus)),
            Converter = new NullToVisibilityConverter()
            
        };
        lbl.SetBinding(UIElement.VisibilityProperty, visBinding);
        return lbl;
    }
}
