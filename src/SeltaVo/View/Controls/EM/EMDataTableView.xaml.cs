/*
 * Renders a configurable table of items as a WinUI control that switches between a DataGrid, a
 * simple list view and a loading state. Column definitions (EMDataTableColumn) become DataGrid
 * template columns whose cell templates are built as XAML text with LINQ to XML and parsed at
 * runtime. The first column is a composite cell that can hold a selection checkbox, an image,
 * highlighted text, an error icon and a row-actions button. Attached properties placed on elements
 * inside those generated templates find the enclosing table once loaded, then bind search
 * highlighting, build the row-actions flyout and show the button on row hover. Column widths,
 * display order and sort direction are written back onto the column definitions so a later rebuild
 * restores them, and most rebuild work waits until the control is loaded, when OnLoaded performs
 * it.
 */
using CommunityToolkit.WinUI.Collections;
using CommunityToolkit.WinUI.UI.Controls;
using DataModelsShared;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Xml.Linq;
using SeltaVo.Localization;
using SeltaVo.ViewModel.EM;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using Tortenex.CrmDesktop.Views.Features;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Input;

namespace SeltaVo.View.Controls.EM;

public sealed partial class EMDataTableView : UserControl
{
    #region EMDataTableView_BindToParentSearchText attached property handling
    /// <summary>
    /// Attached flag set to "True" on SearchResultText elements in the generated cell templates. A
    /// template cannot name the table it is used in, so setting the flag defers the search-text
    /// binding to load time, when the visual tree can be walked.
    /// </summary>
    public static readonly DependencyProperty BindToParentSearchTextProperty =
        DependencyProperty.RegisterAttached(
            name: "BindToParentSearchText",
            propertyType: typeof(bool),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(false, OnBindToParentSearchTextChanged));

    public static void SetBindToParentSearchText(DependencyObject d, bool value)
    {
        d.SetValue(BindToParentSearchTextProperty, value);
    }

    public static bool GetBindToParentSearchText(DependencyObject d)
    {
        return (bool)d.GetValue(BindToParentSearchTextProperty);
    }

