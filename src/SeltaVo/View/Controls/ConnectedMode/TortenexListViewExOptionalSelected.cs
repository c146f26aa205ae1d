using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;
using SeltaVo.View.Controls.ConnectedMode;

namespace SeltaVo.View.Controls.ConnectedMode
{
    /// <summary>
    /// A custom version of ListViewEx to enable having the source indicate what items are are visuallably selected
    /// </summary>
    class TortenexListViewExOptionalSelected : TortenexListViewEx
    {
        public TortenexListViewExOptionalSelected()
        {
        }

        /// <summary>
        /// Set the item selected/not based on Initial State + Optional Selection 
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            // The base sets up the container first so the values below are not overwritten by it.
            base.PrepareContainerForItemOverride(element, item);

            var container = element as ListViewItem;
            if (container != null)
            {
                // Without an OptionalSelection every container keeps its default enabled state.
                if (OptionalSelection != null)
                {   
                    // A disabled container cannot be clicked, so the item cannot be selected by
                    // the user.
                    container.IsEnabled = OptionalSelection.CanItemBeSelected(item);
                }
                if (ItemInitialSelectedState != null)
                {
                    // A null answer leaves the container's selection as the base set it; true or
                    // false forces it.
                    var initialSetIfSelected = ItemInitialSelectedState.IsInitiallySelected(item);
                    if (initialSetIfSelected != null)
                    {
                        // Runs each time a container is prepared, including when a recycled
                        // container is reused while scrolling, so the preset state is applied
                        // again.
                        container.IsSelected = initialSetIfSelected.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Item will show as selected, BUT it is not the SelectedItem, so normal code can't tell that it is selected
        /// </summary>
        public ICanItemOptionalSelection OptionalSelection
        {
            get { return GetValue(OptionalSelectionProperty) as ICanItemOptionalSelection; }
            set { SetValue(OptionalSelectionProperty, value); }
        }
        /// <summary>
        /// Logic to determine if an item is (initially) visually selected. Item selection is still used 
        /// </summary>
        public IListViewItemInitiallySelectedState ItemInitialSelectedState
        {
            get { return GetValue(ItemInitialSelectedStateProperty) as IListViewItemInitiallySelectedState; }
            set { SetValue(ItemInitialSelectedStateProperty, value); }
        }

        public static readonly DependencyProperty OptionalSelectionProperty =
          DependencyProperty.Register("OptionalSelection", typeof(ICanItemOptionalSelection), typeof(TortenexListViewExOptionalSelected), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemInitialSelectedStateProperty =
          DependencyProperty.Register("ItemInitialSelectedState", typeof(IListViewItemInitiallySelectedState), typeof(TortenexListViewExOptionalSelected), new PropertyMetadata(null));

    }
}
