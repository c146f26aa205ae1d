/*
 * Configures the buttons, badges, grids and separators produced by an item template from the
 * ActionItem in each element's DataContext, at the moment that element loads. Bindings are built
 * in code against the element named ActionListView, with paths of the form DataContext.ParentVM
 * plus a property name taken from the item. An item can therefore name commands, badge values and
 * visibility sources as strings that resolve on the list's parent view model. Each Loaded handler
 * works independently and touches only its own element.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Controls
{
    public sealed partial class TitlebarRightPanelButtonsCtrl : UserControl
    {
        public TitlebarRightPanelButtonsCtrl()
        {
            this.InitializeComponent();
        }

        private void Button_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when an element re-enters the visual tree, so this handler has
            // to tolerate repeated runs.
            if (sender is ButtonBase element && element.DataContext is ActionItem vm)
            {
                // An existing command binding means an earlier run took the CommandPath route, so
                // the element is left unchanged; the other routes are reapplied on each load.
                if (element.GetBindingExpression(ButtonBase.CommandProperty) != null || element.DataContext is not ActionItem)
                    return;

                // Red takes precedence over caution, and the pressed-state brush is overridden too
                // so the color holds while the button is pressed.
                if (vm.IsRedColor) 
                {
                    element.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TortenexOrganePressedColor);
                    element.Resources["ButtonForegroundPressed"] = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TortenexOrganePressedColor);
                }
                else if (vm.IsCautionColor) 
                {
                    element.Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CautionBackgroundColor);
                    element.Resources["ButtonForegroundPressed"] = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.CautionBackgroundColor);
                }
                if (vm.ActionTag != null)
                {
                    element.Tag = vm.ActionTag;
                }

                if (!String.IsNullOrEmpty(vm.Key))
                {
                    AutomationProperties.SetName(element, vm.Key);
                }

                // Command sources are mutually exclusive, in this priority order: a ready command,
                // then a click handler, then a command bound by path.
                if (vm.OverrideCommand != null)
                {
                    element.Command = vm.OverrideCommand;
                }
                else if (vm.ActionItemClick != null)
                {
                    // Unsubscribing first keeps repeated loads from attaching the same handler
                    // twice.
                    element.Click -= vm.ActionItemClick;
                    element.Click += vm.ActionItemClick;
                }
                else if (!String.IsNullOrEmpty(vm.CommandPath))
                {
                    // For example, a CommandPath of SaveCommand binds to
                    // DataContext.ParentVM.SaveCommand on the ActionListView element.
                    Binding commandBinding = new Binding
                    {
                        ElementName = "ActionListView",
                        Path = new PropertyPath("DataContext.ParentVM." + vm.CommandPath),
                        Mode = BindingMode.OneWay,
                    };
                    element.SetBinding(ButtonBase.CommandProperty, commandBinding);

                    if(vm.CommandParameterBinding != null)
                    {
                        element.SetBinding(ButtonBase.CommandParameterProperty, vm.CommandParameterBinding);
                    }
                    else if (vm.CommandParameter != null && (vm.CommandParameter as string) != "PlacementTargetButton")
                    {
                        element.CommandParameter = vm.CommandParameter;
                    }
                }

                // This runs after whichever command route was taken and replaces the parameter
                // with the button itself.
                if ((vm.CommandParameter as string) == "PlacementTargetButton")
                {
                    element.CommandParameter = element;
                }

                if (vm.ButtonPaddingOverride.HasValue)
                {
                    element.Padding = vm.ButtonPaddingOverride.Value;
                }

                // IsChecked is bound only for toggle buttons, and only when the item supplies a
                // binding.
                if (element is ToggleButton tg)
                {
                    var cmdBinding = vm.ToggleButtonIsCheckedBinding;
                    if (cmdBinding != null)
                    {
                        tg.SetBinding(ToggleButton.IsCheckedProperty, cmdBinding);
                    }
                }
            }
        }
        
        private void ValueBadge_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is InfoBadge badge && badge.DataContext is ActionItem actionItem)
            {
                // Without a path, the badge keeps whatever Value it already has.
                if(String.IsNullOrEmpty(actionItem.ExtraNumberBindingPath))
                {
                    return;
                }

                Binding commandBinding = new Binding
                {
                    ElementName = "ActionListView",
                    Path = new PropertyPath("DataContext.ParentVM." + actionItem.ExtraNumberBindingPath),
                    Mode = BindingMode.OneWay,
                };
                badge.SetBinding(InfoBadge.ValueProperty, commandBinding);
            }
        }
        
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Grid element && element.DataContext is ActionItem vm)
            {
                if (String.IsNullOrEmpty(vm.VisibilityPath))
                {
                    return;
                }

                Binding commandBinding = new Binding
                {
                    ElementName = "ActionListView",
                    Path = new PropertyPath("DataContext.ParentVM." + vm.VisibilityPath),
                    Mode = BindingMode.OneWay,
                };

                // Without a converter, the bound view-model property must itself produce a value
                // that Visibility accepts.
                if (vm.VisibilityConverter != null)
                {
                    commandBinding.Converter = vm.VisibilityConverter;
                }

                element.SetBinding(UIElement.VisibilityProperty, commandBinding);
            }
        }

        private void SplitLine_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is AppBarSeparator grid && grid.DataContext is ActionItem vm)
            {
                // Separators follow the same scheme as Grid_Loaded but read their own path and
                // converter, so a separator can be hidden independently of its item.
                if (String.IsNullOrEmpty(vm.SplitVisibilityBinding))
                {
                    return;
                }

                Binding commandBinding = new Binding
                {
                    ElementName = "ActionListView",
                    Path = new PropertyPath("DataContext.ParentVM." + vm.SplitVisibilityBinding),
                    Mode = BindingMode.OneWay,
                };

                if (vm.SplitVisibilityConverter != null)
                {
                    commandBinding.Converter = vm.SplitVisibilityConverter;
                }

                grid.SetBinding(UIElement.VisibilityProperty, commandBinding);
            }
        }
    }
}
