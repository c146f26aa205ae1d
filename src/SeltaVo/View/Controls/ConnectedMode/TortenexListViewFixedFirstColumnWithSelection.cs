/*
 * A list view that keeps each row's visual state in step with selection and pointer hover through
 * two callbacks: LeftHandSideAttributes, assigned from outside, and RightHandSideAttributes, which
 * defaults to this class's own SetRightHandSideAttributes. A selection change passes each added or
 * removed item to both callbacks, with the inside mode for selected items and the outside mode for
 * deselected ones. Hovering over a row passes its content to the left callback only. Pointer
 * handlers are attached to row containers as they are prepared, tracked in a list, and detached on
 * Unloaded. Helper methods test and change selection by item while respecting SelectionMode.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Input;


namespace SeltaVo.View.Controls.ConnectedMode
{
    public class TortenexListViewFixedFirstColumnWithSelection : TortenexListViewEx, ILeftAndRightContentAttributes
    {
        /// <summary>
        /// The callbacks receive these strings as a mode, and SetRightHandSideAttributes compares
        /// against them, so callers must pass exactly these values.
        /// </summary>
        public const string pointerInsideCtrl = "pointerInsiderCtrl";
        public const string pointerOutsideCtrl = "pointerOutsideCtrl";

        /// <summary>
        /// Containers that already have pointer handlers; this stops a container that is prepared
        /// again from being subscribed twice.
        /// </summary>
        private List<ListViewItem> _subscribed = new List<ListViewItem>();

        public TortenexListViewFixedFirstColumnWithSelection()
        {
            // The as cast leaves Style null if the resource is not a Style.
            Style = Application.Current.Resources["SunriseRelatedListView"] as Style;

            SelectionChanged += this.CtlSelectionChanged;
            Unloaded += this.CtlUnloaded;

            ListViewCtrl = this;
            // The default right-side callback is this instance's method; assigning the property
            // replaces it.
            RightHandSideAttributes = SetRightHandSideAttributes;
        }

        private void CtlUnloaded(object sender, RoutedEventArgs e)
        {
            this.SelectionChanged -= this.CtlSelectionChanged;
            Unloaded -= this.CtlUnloaded;
            // Unsubscribe all subscribed containers
            foreach (ListViewItem lvi in _subscribed)
            {
                lvi.PointerEntered -= this.Lvi_PointerEntered;
                lvi.PointerExited -= this.Lvi_PointerExited;
            }
            _subscribed.Clear();
        }

        /// <summary>
        /// Added items are handled before removed ones, so when one item replaces another, the new
        /// row is updated first and the old row afterwards.
        /// </summary>
        protected virtual void CtlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var item in e.AddedItems)
            {
                SetAttributesBecauseOfSelection(item, true);
            }

            foreach (var item in e.RemovedItems)
            {
                SetAttributesBecauseOfSelection(item, false);
            }
        }

        /// <summary>
        /// Either callback may be null and is then skipped.
        /// </summary>
        protected virtual void SetAttributesBecauseOfSelection(object item, bool isItemSelected)
        {
            if (item == null)
            {
                return;
            }

            string mode = isItemSelected ? pointerInsideCtrl : pointerOutsideCtrl;

            LeftHandSideAttributes?.Invoke(item, mode);

            RightHandSideAttributes?.Invoke(item, mode);
        }

        /// <summary>
        /// Sets the values of various properties for the specified child element of the ListViewBase.
        /// Also subscribes to pointer-over events
        /// </summary>
        /// <param name="element">The element to prepare</param>
        /// <param name="item">The model item that the element will represent</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var lvi = element as ListViewItem;
            // The Contains check lets a recycled container that is prepared for another item keep
            // its single pair of handlers.
            if (lvi != null && !_subscribed.Contains(lvi))
            {
                _subscribed.Add(lvi);
                // Removing the handlers before adding them keeps at most one subscription per
                // handler.
                lvi.PointerEntered -= this.Lvi_PointerEntered;
                lvi.PointerExited -= this.Lvi_PointerExited;

                lvi.PointerEntered += this.Lvi_PointerEntered;
                lvi.PointerExited += this.Lvi_PointerExited;
            }
        }

        /// <summary>
        /// Action called when PointerEntered event gets triggered.
        /// This gets subscribed to PointerEntered for each ListViewItem separately.
        /// </summary>
        /// <param name="sender">The ListViewItem</param>
        /// <param name="e">The pointer event</param>
        protected virtual void Lvi_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Only the left-hand callback reacts to hover here. Content is checked because a
            // container may not yet hold an item.
            var lvi = sender as ListViewItem;
            if (lvi != null && lvi.Content != null)
            {
                LeftHandSideAttributes?.Invoke(lvi.Content, pointerInsideCtrl);
            }
        }

        /// <summary>
        /// Action called when PointerExited event gets triggered.
        /// This gets subscribed to PointerExited for each ListViewItem separately.
        /// </summary>
        /// <param name="sender">The ListViewItem</param>
        /// <param name="e">The pointer event</param>
        protected virtual void Lvi_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var lvi = sender as ListViewItem;
            if (lvi != null && lvi.Content != null)
            {
                LeftHandSideAttributes?.Invoke(lvi.Content, pointerOutsideCtrl);
            }
        }

        /// <summary>
        /// Maps the mode and the row's IsSelected to a visual state: outside+selected→Selected,
        /// outside→Normal, inside+selected→PointerOverSelected, inside→PointerOver. Any other mode
        /// string changes nothing. An item with no realized container, where ContainerFromItem
        /// returns null, is skipped.
        /// </summary>
        public virtual void SetRightHandSideAttributes(object item, string mode)
        {
            if (item == null)
            {
                return;
            }

            ListViewItem lvi = this.ContainerFromItem(item) as ListViewItem;
            if (lvi == null)
            {
                return;
            }

            Control rowContainer = lvi;
            if (rowContainer == null)
            {
                return;
            }

            if (mode == pointerOutsideCtrl)
            {
                if (lvi.IsSelected)
                {
                    VisualStateManager.GoToState(rowContainer, "Selected", true);
                }
                else
                {
                    VisualStateManager.GoToState(rowContainer, "Normal", true);
                }
            }
            else if (mode == pointerInsideCtrl)
            {
                if (lvi.IsSelected)
                {
                    VisualStateManager.GoToState(rowContainer, "PointerOverSelected", true);
                }
                else
                {
                    VisualStateManager.GoToState(rowContainer, "PointerOver", true);
                }
            }
        }

        /// <summary>
        /// Set once in the constructor to this instance.
        /// </summary>
        public ListView ListViewCtrl { get; }
        public Action<object, string> RightHandSideAttributes { get; set; }

        public Action<object, string> LeftHandSideAttributes { get; set; }

        /// <summary>
        /// Returns false for a null item or when selection is off.
        /// </summary>
        public virtual bool IsSelectedItem(object item)
        {
            if (SelectionMode == ListViewSelectionMode.None
                || item == null)
            {
                return false;
            }

            // In Single mode only SelectedItem is compared; Multiple and Extended modes also
            // check SelectedItems.
            if (item == SelectedItem)
            {
                return true;
            }

            if ((SelectionMode == ListViewSelectionMode.Multiple
                || SelectionMode == ListViewSelectionMode.Extended)
                && SelectedItems != null
                && SelectedItems.Contains(item))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing for a null item or when selection is off; changing the selection this way
        /// raises SelectionChanged, which runs CtlSelectionChanged.
        /// </summary>
        public virtual void AddRemoveSelectedItem(object item, bool toAdd)
        {
            if (item == null || SelectionMode == ListViewSelectionMode.None)
            {
                return;
            }

            if (SelectionMode == ListViewSelectionMode.Single)
            {
                // Removing an item in Single mode clears the whole selection, even if another item
                // was the one selected.
                SelectedItem = toAdd ? item : null;
                return;
            }
            else if (SelectionMode == ListViewSelectionMode.Multiple
                || SelectionMode == ListViewSelectionMode.Extended)
            {
                // The exists check keeps SelectedItems free of duplicates and skips removing an
                // item that isn't there.
                var exists = SelectedItems.Contains(item);
                if (toAdd)
                {
                    if (!exists)
                    {
                        SelectedItems.Add(item);
                    }
                }
                else
                {
                    if (exists)
                    {
                        SelectedItems.Remove(item);
                    }
                }
            }
        }
    }
}
