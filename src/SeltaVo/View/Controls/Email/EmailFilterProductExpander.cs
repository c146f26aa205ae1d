/*
 * Builds a product filter as an expander of checkboxes, one per product, in two groups split by a
 * separator line. A product that was pre-selected is shown and checked. Other products are shown
 * only when they are in the favorites list. The Checked and Unchecked handlers keep _selected in
 * step with the boxes and run the supplied callback on each real change. ClearSelections unchecks
 * everything and runs the callback only once.
 */
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Utils;
using Tortenex.CrmDesktop.Common.Features;
using CheckBox = Microsoft.UI.Xaml.Controls.CheckBox;

namespace SeltaVo.View.Controls.Email
{
    public class EmailFilterProductExpander : IEmailPageFilterExpander
    {
        /// <summary>
        /// The products currently checked. This list is what GetEmailTemplateFilter returns.
        /// </summary>
        List<ProductAndItsGroup> _selected = new List<ProductAndItsGroup>();
        List<ProductAndItsGroup> _preSelectedProducts;
        List<ProductAndItsGroup> _favorites;
        List<ProductAndItsGroup> _choices;
        List<ProductAndItsGroup> _choices2;
        /// <summary>
        /// Every checkbox built, visible or collapsed. LoadEvents, UnloadEvents, ClearSelections
        /// and IsFilterItemSelected all loop over this list.
        /// </summary>
        List<CheckBox> _checkBoxes = new List<CheckBox>();
        string _title;
        Action _action;
        Expander _expander;
        /// <summary>
        /// _action is stored before the build, and BuildCheckBox attaches its handlers before
        /// setting IsChecked. This means that checking pre-selected boxes during construction can
        /// already add them to _selected and run the callback.
        /// </summary>
        public EmailFilterProductExpander(string title,IEnumerable<ProductAndItsGroup> choices, IEnumerable<ProductAndItsGroup> choices2,IEnumerable<ProductAndItsGroup> favorites, IEnumerable<ProductAndItsGroup> preSelectedProducts,Action actionForSelectionChanged)
        {
            _choices = choices == null? new List<ProductAndItsGroup>():choices.ToList();
            _choices2 = choices2 == null? new List<ProductAndItsGroup>():choices2.ToList();
            _favorites = favorites == null? new List<ProductAndItsGroup>():favorites.ToList();
            _preSelectedProducts = preSelectedProducts == null ? new List<ProductAndItsGroup>() : preSelectedProducts.ToList();
            _action = actionForSelectionChanged;
            _title = title ?? string.Empty;
            BuldExpanderWithCheckboxes();
        }
        public Expander GetEmailFilterExpander { get { return _expander; } }
        public object GetEmailTemplateFilter {
            get { return GetSelectedProductFilters; }
        }
        public List<ProductAndItsGroup> GetSelectedProductFilters { get { return _selected ?? new List<ProductAndItsGroup>(); } }
        public void LoadEvents()
        {
            // _expander is assigned in the constructor, so it is not null here.
            _expander.LoadEvents();
            foreach (CheckBox cb in _checkBoxes)
            {
                cb.Checked += cb_Checked;
                cb.Unchecked += cb_Unchecked;
            }
        }
        public void UnloadEvents()
        {
            _expander.UnloadEvents();
            foreach (CheckBox cb in _checkBoxes)
            {
                cb.Checked -= cb_Checked;
                cb.Unchecked -= cb_Unchecked;
            }
        }
        private string TitleWithSelectedCount {
            get {
                return _title;
            }
        }
        public bool IsFilterItemSelected
        { 
            // Counts checked boxes even when they are collapsed; an indeterminate (null) state
            // counts as unchecked.
            get { return _checkBoxes?.Any(x => x.IsChecked ?? false) == true; }
        }
        private void BuldExpanderWithCheckboxes()
        {
            StackPanel panel = new StackPanel();
            FrameworkElement lastCheckbox = null;
            // NeedToCheckVisibility returns true, so products that are neither pre-selected nor
            // favorites start collapsed.
            var checkVisibility = NeedToCheckVisibility(_choices);
            bool isPrincipalProductCheckBoxVisible = false;
            foreach (ProductAndItsGroup item in _choices)
            {
                CheckBox checkbox = BuildCheckBox(item, checkVisibility);
                panel.Children.Add(checkbox);
                lastCheckbox = checkbox;
                // Only the first group is tracked. The separator is drawn only if at least one
                // first-group box is visible, so it never sits on top of an all-collapsed group.
                if(checkbox.Visibility == Visibility.Visible)
                {
                    isPrincipalProductCheckBoxVisible = true;
                }
            }
            if(_choices2.Count > 0 & isPrincipalProductCheckBoxVisible)
            {
                FrameworkElement sep = DrawSeperator(Application.Current.Resources["LineGrey"] as Microsoft.UI.Xaml.Media.SolidColorBrush);
                panel.Children.Add(sep);
            }
            checkVisibility = NeedToCheckVisibility(_choices2);
            // Creates the second group
            foreach (ProductAndItsGroup item in _choices2)
            {
                CheckBox checkbox = BuildCheckBox(item, checkVisibility);
                panel.Children.Add(checkbox);
                lastCheckbox = checkbox;
            }            
            // The last box, from either group, gets 8 more bottom margin, so 5 becomes 13 and
            // leaves room below the list.
            if (lastCheckbox != null)
            {
                var margin = lastCheckbox.Margin;
                lastCheckbox.Margin = new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom + 8);
            }
            _expander = new Expander(TitleWithSelectedCount, panel, null,null, false, TypographyThemeResourceKey.Body);
            SetEmailFilterStyle(_expander);
        }
        private bool NeedToCheckVisibility(IEnumerable<ProductAndItsGroup> products)
        {
            return true;
        }
        private void SetEmailFilterStyle(Expander expd)
        {
            expd.ToggleButton.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            expd.ToggleButton.BorderBrush = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            expd.ToggleButton.BorderThickness = new Thickness(0);
            expd.ToggleButton.Padding = new Thickness(15, 4, 0, 4);
        }
        private FrameworkElement DrawSeperator(Microsoft.UI.Xaml.Media.SolidColorBrush colorBrush)
        {
            // The separator is a 1-pixel top border with 5 of space above it.
            Border border = new Border()
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Margin = new Thickness(0, 5, 0, 0),
                BorderBrush = colorBrush
            };
            return border;
        }
        /// <summary>
        /// The product name is the box content, and Tag holds the product so the handlers can map a
        /// box back to its item.
        /// </summary>
        private CheckBox BuildCheckBox(ProductAndItsGroup prodAndGrp, bool checkVisibility)
        {
            CheckBox checkbox = new CheckBox()
            {                
                Margin = new Thickness(16, 5, 16, 5),
                Content = prodAndGrp.Product.name__v,
            };
            checkbox.Unchecked += cb_Unchecked;
            checkbox.Checked += cb_Checked;
            checkbox.Tag = prodAndGrp;
            // A pre-selected product is forced visible and marked IsSelected on the caller's
            // object. That flag then drives IsChecked below.
            if (IsPreSelectedProductWhenStarts(prodAndGrp))
            {
                checkbox.Visibility = Visibility.Visible;
                prodAndGrp.IsSelected = true;
            }
            else
                checkbox.Visibility =!checkVisibility ? Visibility.Visible: IsVisibleWhenStarts(prodAndGrp) ? Visibility.Visible : Visibility.Collapsed;
            _checkBoxes.Add(checkbox);
            // When IsSelected is true, setting this raises Checked through the handlers attached
            // above.
            checkbox.IsChecked = prodAndGrp.IsSelected;
            return checkbox;
        }
        public void ClearSelections()
        {
            // The callback is held back while boxes are unchecked. For example, with three boxes
            // checked there are three Unchecked events but only one callback at the end.
            Action save = _action;
            _action = null;
            foreach (CheckBox cb in _checkBoxes)
            {
                cb.IsChecked = false;
            }
            _action = save;
            if (_action != null)
                _action();
        }
        #region app specific methods
        private bool IsVisibleWhenStarts(ProductAndItsGroup product)
        {
            // Matched by CombinedId, not by reference, so equal products from separate lists count
            // as the same.
            return _favorites.Any(x => x.CombinedId == product.CombinedId);
        }
        private bool IsPreSelectedProductWhenStarts(ProductAndItsGroup product)
        {
            return _preSelectedProducts.Any(x => x.CombinedId == product.CombinedId);
        }
        #endregion
        private void cb_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                // Only a definite false is handled, so a move to the indeterminate state leaves
                // _selected unchanged.
                if (cb.IsChecked.HasValue)
                {
                    if (cb.IsChecked.Value == false)
                    {
                        ProductAndItsGroup pg = cb.Tag as ProductAndItsGroup;
                        if (pg != null)
                        {
                            pg.IsSelected = false;
                            // The header update and callback run only when the product was
                            // actually in _selected. This avoids a second callback for a box that
                            // was never recorded.
                            if (_selected.Contains(pg))
                            {
                                _selected.Remove(pg);
                                UpdateExpanderHeader(TitleWithSelectedCount);
                                if (_action != null)
                                    _action();
                            }
                        }
                    }
                }
            }
        }

        private void cb_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            if (cb != null)
            {
                if (cb.IsChecked.HasValue)
                {
                    if (cb.IsChecked.Value == true)
                    {
                        ProductAndItsGroup pg = cb.Tag as ProductAndItsGroup;
                        if (pg != null)
                        {
                            pg.IsSelected = true;
                            // The Contains check keeps each product in _selected only once, and
                            // runs the callback only for a new addition.
                            if (!_selected.Contains(cb.Tag as ProductAndItsGroup))
                            {
                                _selected.Add(cb.Tag as ProductAndItsGroup);
                                UpdateExpanderHeader(TitleWithSelectedCount);
                                if (_action != null)
                                    _action();
                            }
                        }
                    }
                }
            }
        }
        private void UpdateExpanderHeader(string s)
        {
        }
        /// <summary>
        /// Reset unchecks every box and runs the callback once, through ClearSelections.
        /// </summary>
        public void Reset() {
            ClearSelections();
        }
    }
}
