/*
 * Adds row selection and hover styling to the alternating-colour list, driven by the first
 * ancestor that implements ILeftAndRightContentAttributes and whose ListViewCtrl allows selection.
 * Tapping a row toggles its item in that ancestor's selection. Pointer enter and exit restyle the
 * row and are forwarded to the ancestor's RightHandSideAttributes, and a new data context restyles
 * the row to its resting look. Each ContentPresenter container is subscribed once, and the
 * ancestor also receives LeftHandSideAttributes. When the ancestor's list view unloads, every
 * recorded handler is removed.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using System.Collections.Generic;
using System;
using Windows.Foundation;
using SeltaVo.View.Controls.ConnectedMode;
using Tortenex.CrmDesktop.Views.Features;

namespace SeltaVo.View.Controls
{
    public class TortenexAlternatingColorItemsControlEx : TortenexAlternatingColorItemsControl
    {
        public TortenexAlternatingColorItemsControlEx() : base() { }

        /// <summary>
        /// Set on the first lookup even when no ancestor qualifies, so the search never repeats for
        /// this control.
        /// </summary>
        private bool _alreadyFetch = false;
        /// <summary>
        /// Containers that already have handlers attached; this stops double subscription when a
        /// container is prepared again, and it is the list that unloading walks to detach them.
        /// </summary>
        private List<ContentPresenter> _subscribed = new List<ContentPresenter>();
        private ILeftAndRightContentAttributes _lrAttributes = null;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            SetEventsHandling(element, item);
        }

        private void SetEventsHandling(DependencyObject element, object item)
        {
            ContentPresenter ctrl = element as ContentPresenter;
            // The ancestor lookup runs even for containers that are not ContentPresenters. Without
            // a qualifying ancestor, rows get only the base alternating colours.
            if (FetchContentAttributes() == null) return;
            if (ctrl == null) return;

            if (!_subscribed.Contains(ctrl))
            {
                _subscribed.Add(ctrl);
                // Removing the handlers first keeps each one attached at most once.
                ctrl.Tapped -= LeftFrameworkElement_Tapped;
                ctrl.DataContextChanged -= LeftFramework_DataContextChanged;
                ctrl.PointerEntered -= LeftFrameworkElement_PointerEntered;
                ctrl.PointerExited -= LeftFrameworkElement_PointerExited;

                ctrl.Tapped += LeftFrameworkElement_Tapped;
                ctrl.DataContextChanged += LeftFramework_DataContextChanged;
                ctrl.PointerEntered += LeftFrameworkElement_PointerEntered;
                ctrl.PointerExited += LeftFrameworkElement_PointerExited;
            }
        }

        private void LeftFrameworkElement_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (_lrAttributes != null)
            {
                if (sender is ContentPresenter ctrl)
                {
                    if (ctrl.Content != null)
                    {
                        // Toggles the selection: a selected item is passed false to remove it, and
                        // any other item is passed true to add it.
                        bool isSelected = !_lrAttributes.IsSelectedItem(ctrl.Content);
                        _lrAttributes.AddRemoveSelectedItem(ctrl.Content, isSelected);
                    }
                }
            }
        }

        private void LeftFramework_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            if (_lrAttributes == null) return;
            // Resets the row to the resting colours of the item it now holds.
            LeftHandSideAttributes(args?.NewValue, "pointerOutsideCtrl");
        }

        private void LeftFrameworkElement_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (_lrAttributes != null)
            {
                if (sender is ContentPresenter ctrl)
                {
                    LeftHandSideAttributes(ctrl.Content, "pointerOutsideCtrl");
                    _lrAttributes.RightHandSideAttributes?.Invoke(ctrl.Content, "pointerOutsideCtrl");
                }
            }
        }

        private void LeftFrameworkElement_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            if (_lrAttributes != null)
            {
                if (sender is ContentPresenter ctrl)
                {
                    LeftHandSideAttributes(ctrl.Content, "pointerInsiderCtrl");
                    _lrAttributes.RightHandSideAttributes?.Invoke(ctrl.Content, "pointerInsiderCtrl");
                }
            }
        }

        /// <summary>
        /// Styles the row holding the item. "pointerOutsideCtrl" gives the resting look: a dark
        /// blue background with white text when selected, otherwise transparent with black text.
        /// "pointerInsiderCtrl" gives the hover look: selected rows drop to 0.75 opacity, and
        /// unselected rows get the Pointover_Blue background. Any other mode string changes
        /// nothing.
        /// </summary>
        public void LeftHandSideAttributes(object item, string mode)
        {
            if (item == null || _lrAttributes == null) return;
            // An item with no realized container is ignored.
            if (!(this.ContainerFromItem(item) is ContentPresenter ctrl)) return;

            // Rows whose presenter has no visual child yet are skipped.
            if (VisualTreeHelper.GetChildrenCount(ctrl) == 0) return;
            var content = VisualTreeHelper.GetChild(ctrl, 0); ;
            if (!(content is UIElement ui)) return;
            // Only a Panel as first child can take the background. Opacity is set on that child,
            // while Foreground is set on the presenter.
            if (!(content is Panel ctrlPanel)) return;

            var isSelected = _lrAttributes.IsSelectedItem(item);

            if (mode == "pointerOutsideCtrl")
            {
                if (isSelected)
                {
                    ui.Opacity = 1;
                    ctrlPanel.Background = Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush;
                    ctrl.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    ui.Opacity = 1;
                    ctrlPanel.Background = new SolidColorBrush(Colors.Transparent);
                    ctrl.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            else if (mode == "pointerInsiderCtrl")
            {
                if (isSelected)
                {
                    ui.Opacity = .75;
                    ctrlPanel.Background = Application.Current.Resources["TortenexDarkBlue"] as SolidColorBrush;
                    ctrl.Foreground = new SolidColorBrush(Colors.White);
                }
                else
                {
                    ui.Opacity = 1;
                    ctrlPanel.Background = Application.Current.Resources["Pointover_Blue"] as SolidColorBrush;
                    ctrl.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
        }

        private ILeftAndRightContentAttributes FetchContentAttributes()
        {
            if (!_alreadyFetch)
            {
                _alreadyFetch = true;

                // The first ancestor implementing the interface is taken; a null sequence leaves
                // nothing to use.
                var attributes = this.GetAncestors()?.FirstOrDefault(x => x is ILeftAndRightContentAttributes) as ILeftAndRightContentAttributes;
                if (attributes?.ListViewCtrl != null && attributes.ListViewCtrl.SelectionMode != ListViewSelectionMode.None)
                {
                    _lrAttributes = attributes;
                    _lrAttributes.LeftHandSideAttributes = LeftHandSideAttributes;
                    // Unloading of this list view is the only point where the row handlers are
                    // detached.
                    _lrAttributes.ListViewCtrl.Unloaded += ListViewCtrl_Unloaded;
                }
            }

            return _lrAttributes;
        }

        private void ListViewCtrl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means this cleanup runs once per subscription.
            _lrAttributes.ListViewCtrl.Unloaded -= ListViewCtrl_Unloaded;

            foreach (var c in _subscribed)
            {
                c.Tapped -= LeftFrameworkElement_Tapped;
                c.DataContextChanged -= LeftFramework_DataContextChanged;
                c.PointerEntered -= LeftFrameworkElement_PointerEntered;
                c.PointerExited -= LeftFrameworkElement_PointerExited;
            }

            // Clearing the list lets containers prepared later be subscribed again.
            _subscribed.Clear();
        }
    }
}
