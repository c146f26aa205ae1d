/*
 * Shows the state distributor address only for person account calls; with no entity, another
 * account type or child call mode, both the label and the control are null. A new call shows a
 * link to its first location, which opens that account through the view model's open command; a
 * new call without locations shows nothing. An existing call shows a CallStateDistribButton bound
 * to the business location wizard. The button is visible when the address is allowed and is
 * disabled outright when the location is locked.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.View.Controls.Call.TDDD;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using BooleanToVisibilityConverter = SeltaVo.View.Converter.BooleanToVisibilityConverter;

namespace SeltaVo.View.Call;

class CallStateDistributorAddressPageField(DescribeFieldConfig descr) : TortenexPageField(descr)
{
    internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

    internal override FrameworkElement? CreateControlInstance()
    {
        if (CallData.Entity == null || !CallData.Entity.IsPersonAccount || CallData.IsChildCallMode)
            return null;

        CallStateDistribButton commandBar;
        if (CallData.VMState == eObjectState.New)
        {
            if (CallData.Locations.Count == 0)
                return null;

            var button = new HyperlinkButton { Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style };
            AutomationProperties.SetAutomationId(button, GetAutomationId());
            button.Content = CallData.Locations[0].DisplayName;
            var border = new Border { Background = Application.Current.Resources["ColorC"] as SolidColorBrush, Padding = (Thickness)Application.Current.Resources["TextControlThemePadding"] };
            // The parameter carries the first location's account id, the account__v object name
            // and its object type.
            button.CommandParameter = new TortenexOpenObjectCmdParam(CallData.Locations[0].Entity!.id!, "account__v", CallData.Locations[0].Entity!.object_type__v);
            // No Source is set, so the command is resolved from the button's data context.
            button.SetBinding(ButtonBase.CommandProperty, new Binding { Path = new PropertyPath(nameof(VMCallReport.OpenRefObjectCommand)) });
            border.Child = button;
            return border;
        }
        
        // Because the data context is the wizard, the visibility and enabled paths start with a
        // VMCallReport segment read from it.
        commandBar = new CallStateDistribButton { DataContext = CallData.BusinessLocationWizard };
        commandBar.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath(nameof(VMCallReport) + "." + nameof(VMCallReport.IsStateDistribAddrAllowed)) });
        // A locked location disables the button for good; otherwise its enabled state follows
        // IsStateDistribAddrEnabled.
        if (CallData.LocationLocked)
        {
            commandBar.IsEnabled = false;
            return commandBar;
        }
        commandBar.SetBinding(Control.IsEnabledProperty, new Binding { Path = new PropertyPath(nameof(VMCallReport) + "." + nameof(VMCallReport.IsStateDistribAddrEnabled)) });

        return commandBar;
    }

    public override FrameworkElement? CreateLabel()
    {
        if (CallData.Entity != null && CallData.Entity.IsPersonAccount && !CallData.IsChildCallMode)
        {
            var label = base.CreateLabel();
            // The label's visibility follows IsStateDistribAddrAllowed through a boolean
            // converter.
            label.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath(nameof(VMCallReport.IsStateDistribAddrAllowed)), Converter = new BooleanToVisibilityConverter() });
            return label;
        }

        return null;
    }
}
