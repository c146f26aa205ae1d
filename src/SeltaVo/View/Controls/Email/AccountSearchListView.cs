/*
 * List view whose rows take their selected state one way from each item's Selected property, so
 * the item's value decides which rows appear selected.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace SeltaVo.View.Controls.Email
{
    class AccountSearchListView : TortenexListView
    {
        public AccountSearchListView() : base() { }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ListViewItem listViewItem = element as ListViewItem;


            // The source is the item itself rather than the container's DataContext. OneWay means
            // selection made in the list does not write back to Selected.
            Binding selectedBinding = new Binding();
            selectedBinding.Mode = BindingMode.OneWay;
            selectedBinding.Source = item;
            selectedBinding.Path = new PropertyPath("Selected");

            listViewItem.SetBinding(ListViewItem.IsSelectedProperty, selectedBinding);

        }
    }
}
