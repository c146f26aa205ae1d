/*
 * Lists every available detail group and keeps the view model's selected group ids in step with
 * the list selection. Activated wires the save and cancel commands to the view model. It then
 * rebuilds the items from AvailableGroups, with the ids already chosen shown as selected. After
 * that, the selection handler adds or removes ids as the user picks or unpicks items.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Shapes;
using System.Linq;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ProductRatings
{
    public class EditProductMetricsDetailGroupsViewBase : ViewBase<VMEditProductMetricsDetailGroups>
    {
    }

    public sealed partial class EditProductMetricsDetailGroupsView
    {
        public EditProductMetricsDetailGroupsView()
        {
            this.InitializeComponent();
        }

        protected override void Activated(System.Reactive.Disposables.CompositeDisposable disposable)
        {
            base.Activated(disposable);

            this.SaveCancel.PositiveCmd = this.ViewModel.PositiveCmd;
            this.SaveCancel.NegativeCmd = this.ViewModel.NegativeCmd;

            // Detaching before Clear stops the removal of old selected items from reaching the
            // handler and dropping ids from SelectedDetailGroupIds. Removing before adding also
            // avoids a second subscription when the view is activated again.
            this.DetailGroupListView.SelectionChanged -= this.DetailGroupListView_OnSelectionChanged;
            this.DetailGroupListView.Items.Clear();
            this.DetailGroupListView.SelectionChanged += this.DetailGroupListView_OnSelectionChanged;

            foreach (var availableGroup in this.ViewModel.AvailableGroups)
            {
                var containsGroup = this.ViewModel.SelectedDetailGroupIds.Contains(availableGroup.Id);
                // A group that is already chosen is disabled unless CanDeleteProductMetric is set,
                // so without that flag it can't be unpicked. Groups that are not chosen can always
                // be picked.
                var newItem = new Microsoft.UI.Xaml.Controls.ListViewItem()
                {
                    Content = availableGroup.Name,
                    Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["NoSelectedStateListViewItemStyle"],
                    Tag = availableGroup.Id,
                    IsSelected = containsGroup,
                    IsEnabled = !containsGroup || this.ViewModel.CanDeleteProductMetric
                };

                this.DetailGroupListView.Items.Add(newItem);
            }
        }

        /// <summary>
        /// Ids come from each item's Tag, and items whose Tag is not a string are skipped.
        /// </summary>
        private void DetailGroupListView_OnSelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            foreach (var addedGroupId in e.AddedItems.OfType<Microsoft.UI.Xaml.Controls.ListViewItem>().Select(x => x.Tag).OfType<string>())
            {
                this.ViewModel.SelectedDetailGroupIds.Add(addedGroupId);
            }

            foreach (var removedGroupId in e.RemovedItems.OfType<Microsoft.UI.Xaml.Controls.ListViewItem>().Select(x => x.Tag).OfType<string>())
            {
                this.ViewModel.SelectedDetailGroupIds.Remove(removedGroupId);
            }
        }
    }
}