    /// <summary>
    /// Only reacts when the flag becomes true on a SearchResultText; any other element, or a change
    /// to false, is ignored and leaves an existing binding in place.
    /// </summary>
    private static void OnBindToParentSearchTextChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not SearchResultText srt || !(bool)e.NewValue)
        {
            return;
        }

        srt.Loaded += Srt_Loaded;
    }

    private static void Srt_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not SearchResultText srt)
        {
            return;
        }

        // Unsubscribing first means the binding is made once per subscription, even if the element
        // is loaded again later.
        srt.Loaded -= Srt_Loaded;

        // The SearchResultText is inside a DataTemplate.
        // By walking up the visual tree, we can find the
        // EMDataTableView that the template is being used in.
        var tableView = FindParent<EMDataTableView>(srt);
        if (tableView != null)
        {
            // One-way binding to the table's SearchText, so every highlightable cell follows the
            // search text set on the table without the table tracking its cells.
            srt.SetBinding(
                SearchResultText.SearchTextProperty,
                new Binding
                {
                    Source = tableView,
                    Path = new PropertyPath(nameof(SearchText)),
                    Mode = BindingMode.OneWay
                });
        }
    }
    #endregion

    /// <summary>
    /// Set when the pointer goes down on a row's action button and cleared either when that
    /// button's flyout closes or when DynamicDataGrid_SelectionChanged consumes it. It lets the
    /// selection that the same press causes be told apart from a real row click.
    /// </summary>
    private bool _isMoreActionsPressed = false;

    #region EMDataTableView_BindToParentActionCommand attached property handling
    /// <summary>
    /// Attached flag on the row-actions button inside the primary cell template; when true, the
    /// button gets its pointer tracking and a MenuFlyout built from the table's RowMoreActions once
    /// it loads.
    /// </summary>
    public static readonly DependencyProperty BindToParentActionCommandProperty =
        DependencyProperty.RegisterAttached(
            name: "BindToParentActionCommand",
            propertyType: typeof(bool),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(false, OnBindToParentActionCommandChanged));

    public static void SetBindToParentActionCommand(DependencyObject d, bool value)
    {
        d.SetValue(BindToParentActionCommandProperty, value);
    }

    public static bool GetBindToParentActionCommand(DependencyObject d)
    {
        return (bool)d.GetValue(BindToParentActionCommandProperty);
    }

    /// <summary>
    /// Only a Button with the flag turned on is wired; the actual work waits for Loaded because the
    /// enclosing table can only be found once the button is in the visual tree.
    /// </summary>
    private static void OnBindToParentActionCommandChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        if (d is not Button moreActionsBtn || !(bool)e.NewValue)
        {
            return;
        }

        moreActionsBtn.Loaded += MoreActionsButton_Loaded;
    }

    private static void MoreActionsButton_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Button moreActionsBtn)
        {
            return;
        }

        moreActionsBtn.Loaded -= MoreActionsButton_Loaded;

        // The moreActionsBtn is inside a DataTemplate.
        // By walking up the visual tree, we can find the
        // EMDataTableView that the template is being used in.
        var tableView = FindParent<EMDataTableView>(moreActionsBtn);
        // With no table found or an empty RowMoreActions, the button gets no flyout and no pointer
        // handler.
        if (tableView == null || !tableView.RowMoreActions.Any())
        {
            return;
        }

        void OnPointerPressed(object source, PointerRoutedEventArgs args) =>
            tableView._isMoreActionsPressed = true;

        var pointerPressedHandler = new PointerEventHandler(OnPointerPressed);
        // handledEventsToo is needed because a Button marks PointerPressed as handled itself;
        // without it the press would never set the flag and the row selection it triggers would
        // run RowClickCommand.
        moreActionsBtn.AddHandler(
            UIElement.PointerPressedEvent,
            pointerPressedHandler,
            handledEventsToo: true);

        // One flyout per load of the button; its items are not fixed here but rebuilt on every
        // opening.
        var menuFlyout = new MenuFlyout
        {
            Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft,
        };

        // Items are rebuilt from the button's current DataContext at each opening, so a recycled
        // row shows the actions for the item it now displays. Each action is filtered by its
        // IsVisible test for that item, and the command receives an EMRowActionContext carrying
        // both the item and the anchor button.
        void OnFlyoutOpening(object source, object args)
        {
            menuFlyout.Items.Clear();
            object rowItem = moreActionsBtn.DataContext;

            foreach (var actionAvailable in tableView.RowMoreActions.Where(action => action.IsVisible(rowItem)))
            {
                menuFlyout.Items.Add(new MenuFlyoutItem
                {
                    Text = actionAvailable.Label,
                    Command = actionAvailable.Command,
                    CommandParameter = new EMRowActionContext(rowItem, moreActionsBtn)
                });
            }

            // When IsVisible rejects every action, a single disabled entry with the shared "no
            // actions" text is shown instead of an empty flyout.
            if (menuFlyout.Items.Count == 0)
            {
                menuFlyout.Items.Add(new MenuFlyoutItem
                {
                    Text = CommonMessageManager.NoActionsMessage,
                    IsEnabled = false
                });
            }
        }

        // Closing the flyout clears the press flag so a later plain row click is not swallowed.
        void OnFlyoutClosed(object source, object args)
        {
            tableView._isMoreActionsPressed = false;

            // Leave the button visible while the row is still hovered; otherwise hide it.
            if (GetIsPointerOverRow(moreActionsBtn))
            {
                return;
            }

            // Visibility is recomputed rather than just hidden, so a button marked
            // ActionButtonAlwaysVisible stays shown.
            UpdateActionButtonVisibility(moreActionsBtn);
        }

        menuFlyout.Opening += OnFlyoutOpening;
        menuFlyout.Closed += OnFlyoutClosed;
        moreActionsBtn.Flyout = menuFlyout;

        // Unsubscribe when the anchor button leaves the visual tree (e.g. recycled row).
        void OnUnloaded(object source, RoutedEventArgs args)
        {
            // Undoes everything this load attached: the pointer handler, both flyout handlers and
            // the flyout itself. Re-subscribing Loaded afterwards makes the next load build a
            // fresh flyout bound to the table it then sits in.
            moreActionsBtn.Unloaded -= OnUnloaded;
            moreActionsBtn.RemoveHandler(UIElement.PointerPressedEvent, pointerPressedHandler);
            menuFlyout.Opening -= OnFlyoutOpening;
            menuFlyout.Closed -= OnFlyoutClosed;
            moreActionsBtn.Flyout = null;
            moreActionsBtn.Loaded += MoreActionsButton_Loaded;
        }

        moreActionsBtn.Unloaded += OnUnloaded;
    }

    /// <summary>
    /// Attached flag, bound per row in the generated template, that keeps the row-actions button
    /// visible even when the row is not hovered.
    /// </summary>
    public static readonly DependencyProperty ActionButtonAlwaysVisibleProperty =
        DependencyProperty.RegisterAttached(
            name: "ActionButtonAlwaysVisible",
            propertyType: typeof(bool),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(false, OnActionButtonAlwaysVisibleChanged));

    public static void SetActionButtonAlwaysVisible(DependencyObject d, bool value)
    {
        d.SetValue(ActionButtonAlwaysVisibleProperty, value);
    }

    public static bool GetActionButtonAlwaysVisible(DependencyObject d)
    {
        return (bool)d.GetValue(ActionButtonAlwaysVisibleProperty);
    }

    /// <summary>
    /// Any change, including to false, reapplies visibility at once; UpdateActionButtonVisibility
    /// combines this flag with the hover state.
    /// </summary>
    private static void OnActionButtonAlwaysVisibleChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs _)
    {
        if (d is not Button moreActionsBtn)
        {
            return;
        }

        UpdateActionButtonVisibility(moreActionsBtn);
    }
    #endregion

    #region EMDataTableView_ActionButtonIcon attached property handling
    /// <summary>
    /// Attached icon for the row-actions button, defaulting to DSIconType.More and bound per row in
    /// the generated template.
    /// </summary>
    public static readonly DependencyProperty ActionButtonIconProperty =
        DependencyProperty.RegisterAttached(
            name: "ActionButtonIcon",
            propertyType: typeof(DSIconType),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(DSIconType.More, OnActionButtonIconChanged));

    public static void SetActionButtonIcon(DependencyObject d, DSIconType value)
    {
        d.SetValue(ActionButtonIconProperty, value);
    }

    public static DSIconType GetActionButtonIcon(DependencyObject d)
    {
        return (DSIconType)d.GetValue(ActionButtonIconProperty);
    }

    private static void OnActionButtonIconChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // Only a DSButton takes the icon; a value that is not a DSIconType leaves the current icon
        // unchanged.
        if (d is not DSButton dsButton)
        {
            return;
        }

        if (e.NewValue is DSIconType iconType)
        {
            dsButton.DSIconType = iconType;
        }
    }
    #endregion

    #region EMDataTableView_ShowOnRowHover attached property handling
    /// <summary>
    /// Private per-button hover state. It lives on the button rather than the row so the
    /// flyout-closed handler and the visibility update can read it from the button alone.
    /// </summary>
    private static readonly DependencyProperty IsPointerOverRowProperty =
        DependencyProperty.RegisterAttached(
            name: "IsPointerOverRow",
            propertyType: typeof(bool),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(false));

    private static void SetIsPointerOverRow(DependencyObject d, bool value)
    {
        d.SetValue(IsPointerOverRowProperty, value);
    }

    private static bool GetIsPointerOverRow(DependencyObject d)
    {
        return (bool)d.GetValue(IsPointerOverRowProperty);
    }

    /// <summary>
    /// Attached flag that makes the row-actions button appear only while the pointer is over its
    /// DataGridRow.
    /// </summary>
    public static readonly DependencyProperty ShowOnRowHoverProperty =
        DependencyProperty.RegisterAttached(
            name: "ShowOnRowHover",
            propertyType: typeof(bool),
            ownerType: typeof(EMDataTableView),
            defaultMetadata: new PropertyMetadata(false, OnShowOnRowHoverChanged));

    public static void SetShowOnRowHover(DependencyObject d, bool value)
    {
        d.SetValue(ShowOnRowHoverProperty, value);
    }

    public static bool GetShowOnRowHover(DependencyObject d)
    {
        return (bool)d.GetValue(ShowOnRowHoverProperty);
    }

    private static void OnShowOnRowHoverChanged(
        DependencyObject d,
        DependencyPropertyChangedEventArgs e)
    {
        // As with the other flags, only a Button with the value set to true is wired, and the work
        // waits until it is loaded.
        if (d is not Button moreActionsBtn || !(bool)e.NewValue)
        {
            return;
        }

        moreActionsBtn.Loaded += RowHover_Loaded;
    }

    private static void RowHover_Loaded(object sender, RoutedEventArgs _)
    {
        if (sender is not Button moreActionsBtn)
        {
            return;
        }

        moreActionsBtn.Loaded -= RowHover_Loaded;

        // The accessible UIElement of the DataGridCell is a
        // Microsoft.UI.Xaml.Automation.Peers.DataGridItemAutomationPeer, which is not
        // an actual XAML element. The next best thing is to use the DataGridRow that
        // it's nested inside of.
        var row = FindParent<DataGridRow>(moreActionsBtn);
        // A button outside any DataGridRow gets no hover handling and keeps whatever visibility it
        // already had.
        if (row == null)
        {
            return;
        }

        // Applies the starting state before any hover event, so an ActionButtonAlwaysVisible row
        // shows its button straight away.
        UpdateActionButtonVisibility(moreActionsBtn);

        // Hover state is stored first so UpdateActionButtonVisibility sees it.
        void OnPointerEntered(object source, PointerRoutedEventArgs args)
        {
            SetIsPointerOverRow(moreActionsBtn, true);
            UpdateActionButtonVisibility(moreActionsBtn);
        }

        void OnPointerExited(object source, PointerRoutedEventArgs args)
        {
            // Guard against UI flicker. The flyout pop-up is outside the visual tree of the
            // DataGridRow. Hiding the anchor button while the flyout is displayed will cause
            // the flyout to get stuck on the screen. By guarding against an open flyout,
            // visual flicker can be avoided.
            SetIsPointerOverRow(moreActionsBtn, false);
            // While the flyout is open the button stays visible; OnFlyoutClosed hides it later
            // when the pointer has already left the row.
            if (moreActionsBtn.Flyout?.IsOpen ?? false)
            {
                return;
            }
            else
            {
                UpdateActionButtonVisibility(moreActionsBtn);
            }
        }

        // The handlers are on the row, not the button, so hovering anywhere in the row reveals the
        // button.
        row.PointerEntered += OnPointerEntered;
        row.PointerExited += OnPointerExited;

        // Unsubscribe when the anchor button leaves the visual tree (e.g. recycled row).
        void OnUnloaded(object source, RoutedEventArgs args)
        {
            // Removes the row handlers so a recycled row does not keep updating a button it no
            // longer holds, then waits for the next load to attach to whichever row the button is
            // in then.
            moreActionsBtn.Unloaded -= OnUnloaded;
            row.PointerEntered -= OnPointerEntered;
            row.PointerExited -= OnPointerExited;
            moreActionsBtn.Loaded += RowHover_Loaded;
        }

        moreActionsBtn.Unloaded += OnUnloaded;
    }

    /// <summary>
    /// The button is shown if either ActionButtonAlwaysVisible or the stored hover state is true,
    /// and hidden otherwise; every show or hide in this file goes through here.
    /// </summary>
    private static void UpdateActionButtonVisibility(
        Button moreActionsBtn)
    {
        if (GetActionButtonAlwaysVisible(moreActionsBtn) || GetIsPointerOverRow(moreActionsBtn))
        {
            ShowActionButton(moreActionsBtn);
        }
        else
        {
            HideActionButton(moreActionsBtn);
        }
    }

    /// <summary>
    /// Visibility is done with Opacity and hit testing rather than Visibility, so the button keeps
    /// its place in the layout and the row does not reflow on hover.
    /// </summary>
    private static void ShowActionButton(Button moreActionsBtn)
    {
        moreActionsBtn.Opacity = 1;
        moreActionsBtn.IsHitTestVisible = true;
    }

    private static void HideActionButton(
        Button moreActionsBtn)
    {
        moreActionsBtn.Opacity = 0;

        // Without this, apparently the button can sometimes still receive hover events
        moreActionsBtn.IsHitTestVisible = false;
    }
    #endregion

    #region Generic utility methods
    /// <summary>
    /// Checks the starting element itself before walking up through VisualTreeHelper.GetParent;
    /// returns the nearest match or null when the root is reached without one.
    /// </summary>
    private static T? FindParent<T>(DependencyObject childElement) where T : DependencyObject
    {
        var current = childElement;
        while (current != null)
        {
            if (current is T found)
            {
                return found;
            }
            current = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(current);
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Toggling this moves the control into or out of the loading visual state.
    /// </summary>
    public bool IsLoading
    {
        get
        {
            return (bool)GetValue(IsLoadingProperty);
        }
        set
        {
            SetValue(IsLoadingProperty, value);
        }
    }

    /// <summary>
    /// Only affects tables with more than four columns; see RebuildColumns for how it picks the
    /// scroll bar mode.
    /// </summary>
    public bool AlwaysShowHorizontalScrollBar
    {
        get
        {
            return (bool)GetValue(AlwaysShowHorizontalScrollBarProperty);
        }
        set
        {
            SetValue(AlwaysShowHorizontalScrollBarProperty, value);
        }
    }

    /// <summary>
    /// When true, a table with columns but no items shows the list view state instead of an empty
    /// grid.
    /// </summary>
    public bool HideTableIfEmpty
    {
        get
        {
            return (bool)GetValue(HideTableIfEmptyProperty);
        }
        set
        {
            SetValue(HideTableIfEmptyProperty, value);
        }
    }

    /// <summary>
    /// Read by the bindings that highlightable SearchResultText cells create against this control;
    /// the control itself has no change callback for it.
    /// </summary>
    public string SearchText
    {
        get
        {
            return (string)GetValue(SearchTextProperty);
        }
        set
        {
            SetValue(SearchTextProperty, value);
        }
    }

    /// <summary>
    /// Adds an image slot to the primary cell; changing it regenerates the primary column.
    /// </summary>
    public bool ShowImages
    {
        get
        {
            return (bool)GetValue(ShowImagesProperty);
        }
        set
        {
            SetValue(ShowImagesProperty, value);
        }
    }

    /// <summary>
    /// Chooses between the circular image with a badge and a plain square image when images are
    /// shown.
    /// </summary>
    public bool UseAvatarStyleImage
    {
        get
        {
            return (bool)GetValue(UseAvatarStyleImageProperty);
        }
        set
        {
            SetValue(UseAvatarStyleImageProperty, value);
        }
    }

    /// <summary>
    /// Adds a per-row selection checkbox to the primary cell and a select-all header style.
    /// </summary>
    public bool ShowCheckboxes
    {
        get
        {
            return (bool)GetValue(ShowCheckboxesProperty);
        }
        set
        {
            SetValue(ShowCheckboxesProperty, value);
        }
    }

    public double RowHeight
    {
        get
        {
            return (double)GetValue(RowHeightProperty);
        }
        set
        {
            SetValue(RowHeightProperty, value);
        }
    }

    public double ColumnMinWidth
    {
        get
        {
            return (double)GetValue(ColumnMinWidthProperty);
        }
        set
        {
            SetValue(ColumnMinWidthProperty, value);
        }
    }

    public bool IsSortingEnabled
    {
        get
        {
            return (bool)GetValue(IsSortingEnabledProperty);
        }
        set
        {
            SetValue(IsSortingEnabledProperty, value);
        }
    }

    /// <summary>
    /// Actions offered in each row's flyout. An empty sequence removes the row-actions button from
    /// the primary cell.
    /// </summary>
    public IEnumerable<EMRowFlyoutAction> RowMoreActions
    {
        get
        {
            return (IEnumerable<EMRowFlyoutAction>)GetValue(RowMoreActionsProperty);
        }

        set
        {
            SetValue(RowMoreActionsProperty, value);
        }
    }

    /// <summary>
    /// Sorting is offered for a column only when this command's CanExecute accepts the column with
    /// ascending order; the Sorting handler then executes it with the chosen direction.
    /// </summary>
    public ICommand? SortCommand
    {
        get
        {
            return (ICommand?)GetValue(SortCommandProperty);
        }
        set
        {
            SetValue(SortCommandProperty, value);
        }
    }

    /// <summary>
    /// Column definitions in display order; the first one always becomes the composite primary
    /// column and the rest become text columns.
    /// </summary>
    public IEnumerable<EMDataTableColumn> Columns
    {
        get
        {
            return (IEnumerable<EMDataTableColumn>)GetValue(ColumnsProperty);
        }
        set
        {
            SetValue(ColumnsProperty, value);
        }
    }

    /// <summary>
    /// Shared by the DataGrid and the list view; assigned to both only once the control is loaded.
    /// </summary>
    public IEnumerable ItemsSource
    {
        get
        {
            return (IEnumerable)GetValue(ItemsSourceProperty);
        }
        set
        {
            SetValue(ItemsSourceProperty, value);
        }
    }

    /// <summary>
    /// Switches cells to their editor templates where columns supply them, adds the error icon to
    /// the primary cell and suppresses row clicks.
    /// </summary>
    public bool IsEditMode
    {
        get
        {
            return (bool)GetValue(IsEditModeProperty);
        }
        set
        {
            SetValue(IsEditModeProperty, value);
        }
    }

    /// <summary>
    /// Every property callback below casts the sender to EMDataTableView, since each property is
    /// registered only for this type. Most of the methods they call return early until the control
    /// is loaded, and OnLoaded catches up.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.Register(
            nameof(IsLoading),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).UpdateVisualState()));

    /// <summary>
    /// Changing this rebuilds all columns, because the scroll bar mode is set during the rebuild.
    /// </summary>
    public static readonly DependencyProperty AlwaysShowHorizontalScrollBarProperty =
        DependencyProperty.Register(
            nameof(AlwaysShowHorizontalScrollBar),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).RebuildColumns()));

    /// <summary>
    /// Defaults to true, unlike the other flags.
    /// </summary>
    public static readonly DependencyProperty HideTableIfEmptyProperty =
        DependencyProperty.Register(
            nameof(HideTableIfEmpty),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(true, (d, _) => ((EMDataTableView)d).UpdateVisualState()));

    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register(
            nameof(SearchText),
            typeof(string),
            typeof(EMDataTableView),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// ShowImages, UseAvatarStyleImage, ShowCheckboxes and RowMoreActions all change only the
    /// primary cell's layout, so they regenerate just the first grid column.
    /// </summary>
    public static readonly DependencyProperty ShowImagesProperty =
        DependencyProperty.Register(
            nameof(ShowImages),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).RebuildPrimaryColumn()));

    public static readonly DependencyProperty UseAvatarStyleImageProperty =
        DependencyProperty.Register(
            nameof(UseAvatarStyleImage),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(true, (d, _) => ((EMDataTableView)d).RebuildPrimaryColumn()));

    public static readonly DependencyProperty ShowCheckboxesProperty =
        DependencyProperty.Register(
            nameof(ShowCheckboxes),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).RebuildPrimaryColumn()));

    public static readonly DependencyProperty RowHeightProperty =
        DependencyProperty.Register(
            nameof(RowHeight),
            typeof(double),
            typeof(EMDataTableView),
            new PropertyMetadata(40.0));

    /// <summary>
    /// Existing columns are updated in place; new columns pick up the value when created.
    /// </summary>
    public static readonly DependencyProperty ColumnMinWidthProperty =
        DependencyProperty.Register(
            nameof(ColumnMinWidth),
            typeof(double),
            typeof(EMDataTableView),
            new PropertyMetadata(0.0, (d, _) => ((EMDataTableView)d).UpdateColumnMinWidth()));

    /// <summary>
    /// IsSortingEnabled and SortCommand both feed the CanUserSort calculation, so either change
    /// re-evaluates it for every column.
    /// </summary>
    public static readonly DependencyProperty IsSortingEnabledProperty =
        DependencyProperty.Register(
            nameof(IsSortingEnabled),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).UpdateColumnsSortability()));

    public static readonly DependencyProperty RowMoreActionsProperty =
        DependencyProperty.Register(
            nameof(RowMoreActions),
            typeof(IEnumerable<EMRowFlyoutAction>),
            typeof(EMDataTableView),
            new PropertyMetadata(Enumerable.Empty<EMRowFlyoutAction>(), (d, _) => ((EMDataTableView)d).RebuildPrimaryColumn()));

    public static readonly DependencyProperty SortCommandProperty =
        DependencyProperty.Register(
            nameof(SortCommand),
            typeof(ICommand),
            typeof(EMDataTableView),
            new PropertyMetadata(null, (d, _) => ((EMDataTableView)d).UpdateColumnsSortability()));

    /// <summary>
    /// New columns rebuild the grid and can switch between grid and list view, since
    /// UpdateVisualState only shows the grid when columns exist.
    /// </summary>
    public static readonly DependencyProperty ColumnsProperty =
        DependencyProperty.Register(
            nameof(Columns),
            typeof(IEnumerable<EMDataTableColumn>),
            typeof(EMDataTableView),
            new PropertyMetadata(
                Enumerable.Empty<EMDataTableColumn>(),
                (d, _) =>
                {
                    ((EMDataTableView)d).RebuildColumns();
                    ((EMDataTableView)d).UpdateVisualState();
                }));

    /// <summary>
    /// A new item source is pushed to both views, and sort indicators are refreshed from the column
    /// definitions before the visual state is chosen for the new item count.
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register(
            nameof(ItemsSource),
            typeof(IEnumerable),
            typeof(EMDataTableView),
            new PropertyMetadata(
                new List<object>(),
                (d, _) =>
                {
                    ((EMDataTableView)d).UpdateItemsSource();
                    ((EMDataTableView)d).UpdateSortIndicators();
                    ((EMDataTableView)d).UpdateVisualState();
                }));

    /// <summary>
    /// Toggling edit mode regenerates templates and re-creates rows; see ApplyEditMode.
    /// </summary>
    public static readonly DependencyProperty IsEditModeProperty =
        DependencyProperty.Register(
            nameof(IsEditMode),
            typeof(bool),
            typeof(EMDataTableView),
            new PropertyMetadata(false, (d, _) => ((EMDataTableView)d).ApplyEditMode()));

    public EMDataTableView()
    {
        this.InitializeComponent();

        // Marks the column configuration as "dirty".
        // That way, when columns get rebuilt after being finished being
        // reordered, the reordered display order can be restored.
        this.DynamicDataGrid.ColumnHeaderDragCompleted += (_, _) =>
        {
            RetainColumnWidths();
        };
        // Writes a user's drag reordering back onto the column definition so RestoreColumnOrder
        // can reapply it after a rebuild.
        this.DynamicDataGrid.ColumnDisplayIndexChanged += (_, e) =>
        {
            RetainColumnDisplayIndex(e.Column);
        };
    }

    /// <summary>
    /// Assigned to the select-all header checkbox when that checkbox loads, so it must be set
    /// before the header appears to take effect.
    /// </summary>
    public ICommand? SelectAllCommand { get; set; }
    public ICommand? RowClickCommand { get; set; }

    private int _selectionCount;
    /// <summary>
    /// Each assignment, even of the same value, resyncs the select-all checkbox.
    /// </summary>
    public int SelectionCount
    {
        get => _selectionCount;
        set
        {
            _selectionCount = value;
            OnSelectionCountChanged();
        }
    }

    private void OnSelectionCountChanged()
    {
        if (_selectAllCheckBox != null)
        {
            // Three-state result: zero selected gives unchecked, a count equal to the number of
            // items whose IsSelectionEnabled is true gives checked, and anything else gives
            // indeterminate. For example, with five items of which three can be selected, a count
            // of 3 checks the box and a count of 2 makes it indeterminate.
            _selectAllCheckBox.IsChecked = _selectionCount switch
            {
                0 => false,
                _ when _selectionCount == ((IEnumerable<object>)ItemsSource).Count(item => item is IEMSelectable { IsSelectionEnabled: true }) => true,
                _ => null
            };
        }
    }

    private void UpdateColumnsSortability()
    {
        // Columns whose Tag is not an EMDataTableColumn are left as they are.
        foreach (DataGridColumn gridColumn in this.DynamicDataGrid.Columns)
        {
            if (gridColumn.Tag is not EMDataTableColumn col)
            {
                continue;
            }

            // The command is probed with the column and ascending order; a null SortCommand
            // disables sorting for every column.
            gridColumn.CanUserSort = IsSortingEnabled && col.IsSortable && (SortCommand?.CanExecute((col, true)) ?? false);
        }
    }

    /// <summary>
    /// Copies each definition's IsSortAscending onto its grid column: true shows ascending, false
    /// descending and null no arrow.
    /// </summary>
    private void UpdateSortIndicators()
    {
        if (!IsLoaded)
        {
            return;
        }

        if (this.DynamicDataGrid == null)
        {
            return;
        }

        foreach (DataGridColumn gridColumn in this.DynamicDataGrid.Columns)
        {
            if (gridColumn.Tag is not EMDataTableColumn col)
            {
                continue;
            }

            gridColumn.SortDirection = col.IsSortAscending switch
            {
                true => DataGridSortDirection.Ascending,
                false => DataGridSortDirection.Descending,
                _ => null,
            };
        }
    }

    /// <summary>
    /// Remembers the scroll bar already pinned so repeated rebuilds do not register a second
    /// property callback on it.
    /// </summary>
    private ScrollBar? _pinnedScrollBar;

    /// <summary>
    /// Forces the DataGrid's horizontal ScrollBar to stay visible,
    /// preventing it from auto-hiding after a delay.
    /// </summary>
    private void PinHorizontalScrollBar()
    {
        // The first horizontal ScrollBar found among the grid's descendants is taken as the grid's
        // horizontal bar.
        var hScrollBar = this.DynamicDataGrid
            .GetDescendantsOfType<ScrollBar>()
            .FirstOrDefault(sb => sb.Orientation == Orientation.Horizontal);

        if (hScrollBar == null || hScrollBar == _pinnedScrollBar)
        {
            return;
        }

        _pinnedScrollBar = hScrollBar;
        KeepIndicatorVisible(hScrollBar);
        // The callback re-forces the indicator whenever the scroll bar changes its indicator mode,
        // which is what the auto-hide behaviour does.
        hScrollBar.RegisterPropertyChangedCallback(
            ScrollBar.IndicatorModeProperty,
            (_, _) => KeepIndicatorVisible(hScrollBar));
    }

    /// <summary>
    /// Switches the scroll bar back to the mouse indicator whenever
    /// its indicator has been turned off.
    /// </summary>
    private static void KeepIndicatorVisible(ScrollBar scrollBar)
    {
        if (scrollBar.IndicatorMode == ScrollingIndicatorMode.None)
        {
            scrollBar.IndicatorMode = ScrollingIndicatorMode.MouseIndicator;
        }
    }

    /// <summary>
    /// True while RestoreColumnOrder assigns display indexes, so the change events this raises are
    /// not written back onto the definitions.
    /// </summary>
    private bool _isRestoringColumnOrder;

    /// <summary>
    /// Copies each grid column's rendered width onto the definition at the same position so a later
    /// rebuild uses it as a fixed Width. Positions follow the grid's Columns collection, which
    /// matches creation order rather than display order.
    /// </summary>
    private void RetainColumnWidths()
    {
        if (_isRestoringColumnOrder)
        {
            return;
        }

        var columns = Columns.ToArray();
        // A count mismatch means the grid does not currently reflect Columns, so matching by
        // position would pair the wrong columns.
        if (columns.Length != this.DynamicDataGrid.Columns.Count)
        {
            return;
        }

        for (int idx = 0; idx < columns.Length; idx++)
        {
            columns[idx].Width = this.DynamicDataGrid.Columns[idx].ActualWidth;
        }
    }

    private void RetainColumnDisplayIndex(DataGridColumn gridColumn)
    {
        if (_isRestoringColumnOrder)
        {
            return;
        }

        if (gridColumn.Tag is EMDataTableColumn col)
        {
            col.DisplayIndex = gridColumn.DisplayIndex;
        }
    }

    /// <summary>
    /// Applied to every grid column, including the primary one.
    /// </summary>
    private void UpdateColumnMinWidth()
    {
        foreach (DataGridColumn gridColumn in this.DynamicDataGrid.Columns)
        {
            gridColumn.MinWidth = this.ColumnMinWidth;
        }
    }

    /// <summary>
    /// Chosen in a fixed order: loading wins, then the grid, then the list view as the fallback.
    /// For example, with columns set, HideTableIfEmpty true and zero items, the grid branch is
    /// skipped and the list view state is shown.
    /// </summary>
    private void UpdateVisualState()
    {
        if (!this.IsLoaded)
        {
            return;
        }

        if (IsLoading)
        {
            VisualStateManager.GoToState(this, nameof(this.LoadingState), false);
            return;
        }

        if (Columns.Any())
        {
            // A "Grid" with no rows visible except the header row looks a bit odd.
            // So suppress the "Grid" even if the columns have been set.
            if (!HideTableIfEmpty || ItemsSource.Cast<object>().Any())
            {
                VisualStateManager.GoToState(this, nameof(this.DataGridState), false);
                return;
            }
        }

        VisualStateManager.GoToState(this, nameof(this.ListViewState), false);
    }

    /// <summary>
    /// Before load this does nothing; OnLoaded calls it so the first assignment happens once the
    /// views exist.
    /// </summary>
    private void UpdateItemsSource()
    {
        if (!IsLoaded)
        {
            return;
        }

        DynamicDataGrid.ItemsSource = ItemsSource;
        SimpleListView.ItemsSource = ItemsSource;
    }

    /// <summary>
    /// Recreates the primary column so it reflects the current display options.
    /// </summary>
    private void RebuildPrimaryColumn()
    {
        // Does nothing until a full RebuildColumns has produced grid columns, since it only swaps
        // column 0.
        if (!IsLoaded || !Columns.Any() || DynamicDataGrid.Columns.Count == 0)
        {
            return;
        }

        // Uses the same more-than-four-columns rule as RebuildColumns so the replacement column
        // sizes like the one it replaces; for example, with five definitions the width is
        // SizeToHeader, with four it is one star.
        bool hasAnyActions = Columns.Count() > 4;

        var autoSizeWidth = hasAnyActions
            ? DataGridLength.SizeToHeader
            : new DataGridLength(1, DataGridLengthUnitType.Star);

        var primaryCol = Columns.First();
        var gridColumn = CreatePrimaryColumn(primaryCol, autoSizeWidth);
        // Remove-then-insert at index 0 keeps the primary column first and the other columns
        // untouched.
        DynamicDataGrid.Columns.RemoveAt(0);
        DynamicDataGrid.Columns.Insert(0, gridColumn);

        UpdateSortIndicators();
    }

    /// <summary>
    /// XML namespaces used to write the generated XAML. The element namespaces here must match the
    /// prefixes declared on each generated DataTemplate, or XamlReader cannot resolve the types.
    /// </summary>
    private static readonly XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private static readonly XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
    private static readonly XNamespace view = "using:SeltaVo.View";
    private static readonly XNamespace local = "using:SeltaVo.View.Controls.EM";
    private static readonly XNamespace designSystem = "using:Tortenex.CrmDesktop.Views.Controls.DesignSystem";
    private static readonly XNamespace conv = "using:SeltaVo.View.Converter";
    private static readonly XNamespace controls = "using:SeltaVo.View.Controls";
    private static readonly XNamespace multiSelect = "using:SeltaVo.View.Controls.MultiSelectComboBox";

    /// <summary>
    /// Wraps a column's editor XAML in a DataTemplate that declares the prefixes editor cells may
    /// use, serialises it and parses it with XamlReader.
    /// </summary>
    private static DataTemplate WrapInTemplate(XElement content) =>
        (DataTemplate)XamlReader.Load(
            new XElement(presentation + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "controls", controls),
                new XAttribute(XNamespace.Xmlns + "conv", conv),
                new XAttribute(XNamespace.Xmlns + "multiSelect", multiSelect),
                new XAttribute(XNamespace.Xmlns + "x", xaml),
                content).ToString());

    /// <summary>
    /// Outside edit mode a fresh text template is built on every call; in edit mode the parsed
    /// editor template is cached on the column so each editor's XAML is parsed once.
    /// </summary>
    private DataTemplate CellTemplateFor(EMDataTableColumn col)
    {
        if (!IsEditMode)
        {
            return CreateTextCellTemplate(col);
        }
        if (col.EditorCellTemplate is { } cached)
        {
            return cached;
        }
        if (col.EditorCell is { } editorCell)
        {
            var template = WrapInTemplate(editorCell);
            col.EditorCellTemplate = template;
            return template;
        }
        // Fallback: columns without an EditorCell render as text
        return CreateTextCellTemplate(col);
    }

    /// <summary>
    /// The order matters: the primary column is regenerated first (error icon, editor cell, no
    /// action button in edit mode), then the other columns swap templates, and clearing and
    /// reassigning the item source makes the grid re-create its rows with the new templates.
    /// </summary>
    private void ApplyEditMode()
    {
        if (!IsLoaded)
        {
            return;
        }
        RebuildPrimaryColumn();
        ApplyEditModeToCells();
        DynamicDataGrid.ItemsSource = null;
        UpdateItemsSource();
    }

    /// <summary>
    /// Column 0 is skipped because RebuildPrimaryColumn already builds it for the current mode;
    /// focus on interaction is only allowed while editing so editor controls can take input.
    /// </summary>
    private void ApplyEditModeToCells()
    {
        DynamicDataGrid.AllowFocusOnInteraction = IsEditMode;

        foreach (var gridColumn in DynamicDataGrid.Columns.Skip(1))
        {
            if (gridColumn is DataGridTemplateColumn templateColumn
                && templateColumn.Tag is EMDataTableColumn col)
            {
                templateColumn.CellTemplate = CellTemplateFor(col);
            }
        }
    }

    /// <summary>
    /// Fully regenerates the grid's columns from Columns; with an empty Columns the existing grid
    /// columns are left in place.
    /// </summary>
    private void RebuildColumns()
    {
        if (!IsLoaded)
        {
            return;
        }

        if (Columns.Any())
        {
            DynamicDataGrid.Columns.Clear();

            // More than four columns switches to the wide layout: horizontal scrolling,
            // header-sized widths and a frozen first column. With four or fewer, columns share the
            // width by star sizing and horizontal scrolling is disabled.
            bool hasAnyActions = Columns.Count() > 4;
            // Yields Visible for a wide table with AlwaysShowHorizontalScrollBar, Auto for a wide
            // table without it, and Disabled otherwise.
            DynamicDataGrid.HorizontalScrollBarVisibility =
                hasAnyActions
                    ? AlwaysShowHorizontalScrollBar
                        ? ScrollBarVisibility.Visible
                        : ScrollBarVisibility.Auto
                    : ScrollBarVisibility.Disabled;

            if (AlwaysShowHorizontalScrollBar)
            {
                // Queued at low priority so the search for the scroll bar runs after the current
                // rebuild work, and does not block it.
                DispatcherQueue.TryEnqueue(
                    Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
                    PinHorizontalScrollBar);
            }

            var autoSizeWidth = hasAnyActions
                ? DataGridLength.SizeToHeader
                : new DataGridLength(1, DataGridLengthUnitType.Star);

            DynamicDataGrid.FrozenColumnCount = hasAnyActions ? 1 : 0;

            var primaryCol = Columns.First();
            // The primary column is always built first so its index is 0, which
            // RebuildPrimaryColumn and ApplyEditModeToCells rely on.
            DynamicDataGrid.Columns.Add(CreatePrimaryColumn(primaryCol, autoSizeWidth));

            foreach (var col in Columns.Skip(1))
            {
                DynamicDataGrid.Columns.Add(
                    CreateTextColumn(col, autoSizeWidth));
            }

            // Restoring order, sort arrows and edit templates after all columns exist, so each
            // step sees the full set of columns.
            RestoreColumnOrder();
            UpdateSortIndicators();
            ApplyEditModeToCells();
        }
    }

    /// <summary>
    /// Reapplies saved DisplayIndex values from the definitions. Definitions without one, or with
    /// one at or beyond the column count, keep their natural position.
    /// </summary>
    private void RestoreColumnOrder()
    {
        var columns = Columns.ToArray();
        if (columns.Length != DynamicDataGrid.Columns.Count)
        {
            return;
        }

        // Sorting by the saved index assigns the lowest target positions first, so later
        // assignments are less likely to displace columns already placed. For example, with three
        // definitions holding null, 0 and 5, only the second qualifies and moves to position 0,
        // while 5 is out of range and skipped.
        var reorderDefinedColumns = Enumerable.Range(0, columns.Length)
            .Where(i => columns[i].DisplayIndex is { } index && index < columns.Length)
            .OrderBy(i => columns[i].DisplayIndex);

        _isRestoringColumnOrder = true;
        foreach (int idx in reorderDefinedColumns)
        {
            this.DynamicDataGrid.Columns[idx].DisplayIndex = columns[idx].DisplayIndex!.Value;
        }

        _isRestoringColumnOrder = false;
    }

    /// <summary>
    /// Builds the composite first column: optional checkbox, optional image, the text or editor
    /// cell, an edit-mode error icon and the row-actions button, each in its own grid column.
    /// </summary>
    private DataGridTemplateColumn CreatePrimaryColumn(
        EMDataTableColumn primaryCol,
        DataGridLength columnWidth)
    {
        bool _hasCheckbox = this.ShowCheckboxes;
        bool _hasImage = ShowImages;
        // The actions button is only offered outside edit mode and only when RowMoreActions has at
        // least one entry.
        bool _hasHoverButton = RowMoreActions.Any() && !IsEditMode;

        int columnIndex = 0;
        // Grid column indexes are handed out in slot order and skip absent slots. For example,
        // with checkbox, image and actions but no edit mode, the checkbox is 0, the image 1, the
        // text 2 and the actions 3.
        int? _checkboxIndex = _hasCheckbox ? columnIndex++ : null;
        int? _imageIndex = _hasImage ? columnIndex++ : null;
        int textIndex = columnIndex++;
        int? _editIconIndex = IsEditMode ? columnIndex++ : null;
        int? actionsIndex = _hasHoverButton ? columnIndex : null;

        // Column definitions are listed in the same order as the indexes above, with only the text
        // slot star-sized so it absorbs remaining width; the example above gives "Auto, Auto, *,
        // Auto".
        var widths = new List<string>();
        if (_hasCheckbox) widths.Add("Auto");
        if (_hasImage) widths.Add("Auto");
        widths.Add("*");
        if (IsEditMode) widths.Add("Auto");
        if (_hasHoverButton) widths.Add("Auto");

        // The row background turns to the critical brush when the item's HasError is true; see
        // CreateRowErrorBackground.
        var gridElem = new XElement(presentation + "Grid",
           new XAttribute("ColumnDefinitions", string.Join(", ", widths)),
           new XAttribute("Padding", "13,0,0,0"),
           new XAttribute("Margin", RowErrorInset),
           CreateRowErrorBackground());

        if (_hasCheckbox)
        {
            // Two-way IsChecked writes selection back to the row item; IsEnabled follows the
            // item's IsSelectionEnabled, which is also what the select-all count compares against.
            gridElem.Add(new XElement(presentation + "CheckBox",
                new XAttribute("Grid.Column", _checkboxIndex!),
                new XAttribute("Command", "{Binding SelectionChangedCommand}"),
                new XAttribute("IsChecked", "{Binding IsSelected, Mode=TwoWay}"),
                new XAttribute("IsEnabled", "{Binding IsSelectionEnabled, Mode=OneWay}"),
                new XAttribute("VerticalAlignment", "Center"),
                new XAttribute("Margin", "0,0,16,0"),
                new XAttribute("MinWidth", "0"),
                new XAttribute("MinHeight", "0"),
                new XAttribute("Padding", "0")));
        }

        if (_hasImage)
        {
            var imageElem = UseAvatarStyleImage
                ? new XElement(presentation + "Grid",
                     // An avatar-style image shows a circular profile picture with a small
                     // badge image in the bottom right corner.
                     new XAttribute("Width", "34"),
                     new XAttribute("Height", "34"),
                     new XElement(presentation + "Ellipse",
                         // Outer border
                         new XAttribute("Width", "32"),
                         new XAttribute("Height", "32"),
                         new XAttribute("VerticalAlignment", "Top"),
                         new XAttribute("HorizontalAlignment", "Left"),
                         new XElement(presentation + "Ellipse.Fill",
                             // Inner image
                             new XElement(presentation + "ImageBrush",
                                 new XAttribute("ImageSource", "{Binding Avatar}"),
                                 new XAttribute("Stretch", "UniformToFill")))
                         ),
                     new XElement(presentation + "Image",
                        new XAttribute("Width", "16"),
                        new XAttribute("Height", "16"),
                        new XAttribute("VerticalAlignment", "Bottom"),
                        new XAttribute("HorizontalAlignment", "Right"),
                        new XAttribute("Source", "{Binding Badge}")))
                : new XElement(presentation + "Border",
                      new XAttribute("Width", "32"),
                      new XAttribute("Height", "32"),
                      new XElement(presentation + "Image",
                          new XAttribute("Stretch", "Uniform"),
                          new XAttribute("Source", "{Binding Avatar}")));
            // Position and spacing are added after choosing the element, so both image styles
            // share them.
            imageElem.Add(
                new XAttribute("Grid.Column", _imageIndex!),
                new XAttribute("Margin", "0,0,16,0"),
                new XAttribute("VerticalAlignment", "Center")
            );
            gridElem.Add(imageElem);
        }

        var textElem = new XElement(
            view + "SearchResultText",
            new XAttribute("Grid.Column", textIndex),
            new XAttribute("Text", "{Binding " + primaryCol.BindingPath + "}"),
            new XAttribute("SearchTextFontWeight", "Bold"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("FontSize", "14"),
            new XAttribute("TextTrimming", "CharacterEllipsis"),
            // Margin required to keep text from overlapping windows scroll bars.
            new XAttribute("Margin", "0,0,11,0"));

        // Highlightable text gets the attached flag so it binds to this table's SearchText once
        // loaded.
        if (primaryCol.IsHighlightable)
        {
            textElem.Add(new XAttribute(local + "EMDataTableView.BindToParentSearchText", "True"));
        }

        if (IsEditMode && primaryCol.EditorCell is { } editorCell)
        {
            // In edit mode the column's own EditorCell element replaces the text and is moved into
            // the text slot.
            editorCell.SetAttributeValue("Grid.Column", textIndex);
            gridElem.Add(editorCell);
        }
        else
        {
            gridElem.Add(textElem);
        }

        if (IsEditMode)
        {
            // The error icon is shown only for items with HasError and shows ErrorMessages as its
            // tooltip. It relies on a BooleanToVisibilityConverter resource being reachable from
            // the cell.
            gridElem.Add(new XElement(presentation + "FontIcon",
                new XAttribute("Grid.Column", _editIconIndex!),
                new XAttribute("FontFamily", "Segoe Fluent Icons"),
                new XAttribute("Glyph", "\uE783"),
                new XAttribute("Foreground", "{ThemeResource SystemFillColorCriticalBrush}"),
                new XAttribute("FontSize", "16"),
                new XAttribute("Height", "16"),
                new XAttribute("Width", "16"),
                new XAttribute("Visibility", "{Binding HasError, Converter={StaticResource BooleanToVisibilityConverter}}"),
                new XAttribute("ToolTipService.ToolTip", "{Binding ErrorMessages}"),
                new XAttribute("Margin", "5,0,11,0"),
                new XAttribute("HorizontalAlignment", "Right"),
                new XAttribute("VerticalAlignment", "Center")
            ));
        }

        if (_hasHoverButton)
        {
            // The attached flags on this button are what drive hover display, the flyout and the
            // per-row always-visible state and icon at runtime. It starts transparent and not
            // hit-testable, matching the hidden state set by HideActionButton.
            gridElem.Add(new XElement(designSystem + "DSButton",
                new XAttribute("Grid.Column", actionsIndex!),
                new XAttribute(local + "EMDataTableView.ShowOnRowHover", "True"),
                new XAttribute(local + "EMDataTableView.BindToParentActionCommand", "True"),
                new XAttribute(local + "EMDataTableView.ActionButtonAlwaysVisible", "{Binding ActionButtonAlwaysVisible}"),
                new XAttribute("DSButtonType", "IconOnly"),
                new XAttribute("DSButtonStyle", "Borderless"),
                new XAttribute("DSIconType", "More"),
                new XAttribute(local + "EMDataTableView.ActionButtonIcon", "{Binding ActionButtonIcon}"),
                new XAttribute("Opacity", "0"),
                new XAttribute("IsHitTestVisible", "False"),
                new XAttribute("Margin", "5,0,11,0"),
                new XAttribute("VerticalAlignment", "Center")
            ));
        }

        // The prefixes declared here must cover every namespace used by elements in gridElem; the
        // parsed template is then shared by all rows of the column.
        var dataTemplate = (DataTemplate)XamlReader.Load(
           new XElement(presentation + "DataTemplate",
               new XAttribute(XNamespace.Xmlns + "view", view),
               new XAttribute(XNamespace.Xmlns + "local", local),
               new XAttribute(XNamespace.Xmlns + "designSystem", designSystem),
               new XAttribute(XNamespace.Xmlns + "conv", conv),
               new XAttribute(XNamespace.Xmlns + "x", xaml),
               gridElem).ToString());

        // An explicit Width saved on the definition wins over the automatic width, so user-resized
        // columns keep their size after a rebuild.
        var dataGridTemplateColumn = new DataGridTemplateColumn
        {
            Header = primaryCol.Header,
            CellTemplate = dataTemplate,
            Width = primaryCol.Width is { } width
                ? new DataGridLength(width)
                : columnWidth,
            MinWidth = ColumnMinWidth,
            Tag = primaryCol,
            CanUserSort = IsSortingEnabled && primaryCol.IsSortable && (SortCommand?.CanExecute((primaryCol, true)) ?? false),
            IsReadOnly = true,
            SortDirection = primaryCol.IsSortAscending switch
            {
                true => DataGridSortDirection.Ascending,
                false => DataGridSortDirection.Descending,
                _ => null,
            },
        };

        if (ShowCheckboxes)
        {
            // The header style comes from this control's resources and is only applied when
            // checkboxes are shown.
            dataGridTemplateColumn.HeaderStyle = Resources["SelectAllHeaderStyle"] as Microsoft.UI.Xaml.Style;
        }
        return dataGridTemplateColumn;
    }

    /// <summary>
    /// Returns the Grid.Resources element holding a converter keyed RowErrorBackground and a
    /// Background binding on HasError that uses it. CreateTextCellTemplate later adds its status
    /// converter to this same resources element, so it must be added to the grid first.
    /// </summary>
    private static XElement[] CreateRowErrorBackground()
    {
        return
        [
            new XElement(presentation + "Grid.Resources",
                new XElement(conv + "BooleanToBrushConverter",
                    new XAttribute(xaml + "Key", "RowErrorBackground"),
                    new XAttribute("TrueValue", "{ThemeResource SystemFillColorCriticalBackgroundBrush}"),
                    new XAttribute("FalseValue", "Transparent"))),
            new XElement(presentation + "Grid.Background",
                new XElement(presentation + "Binding",
                    new XAttribute("Path", "HasError"),
                    new XAttribute("Converter", "{StaticResource RowErrorBackground}")))
        ];
    }

    /// <summary>
    /// Builds a cell with the column's bound text and, when StatusBindingPath is set, a small
    /// status badge in front of it.
    /// </summary>
    private DataTemplate CreateTextCellTemplate(EMDataTableColumn col)
    {
        bool _hasBadge = !string.IsNullOrWhiteSpace(col.StatusBindingPath);

        int columnIndex = 0;
        int? _badgeIndex = _hasBadge ? columnIndex++ : null;
        // Without a badge the text sits at index 0 in a grid with a single implicit column; with
        // one, the badge takes 0 and the text 1.
        int textIndex = columnIndex;

        var gridElem = new XElement(presentation + "Grid",
            new XAttribute("Padding", "13,0,0,0"),
            new XAttribute("Margin", RowErrorInset),
            CreateRowErrorBackground());

        if (_hasBadge)
        {
            gridElem.Add(new XAttribute("ColumnDefinitions", "Auto, *"));
            // The status converter is placed into the resources element added by
            // CreateRowErrorBackground, so the badge's StaticResource lookup finds it in the same
            // grid.
            gridElem.Element(presentation + "Grid.Resources").Add(new XElement(conv + "EMStatusIndicatorToStyleConverter",
                new XAttribute(xaml + "Key", "StatusIndicatorToStyle")));
            gridElem.Add(new XElement(presentation + "InfoBadge",
                new XAttribute("Grid.Column", _badgeIndex!),
                new XAttribute("Style", "{Binding " + col.StatusBindingPath + ", Converter={StaticResource StatusIndicatorToStyle}}"),
                new XAttribute("Width", "8"),
                new XAttribute("Height", "8"),
                new XAttribute("Margin", "0,0,8,0"),
                new XAttribute("VerticalAlignment", "Center")));
        }

        var textElem = new XElement(
            view + "SearchResultText",
            new XAttribute("Grid.Column", textIndex),
            new XAttribute("Text", "{Binding " + col.BindingPath + "}"),
            new XAttribute("SearchTextFontWeight", "Bold"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("FontSize", "14"),
            new XAttribute("TextTrimming", "CharacterEllipsis"),
            // Margin required to keep text from overlapping windows scroll bars.
            new XAttribute("Margin", "0,0,11,0"));

        if (col.IsHighlightable)
        {
            textElem.Add(new XAttribute(local + "EMDataTableView.BindToParentSearchText", "True"));
        }
        gridElem.Add(textElem);

        var dataTemplate = (DataTemplate)XamlReader.Load(
           new XElement(presentation + "DataTemplate",
               new XAttribute(XNamespace.Xmlns + "view", view),
               new XAttribute(XNamespace.Xmlns + "local", local),
               new XAttribute(XNamespace.Xmlns + "designSystem", designSystem),
               new XAttribute(XNamespace.Xmlns + "conv", conv),
               new XAttribute(XNamespace.Xmlns + "x", xaml),
               gridElem).ToString());
        return dataTemplate;
    }

    /// <summary>
    /// Every non-primary column is read-only and uses the text template here; edit mode swaps the
    /// template later through ApplyEditModeToCells.
    /// </summary>
    private DataGridTemplateColumn CreateTextColumn(EMDataTableColumn col, DataGridLength columnWidth) =>
        new DataGridTemplateColumn
        {
            Header = col.Header,
            Width = col.Width is { } width
                ? new DataGridLength(width)
                : columnWidth,
            MinWidth = ColumnMinWidth,
            IsReadOnly = true,
            CellTemplate = CreateTextCellTemplate(col),
            Tag = col,
            CanUserSort = IsSortingEnabled && col.IsSortable && (SortCommand?.CanExecute((col, true)) ?? false),
            SortDirection = col.IsSortAscending switch
            {
                true => DataGridSortDirection.Ascending,
                false => DataGridSortDirection.Descending,
                _ => null,
            },
        };

    /// <summary>
    /// Removing before adding keeps a single subscription per handler when the control is loaded
    /// more than once. The order matters: the item source is set first, then columns are rebuilt,
    /// then the state is chosen from both.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        DynamicDataGrid.SelectionChanged -= DynamicDataGrid_SelectionChanged;
        DynamicDataGrid.SelectionChanged += DynamicDataGrid_SelectionChanged;
        DynamicDataGrid.Sorting -= DynamicDataGrid_Sorting;
        DynamicDataGrid.Sorting += DynamicDataGrid_Sorting;
        UpdateItemsSource();
        RebuildColumns();
        UpdateVisualState();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Disconnecting these handlers allows the GC to collect the DynamicDataGrid
        // immediately after the ContentDialog that contains the EMDataTableView closes.
        DynamicDataGrid.SelectionChanged -= DynamicDataGrid_SelectionChanged;
        // Only the XAML-declared handlers are removed. A later Loaded adds them back, so a
        // control that is unloaded and then reloaded still handles selection and sorting.
        DynamicDataGrid.Sorting -= DynamicDataGrid_Sorting;

        // If you don't set these to null, the binding will continue to run even though the view is disposed
        // No idea why! This is here to try to contain an apparent memory "leak", where two DataGrids bound to
        // live ViewModels are still kicking around after the screen has been closed.
        DynamicDataGrid.ItemsSource = null;
        SimpleListView.ItemsSource = null;

        // Future event subscriptions to this control shouldn't trigger methods of
        // the ViewModel that was previously bound via these commands.
        DynamicDataGrid.Columns.Clear();
        // Dropping the reference stops selection-count updates reaching a header checkbox that is
        // no longer shown, until the header checkbox loads again.
        _selectAllCheckBox = null;
    }

    /// <summary>
    /// Top and bottom inset of 2 applied to each cell grid, so the error background stops short of
    /// the row edges.
    /// </summary>
    private const string RowErrorInset = "0,2,0,2";

    private CheckBox? _selectAllCheckBox = null;

    /// <summary>
    /// The header checkbox is only reachable when it loads, so its command is attached here and its
    /// state synced with the current selection count.
    /// </summary>
    private void SelectAllCheckBox_Loaded(object sender, RoutedEventArgs e)
    {
        _selectAllCheckBox = (CheckBox)sender;
        _selectAllCheckBox.Command = SelectAllCommand;
        OnSelectionCountChanged();
    }

    private void DynamicDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // In edit mode a selection never runs RowClickCommand.
        if (IsEditMode)
        {
            return;
        }

        // Clearing SelectedItem raises SelectionChanged again with no item; that nested call exits
        // at the null check below. The reset also means the same row can be clicked again.
        var item = DynamicDataGrid.SelectedItem;
        if (item != null)
        {
            // Reset to avoid surprising-feeling observable states.
            DynamicDataGrid.SelectedItem = null;
        }

        if (item == null)
        {
            return;
        }

        // Pressing a row's action button also selects the row;
        // that selection must not count as a row click.
        var moreAction = _isMoreActionsPressed;
        // The flag is consumed on every non-null selection, so only the selection from one button
        // press is ignored.
        _isMoreActionsPressed = false;
        if (moreAction)
        {
            return;
        }

        if (RowClickCommand?.CanExecute(item) ?? false)
        {
            RowClickCommand.Execute(item);
        }
    }

    /// <summary>
    /// Toggles the clicked column between ascending and descending and clears every other column's
    /// direction. A column with null or false becomes ascending and one that was ascending becomes
    /// descending, so an unsorted column sorts ascending first. SortCommand is non-null here
    /// because CanUserSort is only true when it was available.
    /// </summary>
    private void DynamicDataGrid_Sorting(object sender, DataGridColumnEventArgs e)
    {
        var column = (EMDataTableColumn)e.Column.Tag;
        var isAscending = !(column.IsSortAscending ?? false);
        foreach (var col in this.Columns)
        {
            col.IsSortAscending = col == column
                ? isAscending
                : null;
        }

        UpdateSortIndicators();
        this.SortCommand!.Execute((column, isAscending));
    }
}
