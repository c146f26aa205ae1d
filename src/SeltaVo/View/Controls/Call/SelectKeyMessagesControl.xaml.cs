/*
 * Keeps each VMKeyMessage's Selected flag and the list view's multi-selection in step in both
 * directions. On load, the list's selection is rebuilt from the flags. After that, each selection
 * change writes back to the flags of the items added or removed.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class SelectKeyMessagesControl : UserControl
    {
        public SelectKeyMessagesControl()
        {
            this.InitializeComponent();
        }

        private void SelectKeyMessageListView_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The handler is detached while the selection is rebuilt. Otherwise the Clear would
            // fire SelectionChanged and set every item's Selected to false before the flags are
            // read, losing the stored selection.
            KeyMessagesListView.SelectionChanged -= KeyMessagesListView_SelectionChanged;
            KeyMessagesListView.SelectedItems.Clear();
            foreach (var item in KeyMessagesListView.Items)
            {
                if ((item as VMKeyMessage).Selected)
                    KeyMessagesListView.SelectedItems.Add(item);
            }
            KeyMessagesListView.SelectionChanged += KeyMessagesListView_SelectionChanged;
        }

        private void KeyMessagesListView_SelectionChanged(object sender, Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs e)
        {
            // Remove all the items selections.
            if (e.RemovedItems != null)
            {
                foreach (var item in e.RemovedItems)
                {
                    (item as VMKeyMessage).Selected = false;
                }
            }

            // Add all the items selections.
            if (e.AddedItems != null)
            {
                foreach (var item in e.AddedItems)
                {
                    (item as VMKeyMessage).Selected = true;
                }
            }
        }
    }
}
