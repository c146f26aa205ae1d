/*
 * Builds the location field of a call report page, but only when the call's entity is a person
 * account and the call is not in child-call mode; otherwise both the control and its label are
 * null. In view mode it shows the first location's name as a hyperlink that opens that account
 * record. In any other state it shows a location picker button whose DataContext is the call's
 * business location wizard.
 */
using SeltaVo.Controller;
using SeltaVo.View.Controls.Call.TDDD;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel;
using Vml = SeltaVo.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;using Microsoft.UI.Xaml;using Microsoft.UI.Xaml.Controls;using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Call
{
    class CallLocationPageField : TortenexPageField
    {
        public CallLocationPageField(SeltaVo.View.Metadata.DescribeFieldConfig descr) : base(descr) { }

        /// <summary>
        /// Casts the parent page's DataContext and yields null for any other type, so every member
        /// below assumes the page is bound to a VMCallReport.
        /// </summary>
        internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

        internal override FrameworkElement CreateControlInstance()
        {
            // A null control means the field is not rendered. CreateLabel uses the same three
            // conditions, so the label and the control appear or disappear together.
            if (CallData.Entity == null
                || CallData.Entity.IsPersonAccount == false
                || CallData.IsChildCallMode == true)
                return null;

            if (CallData.VMState == Vml.eObjectState.VIEW)
            {
                // Only the first location is displayed. With zero locations the field is hidden,
                // and this check also keeps the Locations[0] accesses below in range.
                if (CallData.Locations.Count == 0)
                    return null;

                var locationButton = new HyperlinkButton()
                {
                    Style = Application.Current.Resources["HyperlinkButtonStyle3"] as Style
                };
                AutomationProperties.SetAutomationId(locationButton, GetAutomationId());

                locationButton.Content = CallData.Locations[0].DisplayName;

                Border locationBorder = new Border()
                {
                    Background = Application.Current.Resources["ColorC"] as SolidColorBrush,
                    Padding = (Thickness)Application.Current.Resources["TextControlThemePadding"],
                };

                // The parameter carries the first location's entity id, the object name
                // "account__v" and that entity's object type. The command is bound by name, so it
                // resolves against the DataContext the button inherits from the page.
                locationButton.CommandParameter = new TortenexOpenObjectCmdParam(CallData.Locations[0].Entity.id, "account__v", CallData.Locations[0].Entity.object_type__v);
                locationButton.SetBinding(HyperlinkButton.CommandProperty, new Binding { Path = new PropertyPath("OpenRefObjectCommand") });
                locationBorder.Child = locationButton;

                return locationBorder;
            }
            else
            {
                CallLocationButton locationBtn = new CallLocationButton();

                // The button works against the wizard, and the wizard's locations are initialized
                // again every time this control is built.
                locationBtn.DataContext = CallData.BusinessLocationWizard;
                CallData.BusinessLocationWizard.BusinessLocation.InitializeLocations();

                // A location that is already locked when the control is built disables the button
                // outright, with no binding.
                if (CallData.LocationLocked)
                {
                    locationBtn.IsEnabled = false;
                }
                else
                {
                    // Bind IsEnabled to inverse of VMCallReport.LocationLocked
                    locationBtn.SetBinding(Control.IsEnabledProperty, new Binding
                    {
                        Path = new PropertyPath("VMCallReport.LocationLocked"),
                        Converter = new BooleanNegationConverter()
                    });
                }

                return locationBtn;
            }
        }

        public override FrameworkElement CreateLabel()
        {
            // Uses the same conditions as CreateControlInstance, so no label is shown when there
            // is no control.
            if (CallData.Entity != null && CallData.Entity.IsPersonAccount == true
                && CallData.IsChildCallMode == false)
                return base.CreateLabel();

            return null;
        }
    }
}
