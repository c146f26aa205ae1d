/*
 * Shows the supervising physician of a call. Outside edit mode, or while an asynchronous signature
 * request is pending, it is a text box with the display name of the account found by the stored
 * id. That text box stays empty when the id is blank or matches no account. In edit mode it is a
 * combo box that lists SupervisingAccounts and writes the chosen id back to the call. The label
 * and the combo box are shown only when IsSupervisingAccountRequired is true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using BooleanToVisibilityConverter = SeltaVo.View.Converter.BooleanToVisibilityConverter;
using SeltaVo.Metadata;

namespace SeltaVo.View.Call;

class CallSupervisingAccountPageField(DescribeFieldConfig descr) : TortenexPageField(descr)
{
    internal VMCallReport CallData => Parent.ParentPage.DataContext as VMCallReport;

    public override FrameworkElement CreateLabel()
    {
        var label = base.CreateLabel();
        label.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSupervisingAccountRequired"), Converter = new BooleanToVisibilityConverter()});
        return label;
    }

    internal override FrameworkElement? CreateControlInstance()
    {
        // read-only if not edit, as save as draft or pending signature request
        if (!CallData.IsEditMode() || CallData.HasPendingAsyncSignatureRequest)
        {
            var readOnlyControl = new TextBox { Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style, };
            if (!string.IsNullOrEmpty(CallData.Call.supervising_physician__v))
            {
                var account = MAccountAuthorization.GetAccountAuthorizationById(CallData.Call.supervising_physician__v);
                if (account != null)
                    readOnlyControl.Text = account.DisplayName;
            }    
            return readOnlyControl;
        }

        var supervisingAccountControl = new ComboBox
        {
            Style = Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle] as Style,
        };
        
        AutomationProperties.SetAutomationId(supervisingAccountControl, GetAutomationId());
        var supervisingAccountBinding = new Binding();
        supervisingAccountBinding.Path = new PropertyPath("SupervisingAccounts");
        supervisingAccountControl.SetBinding(ItemsControl.ItemsSourceProperty, supervisingAccountBinding);
        // The shared field binding is repointed to the call's supervising physician and made
        // two-way, so a selection updates the call record.
        PageFieldBinding.Path = new PropertyPath("Call.supervising_physician__v");
        PageFieldBinding.Mode = BindingMode.TwoWay;
        supervisingAccountControl.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
        // The selected value is the item's id, which is the form the call field stores, so the
        // bound id picks the matching list item.
        supervisingAccountControl.SelectedValuePath = "id";
        supervisingAccountControl.SetBinding(UIElement.VisibilityProperty, new Binding { Path = new PropertyPath("IsSupervisingAccountRequired"), Converter = new BooleanToVisibilityConverter() });
        // Whether a physician can be picked follows EnableSampleSelect.
        supervisingAccountControl.SetBinding(Control.IsEnabledProperty, new Binding { Path = new PropertyPath("EnableSampleSelect") });
        return supervisingAccountControl;
    }
}
