/*
 * Supplies the account field of a medical discussion. Read-only pages show the account name
 * through the base control, and edit pages get a combo box that lists Accounts and is bound
 * two-way to the discussion's account__v.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

using SeltaVo.Common;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.Call.MedicalDiscussion;

public class MedicalDiscussionAccountField : TortenexPageField
{
    public MedicalDiscussionAccountField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        if (VMField.ReadOnly)
        {
            PageFieldBinding.Path = new PropertyPath("CallDiscussion.Account.Name");
            return base.CreateControlInstance();
        }
        
        Binding ItemsBinding = new Binding
        {
            Mode = BindingMode.OneWay,
            Path = new PropertyPath("Accounts")
        };

        ComboBox AccountsComboBox = new ComboBox();
        AccountsComboBox.SetBinding(ItemsControl.ItemsSourceProperty, ItemsBinding);

        // SelectedValuePath is set, and the selected value is bound to the discussion's account.
        AccountsComboBox.SelectedValuePath = "CallDiscussion.account__v";
        // Each item's CallDiscussion.account__v is compared with the context's
        // CallDiscussion.account__v. Selecting an item writes its value back, and an existing
        // value preselects the item whose value matches.
        Binding SelectedBinding = new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = new PropertyPath("CallDiscussion.account__v")
        };
        AccountsComboBox.SetBinding(ComboBox.SelectedValueProperty, SelectedBinding);
        AccountsComboBox.ItemTemplate = Application.Current.Resources["CallDiscussionProductTemplate"] as DataTemplate;

        AccountsComboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

        return AccountsComboBox;
    }
}
