/*
 * Builds the product tactic field: read-only shows ProductTactic.Name through the base control,
 * while editable uses a combo box of ProductTactics whose selected id is bound to
 * Model.product_tactic__v, with no selection handler of its own.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Common;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.CallDiscussion
{
    class CallDiscussionPTPageField : TortenexPageField
    {
        public CallDiscussionPTPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                PageFieldBinding.Path = new PropertyPath("ProductTactic.Name");
                return base.CreateControlInstance();
            }

            PageFieldBinding.Path = new PropertyPath("Model.product_tactic__v");
            Binding productTacticBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("ProductTactics") };
            var box = new ComboBox();
            box.SetBinding(ComboBox.ItemsSourceProperty, productTacticBinding);
            box.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // Selection matches each tactic's id against Model.product_tactic__v.
            box.SelectedValuePath = "id";
            box.ItemTemplate = Application.Current.Resources["CallDiscussionPTTemplate"] as DataTemplate;
            box.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            return box;
        }
    }
}
