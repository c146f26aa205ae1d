/*
 * Displays a list of ActionItem entries and wires each row's grid, button, badges and info lines
 * to the parent view model in code. Each binding path is resolved from the element named
 * "ActionListView" as DataContext.ParentVM plus the item's own path. Row grids are bound when they
 * load, or when their DataContext changes after loading, and unbound when they unload. _BoundItems
 * remembers which item a grid was last bound to, so a reused grid can drop the old item's bindings
 * before taking the new one. Buttons share one width that only grows, capped at MaxWidth, and the
 * control takes that width too.
 */
using SeltaVo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.ViewModel.Base;

namespace SeltaVo.View.Controls
{
    public sealed partial class ActionItemListCtrl : UserControl
    {
        /// <summary>
        /// Widest button width seen so far, already capped at MaxWidth; it only ever increases, and
        /// Button_Loaded applies it to every tracked button and to the control.
        /// </summary>
        private double _LargestButtonWidth;
        // To keep track of every button in the list. Since the width of every button in a listview is the size of the largest button, if the largest one expands in size then 
        // we want to resize all of the others
        private readonly List<WeakReference<Button>> _Buttons = new List<WeakReference<Button>>();
        // The ActionItem each grid was last bound with, so it can be unbound after the DataContext changes.
        private readonly ConditionalWeakTable<Grid, ActionItem> _BoundItems = new ConditionalWeakTable<Grid, ActionItem>();
        public ActionItemListCtrl()
        {
            this.InitializeComponent();
        }

        // The view model can't hold the actual Button, as it is not maintaining a proper MVVM pattern, so 
        // we store this within the view to provide as context parameter for certain actions.
        public Button PlacementTargetButton { get; set; }

        /// <summary>
        /// Only acts when this control is hosted directly in a FlyoutPresenter; it then steps one
        /// level further up to the Popup and closes it if open, so any other host makes this a
        /// no-op.
        /// </summary>
        private void CloseViewsFlyout()
        {
            if (Parent != null && Parent is FlyoutPresenter)
            {
                var popup = ((FlyoutPresenter)(Parent))?.Parent as Popup;
                if (popup != null && popup.IsOpen == true)
                {
                    popup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Grids that are not loaded yet are skipped because Grid_Loaded binds them; a loaded grid
        /// that receives a new ActionItem first has the bindings of its previously recorded item
        /// removed, then gets the new ones.
        /// </summary>
        private void Grid_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
        {
            var grid = sender as Grid;
            if (grid == null)
                return;

            var actionItem = sender.DataContext as ActionItem;
            if (actionItem == null)
                return;

            if (!sender.IsLoaded)
                return;

            // The recorded item is used, not the new DataContext, because ClearBinding decides
            // what to clear from the settings of the item that was actually bound.
            if (_BoundItems.TryGetValue(grid, out var boundItem))
                ClearBinding(grid, boundItem);
            SetBinding(grid, actionItem);
        }

        /// <summary>
        /// Items showing a drill-in icon, or whose CommandParameter is the "ActionItemParentButton"
        /// marker, leave the flyout open; every other tap closes it, including taps whose sender
        /// carries no ActionItem.
        /// </summary>
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is FrameworkElement element)
            {
                if (element.DataContext is ActionItem actionItem)
                {
                    if (actionItem.ShowDrillInIcon ||
                        actionItem.CommandParameter is string parameter && parameter == "ActionItemParentButton")
                        return;
                }
            }

            CloseViewsFlyout();
        }

        /// <summary>
        /// Example with MaxWidth 110 and buttons loading at 80, 120 and 100: the first sets the
        /// width to 80; the second raises it to Math.Min(120, 110) = 110 and resizes the first to
        /// 110; the third is not wider than 110 and is simply set to 110.
        /// </summary>
        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button btn))
                return;

            if (btn.ActualWidth > _LargestButtonWidth)
            {
                // MaxWidth defaults to positive infinity, in which case the button's own
                // ActualWidth is kept.
                _LargestButtonWidth = Math.Min(btn.ActualWidth, MaxWidth);

                // Resize all of the other buttons so they all match the new width.
                foreach (var weakButton in _Buttons)
                {
                    // Buttons that have already been collected are skipped, since the list holds
                    // them only weakly.
                    if (weakButton.TryGetTarget(out var trackedButton))
                    {
                        trackedButton.Width = _LargestButtonWidth;
                    }
                }
            }

