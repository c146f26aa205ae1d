/*
 * Provides a collapsible section with a header text, an optional header command button and a
 * content element. The content is shown or hidden from the toggle button's Checked and Unchecked
 * handlers, and each change then runs every registered trigger action. A collapse-always mode
 * blocks those handlers and keeps the content hidden. LoadEvents must be called to attach the
 * toggle handlers through this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Utils;

namespace SeltaVo.View.Controls;

public sealed partial class Expander : UserControl
{
    /// <summary>
    /// When true, toggling changes neither the content's visibility nor runs trigger actions, and
    /// IsCollapsed reports true whatever the content's visibility.
    /// </summary>
    private bool _collapseAlwaysMode;

    public string ExpanderHeader { get; set; }

    /// <summary>
    /// Holds one action per listener object; registering again for the same listener replaces its
    /// earlier action.
    /// </summary>
    private Dictionary<object, Action<Expander, object>> _triggerActions = new Dictionary<object, Action<Expander, object>>();

    public Expander(string header, UIElement content, ButtonInfo expanderHeaderButtonInfo = null, ViewModel.VMBase datacontext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.SubtitleTwo, bool showHeaderPadding = true)
    {
        InitializeComponent();
        Header.Text = ExpanderHeader = header;
        Header.Style = Tortenex.CrmDesktop.Common.Features.ResourceLookup.GetTypographyStyle(headerTypographyKey);
        HeaderGrid.BorderThickness = new Thickness(0.0, 0.0, 0.0, showBorders ? 1 : 0);
        ExpanderPanel.BorderThickness = new Thickness(showBorders ? 1 : 0);
        if (!showHeaderPadding)
        {
            ToggleButton.Padding = new Thickness();
        }
        AutomationProperties.SetName(this, $"Section: {header}");
        ContentBorder.Child = content;
        toggleButton.IsChecked = true;
        _reverseActionOrder = false;

        // The header button is wired only when both the button info and a view model are given;
        // its bindings resolve against that view model, which becomes the DataContext here.
        if (expanderHeaderButtonInfo != null && datacontext != null)
        {
            DataContext = datacontext;
            var binding = new Binding();
            binding.Path = new PropertyPath(expanderHeaderButtonInfo.CommandBindingPath);
            binding.Mode = BindingMode.TwoWay;
            ExpanderHeaderButton.SetBinding(Button.CommandProperty, binding);
            // The button passes itself as the command parameter, so the command can tell which
            // header button invoked it.
            ExpanderHeaderButton.CommandParameter = ExpanderHeaderButton;

            var binding2 = new Binding();
            binding2.Path = new PropertyPath(expanderHeaderButtonInfo.DisplayTextBindingPath);
            ExpanderHeaderButton.SetBinding(ContentControl.ContentProperty, binding2);
            // One display-text binding feeds both the visible content and the accessible name, so
            // screen readers announce the shown text.
            ExpanderHeaderButton.SetBinding(AutomationProperties.NameProperty, binding2);
        }
        else
        {
            ExpanderHeaderButton.Visibility = Visibility.Collapsed;
        }
    }

    public void HideHeaderGrid()
    {
        this.HeaderGrid.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Collapsing hides the content border before listeners are notified.
    /// </summary>
    private void toggleButton_Unchecked(object sender, RoutedEventArgs e)
    {
        // In collapse-always mode the toggle state still changes, but the content stays hidden and
        // no listener is notified.
        if (this._collapseAlwaysMode)
        {
            return;
        }
        ContentBorder.Visibility = Visibility.Collapsed;
        FireActions();
    }

    private void toggleButton_Checked(object sender, RoutedEventArgs e)
    {
        if (this._collapseAlwaysMode)
        {
            return;
        }
        ContentBorder.Visibility = Visibility.Visible;
        FireActions();
    }

    public TextBlock HeaderTextBlock
    {
        get
        {
            return this.Header;
        }
    }

    public ToggleButton ToggleButton
    {
        get
        {
            return this.toggleButton;
        }
    }

    public void UnloadEvents()
    {
        toggleButton.Checked -= new RoutedEventHandler(toggleButton_Checked);
        toggleButton.Unchecked -= new RoutedEventHandler(toggleButton_Unchecked);
    }

    public void LoadEvents()
    {
        // Removing before adding means repeated LoadEvents calls do not stack extra subscriptions
        // made by this method.
        UnloadEvents();
        toggleButton.Checked += new RoutedEventHandler(toggleButton_Checked);
        toggleButton.Unchecked += new RoutedEventHandler(toggleButton_Unchecked);
    }

    public void SetCollapseMode()
    {
        this._collapseAlwaysMode = true;
        this.ContentBorder.Visibility = Visibility.Collapsed;
    }

    public void SetNormalMode()
    {
        this._collapseAlwaysMode = false;
        // Leaving collapse-always mode clears the flag but keeps the content hidden; it is shown
        // again on the next Checked event.
        this.ContentBorder.Visibility = Visibility.Collapsed;
    }

    public bool IsCollapsed()
    {
        if (_collapseAlwaysMode)
        {
            return true;
        }
        else
        {
            return this.ContentBorder.Visibility == Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A single flag for all listeners; the most recent SetTriggerAction call decides the order for
    /// every action.
    /// </summary>
    bool _reverseActionOrder { get; set; }

    private void FireActions()
    {
        IEnumerable<KeyValuePair<object, Action<Expander, object>>> triggerActions;
        if (!_reverseActionOrder)
        {   // Normal Order
            triggerActions = _triggerActions;
        }
        else
        {
            // LINQ Reverse walks the dictionary's enumeration backwards, so listeners enumerated
            // as A then B run as B then A.
            triggerActions = _triggerActions.Reverse();
        }

        foreach (KeyValuePair<object, Action<Expander, object>> keyValuePair in triggerActions)
        {
            // Each action receives this expander and its own listener key, so one delegate can
            // serve several listeners.
            keyValuePair.Value(this, keyValuePair.Key);
        }
    }

    public void SetTriggerAction(Action<Expander, object> action, object triggerListener, bool reverseActionOrder = false)
    {
        // A null listener or action is ignored, leaving existing registrations and the order flag
        // unchanged.
        if (null == triggerListener || null == action)
            return;
        _triggerActions[triggerListener] = action;
        _reverseActionOrder = reverseActionOrder;
    }
}