            // Applied even when this button is not the widest, so smaller buttons stretch to the
            // shared width; the button is added to the list after the loop, so it is not resized
            // twice.
            btn.Width = _LargestButtonWidth;
            _Buttons.Add(new WeakReference<Button>(btn));
            // The control itself follows the shared width so it fits the widest button.
            Width = _LargestButtonWidth;
        }

        /// <summary>
        /// Binding waits for Loaded because SetBinding searches the grid's descendants for the
        /// DSButton and the InfoBadge.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid == null)
                return;

            var actionItem = grid.DataContext as ActionItem;
            if (actionItem == null)
                return;

            SetBinding(grid, actionItem);
        }

        /// <summary>
        /// Unbinds using the grid's current DataContext rather than the entry recorded in
        /// _BoundItems.
        /// </summary>
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            var grid = sender as Grid;
            if (grid == null)
                return;

            var actionItem = grid.DataContext as ActionItem;
            if (actionItem == null)
                return;

            ClearBinding(grid, actionItem);
        }

        /// <summary>
        /// Reverses SetBinding, using the same item flags to decide which properties to clear, so
        /// it must be given the item the grid was actually bound with.
        /// </summary>
        private void ClearBinding(Grid grid, ActionItem actionItem)
        {
            if (actionItem == null)
                return;

            if (!string.IsNullOrEmpty(actionItem.VisibilityPath))
            {
                grid.ClearValue(Grid.VisibilityProperty);
            }


            // Now unhook the actual button itself
            var button = grid.GetFirstDescendantOfType<DSButton>();
            if (button != null)
            {
                // Foreground and Tag are cleared unconditionally, since SetButtonBinding may have
                // set them depending on the color flags and ActionTag.
                button.ClearValue(Control.ForegroundProperty);
                button.ClearValue(FrameworkElement.TagProperty);

                // The branches mirror SetButtonBinding's Click/CommandPath branches. An
                // OverrideCommand is removed here as well.
                if (actionItem.OverrideCommand != null)
                {
                    button.ClearValue(ButtonBase.CommandProperty);
                }

                if (actionItem.Children.Any())
                {
                    button.ClearValue(Button.FlyoutProperty);
                }

                if (actionItem.ActionItemClick != null)
                {
                    // Without removing the handler, binding the same button again would add a
                    // second subscription and the click action would run twice.
                    button.Click -= actionItem.ActionItemClick;
                    if (actionItem.CommandParameter != null)
                    {
                        if ((actionItem.CommandParameter.Equals("PlacementTargetButton") && PlacementTargetButton != null) ||
                            (actionItem.CommandParameter is string s && s == "ActionItemParentButton"))
                        {
                            // make sure we clear out the CommandParameter setting done in SetBinding
                            button.CommandParameter = null;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(actionItem.CommandPath))
                {
                    // Removes the command binding to the previous item's CommandPath, so it does
                    // not keep resolving against the old path.
                    button.ClearValue(ButtonBase.CommandProperty);
                    // either there is a binding, or it was just a plain value
                    // Note: If it was a plain value, we don't want to clear the value, in case the value itself is dynamic
                    // When the ActionItemListCtrl gets recycled in a ListView, then if CommandParameter is set to null, 
                    // SetBindings will be skipped and the button would be broken.
                    if (actionItem.CommandParameterBinding != null)
                    {
                        button.ClearValue(ButtonBase.CommandParameterProperty);
                    }
                    else if (actionItem.CommandParameter != null)
                    {
                        button.CommandParameter = null;
                    }
                }
            }

            // Num badge
            if (!string.IsNullOrEmpty(actionItem.ExtraNumberBindingPath))
            {
                // The badge is found by name among the grid's descendants; if it is missing,
                // nothing is cleared.
                var infoBadge = grid.GetDescendantsOfType<InfoBadge>().FirstOrDefault(x => x.Name == "ValueIconInfoBadge");
                if (infoBadge != null)
                {
                    infoBadge.ClearValue(InfoBadge.ValueProperty);
                }
            }

            // Icon extra
            if (!string.IsNullOrEmpty(actionItem.ShowExtraImgBindingPath))
            {
                // Both badges are looked up by name; each is cleared independently, so one can be
                // present without the other.
                var invalidIcon = grid.GetDescendantsOfType<InfoBadge>().FirstOrDefault(x => x.Name == "InvalidIconInfoBadge");
                var validIcon = grid.GetDescendantsOfType<InfoBadge>().FirstOrDefault(x => x.Name == "ValidIconInfoBadge");

                if (invalidIcon != null)
                {
                    invalidIcon.ClearValue(Grid.VisibilityProperty);
                }
                if (validIcon != null)
                {
                    validIcon.ClearValue(Grid.VisibilityProperty);
                }
            }
        }

        /// <summary>
        /// The item is recorded before anything else so a later DataContext change can find and
        /// clear it; the info lines are not bound here but by SecondaryContent_OnLoaded.
        /// </summary>
        private void SetBinding(Grid grid, ActionItem actionItem)
        {
            if (actionItem == null)
                return;

            // AddOrUpdate replaces the entry when a reused grid is bound to a different item.
            _BoundItems.AddOrUpdate(grid, actionItem);
            SetGridVisibilityBinding(grid, actionItem);
            var button = grid.GetFirstDescendantOfType<DSButton>();
            if (button != null)
            {
                SetButtonBinding(button, actionItem);
            }

            // Num badge
            if (!string.IsNullOrEmpty(actionItem.ExtraNumberBindingPath))
            {
                var infoBadge = grid.GetDescendantsOfType<InfoBadge>().FirstOrDefault(x => x.Name == "ValueIconInfoBadge");
                if (infoBadge != null)
                {
                    SetValueInfoBadgeValueBinding(infoBadge, actionItem);
                }
            }
        }

        /// <summary>
        /// For VisibilityPath "CanEdit" the grid binds one-way to "DataContext.ParentVM.CanEdit" on
        /// ActionListView; with an empty path the grid's Visibility is left as it is.
        /// </summary>
        private void SetGridVisibilityBinding(Grid grid, ActionItem actionItem)
        {
            if (string.IsNullOrEmpty(actionItem.VisibilityPath))
                return;

            // Visibility is now handled on the whole grid (allows us to give margin space even when hidden)
            var gridBinding = new Binding
            {
                ElementName = "ActionListView",
                Mode = BindingMode.OneWay,
                Path = new PropertyPath($"DataContext.ParentVM.{actionItem.VisibilityPath}")
            };

            if (actionItem.VisibilityConverter != null)
            {
                gridBinding.Converter = actionItem.VisibilityConverter;
            }

            grid.SetBinding(Grid.VisibilityProperty, gridBinding);
        }

        /// <summary>
        /// Red takes precedence over caution; with neither flag the Foreground is left untouched.
        /// Only one command source is applied, in the order OverrideCommand, ActionItemClick, then
        /// CommandPath binding.
        /// </summary>
        private void SetButtonBinding(Button button, ActionItem actionItem)
        {
            if(actionItem.IsRedColor)
            {
                // Set color for red ActionItems
                button.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.BADGE_RED_TEXT);
            }
            else if (actionItem.IsCautionColor)
            {
                // Set color for orange ActionItems
                button.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.BADGE_ORANGE_TEXT);
            }

            if (actionItem.ActionTag != null)
            {
                button.Tag = actionItem.ActionTag;
            }

            // for some actions the command parameter is a placement target, but the data bindings don't allow us to
            // reference ourselves (Button), so handle that here.
            if (actionItem.CommandParameter is string s && s == "PlacementTargetButton" && PlacementTargetButton != null)
            {
                // The "PlacementTargetButton" marker is swapped for the view's
                // PlacementTargetButton, but only if that property has been set.
                button.CommandParameter = PlacementTargetButton;
            }
            else if(actionItem.CommandParameter is string s2 && s2 == "ActionItemParentButton")
            {
                // The "ActionItemParentButton" marker passes the row's own button to the command.
                button.CommandParameter = button;
            }

            if (actionItem.OverrideCommand != null)
            {
                button.Command = actionItem.OverrideCommand;
            }
            else if(actionItem.ActionItemClick != null)
            {
                button.Click += actionItem.ActionItemClick;
            }
            else if (!string.IsNullOrEmpty(actionItem.CommandPath))
            {
                var commandBinding = new Binding
                {
                    ElementName = "ActionListView",
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath($"DataContext.ParentVM.{actionItem.CommandPath}")
                };
                button.SetBinding(ButtonBase.CommandProperty, commandBinding);

                // A CommandParameterBinding replaces any marker-derived parameter set above,
                // because SetBinding on the same property overrides the local value.
                if (actionItem.CommandParameterBinding != null)
                {
                    button.SetBinding(ButtonBase.CommandParameterProperty, actionItem.CommandParameterBinding);
                }
                else if (actionItem.CommandParameter != null && !(actionItem.CommandParameter is string s3 && (s3 == "PlacementTargetButton" || s3 == "ActionItemParentButton")))
                {
                    button.CommandParameter = actionItem.CommandParameter;
                }
            }

            // A new submenu flyout is built on every bind, with one MenuFlyoutItem per child that
            // takes the child as its DataContext and the child's OverrideCommand as its command.
            if (actionItem.Children.Any())
            {
                var menuFlyoutPresenterStyle = Resources["ActionItemSubMenuFlyoutStyle"] as Style;
                var menuFlyoutPresenterStyleForSubFlyout = new Style(typeof(MenuFlyoutPresenter));
                menuFlyoutPresenterStyleForSubFlyout.BasedOn = menuFlyoutPresenterStyle;
                var itemStyle = Resources["ChildFlyoutStyle"] as Style;
                var menuFlyout = new MenuFlyout()
                {
                    Placement = FlyoutPlacementMode.RightEdgeAlignedTop,
                    ShouldConstrainToRootBounds = false,
                    MenuFlyoutPresenterStyle = menuFlyoutPresenterStyleForSubFlyout
                };
                button.Flyout = menuFlyout;
                foreach (var child in actionItem.Children)
                {
                    var menuItem = new MenuFlyoutItem()
                    {
                        Style = itemStyle,
                        DataContext = child,
                        Command = child.OverrideCommand,
                    };
                    menuFlyout.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// FallbackValue 0 makes the badge show 0 when the path cannot be resolved on the parent
        /// view model.
        /// </summary>
        private void SetValueInfoBadgeValueBinding(InfoBadge infoBadge, ActionItem vmItem)
        {
            var binding = new Binding()
            {
                ElementName = "ActionListView",
                Mode = BindingMode.OneWay,
                Path = new PropertyPath($"DataContext.ParentVM.{vmItem.ExtraNumberBindingPath}"),
                FallbackValue = 0
            };
            infoBadge.SetBinding(InfoBadge.ValueProperty, binding);
        }

        /// <summary>
        /// The same ShowExtraImgBindingPath value drives both lines through opposite converters, so
        /// a true value shows the valid line and a false value shows the invalid one; both stay
        /// collapsed when the path cannot be resolved.
        /// </summary>
        private void SetValidInvalidInfoLineBinding(InfoLine validInfoBadge, InfoLine invalidInfoBadge,  ActionItem vmItem)
        {
            var invalidIconBinding = new Binding()
            {
                ElementName = "ActionListView",
                Mode = BindingMode.OneWay,
                Path = new PropertyPath($"DataContext.ParentVM.{vmItem.ShowExtraImgBindingPath}"),
                Converter = Application.Current.Resources["InvertedBooleanToVisibilityConverter"] as IValueConverter,
                FallbackValue = Visibility.Collapsed
            };
            invalidInfoBadge.SetBinding(InfoLine.VisibilityProperty, invalidIconBinding);
            invalidInfoBadge.InfoText = Localization.CommonMessageManager.GetRequiredMessage();

            var isValidIconBinding = new Binding()
            {
                ElementName = "ActionListView",
                Mode = BindingMode.OneWay,
                Path = new PropertyPath($"DataContext.ParentVM.{vmItem.ShowExtraImgBindingPath}"),
                Converter = Application.Current.Resources["BooleanToVisibilityConverter"] as IValueConverter,
                FallbackValue = Visibility.Collapsed
            };
            validInfoBadge.SetBinding(InfoLine.VisibilityProperty, isValidIconBinding);
            validInfoBadge.InfoText = Localization.VaultCrmCommonMessageManager.GetValidMessage();
        }

        /// <summary>
        /// Binding only happens when both InfoLines are found by name; note that the valid line is
        /// passed first, matching the parameter order of SetValidInvalidInfoLineBinding.
        /// </summary>
        private void SecondaryContent_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid grid)
            {
                var actionItem = grid.DataContext as ActionItem;
                if (actionItem == null)
                    return;
                if (!string.IsNullOrEmpty(actionItem.ShowExtraImgBindingPath))
                {
                    var invalidIcon = grid.GetDescendantsOfType<InfoLine>().FirstOrDefault(x => x.Name == "InvalidIconInfoLine");
                    var validIcon = grid.GetDescendantsOfType<InfoLine>().FirstOrDefault(x => x.Name == "ValidIconInfoLine");
                    if(invalidIcon != null && validIcon != null)
                    {
                        SetValidInvalidInfoLineBinding(validIcon, invalidIcon, actionItem);
                    }
                }
            }
        }
    }
}
