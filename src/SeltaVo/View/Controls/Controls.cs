/*
 * Provides four pieces of view code: a list view, a list view derived from it, a lookup box and a
 * menu flyout wrapper. The list view widens its item panel to match a header grid and paints each
 * item container with alternating backgrounds and a bottom border. The derived list view keeps its
 * own SelectedItems and a bindable IList in step in both directions, watching the bound list's
 * CollectionChanged while the control is loaded. The lookup box switches visual states on pointer
 * events and can switch into a read-only mode. The flyout wrapper opens and closes a MenuFlyout
 * through an IsOpen flag and maps between two placement enums.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Utility;

namespace SeltaVo.View.Controls
{
    public class TortenexListView : ListView, INotifyPropertyChanged
    {
        /// <summary>
        /// These properties are registered with no metadata, so they have no default and no change
        /// callback; PropertyChanged is raised only by the CLR setters, not when a binding or style
        /// sets the value through SetValue.
        /// </summary>
        public static readonly DependencyProperty TopLeftContentProperty = DependencyProperty.Register("TopLeftContent", typeof(object), typeof(TortenexListView), null);
        public static readonly DependencyProperty TopContentProperty = DependencyProperty.Register("TopContent", typeof(object), typeof(TortenexListView), null);
        public static readonly DependencyProperty LeftColumnTemplateProperty = DependencyProperty.Register("LeftColumnTemplate", typeof(DataTemplate), typeof(TortenexListView), null);
        public static readonly DependencyProperty LeftColumnTemplateSelectorProperty = DependencyProperty.Register("LeftColumnTemplateSelector", typeof(DataTemplateSelector), typeof(TortenexListView), null);
        /// <summary>
        /// The default white brush is one instance, shared by every list view that keeps the
        /// default.
        /// </summary>
        public static readonly DependencyProperty PrimaryBackgroundProperty = DependencyProperty.Register("PrimaryBackground", typeof(Brush), typeof(TortenexListView), new PropertyMetadata(new SolidColorBrush(Microsoft.UI.Colors.White)));
        /// <summary>
        /// The default is read from the application resources once, when the type is first
        /// initialized; if the resource is not a SolidColorBrush, the default is null.
        /// </summary>
        public static readonly DependencyProperty AlternateBackgroundProperty = DependencyProperty.Register("AlternateBackground", typeof(Brush), typeof(TortenexListView), new PropertyMetadata(Application.Current.Resources["ColorC"] as SolidColorBrush));

        /// <summary>
        /// Both brushes are looked up once at type initialization, so later changes to the
        /// application resources are not seen here.
        /// </summary>
        static SolidColorBrush backBrush = Application.Current.Resources["ColorC"] as SolidColorBrush;
        internal static SolidColorBrush sunriseBrush = Application.Current.Resources["LightGrey"] as SolidColorBrush;
        public TortenexListView()
            : base()
        {
            // An empty transition collection replaces the default item container transitions, so
            // items appear without entrance animations.
            this.ItemContainerTransitions = new TransitionCollection();

            // Monitor size change for top header grid
            this.Loaded += TortenexListView_Loaded;
            // Unloaded detaches the header resize handler and Loaded attaches it again, so a
            // control that is reloaded resumes tracking.
            this.Unloaded += TortenexListView_Unloaded;

            // With recycling, containers are reused for other items, which is why
            // PrepareContainerForItemOverride sets the background and border again on every
            // preparation.
            this.ShowsScrollingPlaceholders = false;
            VirtualizingStackPanel.SetVirtualizationMode(this,VirtualizationMode.Recycling);
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when OnApplyTemplate
        /// has already attached it.
        /// </summary>
        private void TortenexListView_Loaded(object sender, RoutedEventArgs e)
        {
            if (_topHeaderGrid != null)
            {
                _topHeaderGrid.SizeChanged -= HeaderGrid_SizeChanged;
                _topHeaderGrid.SizeChanged += HeaderGrid_SizeChanged;
            }
        }

        private void TortenexListView_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_topHeaderGrid != null)
            {
                _topHeaderGrid.SizeChanged -= HeaderGrid_SizeChanged;
            }
        }

        /// <summary>
        /// Set in OnApplyTemplate; the stack panel is found lazily on the first header resize and
        /// then cached.
        /// </summary>
        private Grid _topHeaderGrid;
        private ItemsStackPanel _itemsStackPanel;

        protected override void OnApplyTemplate()
        {
            // If the template has no grid of this name, the field stays null and the items panel
            // is never resized.
            _topHeaderGrid = GetTemplateChild("PART_TopHeaderGrid") as Grid;
            if (_topHeaderGrid != null)
            {
                _topHeaderGrid.SizeChanged -= HeaderGrid_SizeChanged;
                _topHeaderGrid.SizeChanged += HeaderGrid_SizeChanged;
            }
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Copies the header grid's width to the items panel, e.g. a header 840 wide gives a panel
        /// 840 wide. If the panel search finds nothing, the field stays null and the search runs
        /// again on the next resize. If the header grid is null, width stays 0.
        /// </summary>
        private void HeaderGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = 0;
            if (_itemsStackPanel == null)
            {
                _itemsStackPanel = ViewUtils.FindChildControl<ItemsStackPanel>(this, "PART_ItemsStackPanel");
            }

            if (_topHeaderGrid != null)
            {
                width = _topHeaderGrid.ActualWidth;
            }

            if (_itemsStackPanel != null)
            {
                _itemsStackPanel.Width = width;
            }
        }

        /// <summary>
        /// The setter also raises PropertyChanged. A binding sets the value through SetValue, so it
        /// does not raise this event.
        /// </summary>
        public object TopLeftContent
        {
            get { return GetValue(TopLeftContentProperty); }
            set
            {
                SetValue(TopLeftContentProperty, value);
                NotifyPropertyChanged("TopLeftContent");
            }
        }

        public object TopContent
        {
            get { return GetValue(TopContentProperty); }
            set
            {
                SetValue(TopContentProperty, value);
                NotifyPropertyChanged("TopContent");
            }
        }

        public DataTemplate LeftColumnTemplate
        {
            get { return GetValue(LeftColumnTemplateProperty) as DataTemplate; }
            set
            {
                SetValue(LeftColumnTemplateProperty, value);
                NotifyPropertyChanged("LeftColumnTemplate");
            }
        }

        public DataTemplateSelector LeftColumnTemplateSelector
        {
            get { return GetValue(LeftColumnTemplateSelectorProperty) as DataTemplateSelector; }
            set
            {
                SetValue(LeftColumnTemplateSelectorProperty, value);
                NotifyPropertyChanged("LeftColumnTemplateSelector");
            }
        }

        /// <summary>
        /// Specifices the primary color of the ListView's items
        /// </summary>
        public Brush PrimaryBackground
        {
            get { return GetValue(PrimaryBackgroundProperty) as Brush; }
            set
            {
                SetValue(PrimaryBackgroundProperty, value);
            }
        }

        /// <summary>
        /// Specifies the alternate color of the ListView's items
        /// </summary>
        public Brush AlternateBackground
        {
            get { return GetValue(AlternateBackgroundProperty) as Brush; }
            set
            {
                SetValue(AlternateBackgroundProperty, value);
            }
        }

        /// <summary>
        /// The base preparation runs first, then the container's index picks the background. With
        /// UseAlternateColor set, indexes 0, 2, 4 get AlternateBackground and 1, 3, 5 get
        /// PrimaryBackground; with it unset, every item gets PrimaryBackground. Each item gets a
        /// 1-pixel bottom border from the theme brush, and NoLines sets the thickness back to zero.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var index = IndexFromContainer(element);
            var listViewitem = element as ListViewItem;

            if (index % 2 == 0 && UseAlternateColor == true)
            {
                listViewitem.Background = AlternateBackground;
            }
            else
            {
                listViewitem.Background = PrimaryBackground;
            }

            listViewitem.BorderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.SunriseElementBorderBrushLow);
            listViewitem.BorderThickness = new Thickness(0, 0, 0, 1);

            if (NoLines)
            {
                listViewitem.BorderThickness = new Thickness(0);
            }

        }

        /// <summary>
        /// A plain field rather than a dependency property. Changing it, or NoLines, only affects
        /// containers that are prepared afterwards.
        /// </summary>
        private bool _useAlternateColor = false;
        public bool UseAlternateColor
        {
            get
            {
                return _useAlternateColor;
            }
            set
            {
                _useAlternateColor = value;
            }
        }

        /// <summary>
        /// True only when both TopContent and TopLeftContent are non-null.
        /// </summary>
        public bool IsFixedColumnSetup
        {
            get
            {
                return this.TopContent != null && this.TopLeftContent != null;
            }
        }

        public bool NoLines { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }

    /// <summary>
    /// Adds BindableSelectedItems, an IList that mirrors the control's SelectedItems in both
    /// directions.
    /// </summary>
    public class TortenexListViewEx : TortenexListView
    {
        /// <summary>
        /// The constructor subscribes once. Loaded subscribes again, removing first, because the
        /// Unloaded handler detaches both itself and the selection handler.
        /// </summary>
        public TortenexListViewEx()
            : base()
        {
            _lastBindableList = null;
            this.SelectionChanged += CtrlSelectionChanged;
            this.Unloaded += TortenexListViewEx_Unloaded;
            this.Loaded += TortenexListViewEx_Loaded;
        }

        /// <summary>
        /// Also re-hooks the CollectionChanged of the last bound list, which Unloaded unhooked.
        /// </summary>
        private void TortenexListViewEx_Loaded(object sender, RoutedEventArgs e)
        {
            this.SelectionChanged -= CtrlSelectionChanged;
            this.SelectionChanged += CtrlSelectionChanged;
            this.Unloaded -= TortenexListViewEx_Unloaded;
            this.Unloaded += TortenexListViewEx_Unloaded;
            HookLastBindableListCollectionChanged(this);
        }

        /// <summary>
        /// Detaches everything, including this handler, so while unloaded the control no longer
        /// pushes selection changes to the bound list. Loaded attaches them again.
        /// </summary>
        private void TortenexListViewEx_Unloaded(object sender, RoutedEventArgs e)
        {
            UnhookLastBindableListCollectionChanged(this);
            this.SelectionChanged -= CtrlSelectionChanged;
            this.Unloaded -= TortenexListViewEx_Unloaded;
        }

        
        #region BindableSelectedItems
        /// <summary>
        /// The change callback rewires the collection hook and syncs SelectedItems whenever a new
        /// list instance is assigned.
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemsProperty =
            DependencyProperty.Register("BindableSelectedItems", typeof(IList), typeof(TortenexListViewEx),
                new PropertyMetadata(null, OnBindableSelectedItemsPropertyChanged));

        public IList BindableSelectedItems
        {
            get { return (IList)GetValue(BindableSelectedItemsProperty); }
            set { SetValue(BindableSelectedItemsProperty, value); }
        }

        /// <summary>
        /// Compares snapshots of the old and new lists, and only their counts choose the branch.
        /// With old [A, B] and new [A, B, C], C is selected. With old [A, B, C] and new [A], B and
        /// C are deselected. With equal counts, such as old [A] and new [B], neither branch runs
        /// and SelectedItems is left as it is.
        /// </summary>
        private static void OnBindableSelectedItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TortenexListViewEx ctrl = d as TortenexListViewEx;
            if (ctrl == null)
                return;

            // Runs before the sync, so the new list's CollectionChanged is hooked and the old
            // list's handler is removed.
            SetupLastBindableList(ctrl);

            // We have a new BindableSelectedItem list, we need to sync up our SelectedItems
            List<object> newItems = ToObjList(e.NewValue as IEnumerable);
            List<object> oldItems = ToObjList(e.OldValue as IEnumerable);

            // Did items get added?
            if (newItems.Count > oldItems.Count)
            {
                // Except uses default equality and drops duplicates, so an item listed twice is
                // added only once.
                foreach (var item in newItems.Except(oldItems))
                {
                    if (!ctrl.SelectedItems.Contains(item))
                        ctrl.SelectedItems.Add(item);
                }
            }
            // Did items get removed
            else if (newItems.Count < oldItems.Count)
            {
                foreach (var item in oldItems.Except(newItems))
                {
                    if (ctrl.SelectedItems.Contains(item))
                        ctrl.SelectedItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Unhooks the previous list, stores the current property value, then hooks it. The stored
        /// reference is needed because the property already returns the new list when the callback
        /// runs.
        /// </summary>
        private static void SetupLastBindableList(TortenexListViewEx ctrl)
        {
            ctrl.UnhookLastBindableListCollectionChanged(ctrl);

            ctrl._lastBindableList = ctrl.BindableSelectedItems;

            ctrl.HookLastBindableListCollectionChanged(ctrl);
        }

        /// <summary>
        /// The list whose CollectionChanged handler is currently attached, or was attached before
        /// Unloaded.
        /// </summary>
        private IList _lastBindableList;

        /// <summary>
        /// Lists that do not implement INotifyCollectionChanged are never hooked; their later edits
        /// reach SelectedItems only when the property is reassigned.
        /// </summary>
        private void UnhookLastBindableListCollectionChanged(TortenexListViewEx ctrl)
        {
            INotifyCollectionChanged newValue = ctrl?._lastBindableList as INotifyCollectionChanged;

            if (newValue != null)
                newValue.CollectionChanged -= ctrl.CtrlCollectionChanged;
        }

        /// <summary>
        /// Remove-then-add keeps this idempotent, since both Loaded and SetupLastBindableList call
        /// it.
        /// </summary>
        private void HookLastBindableListCollectionChanged(TortenexListViewEx ctrl)
        {
            INotifyCollectionChanged newValue = ctrl?._lastBindableList as INotifyCollectionChanged;

            if (newValue != null)
            {
                newValue.CollectionChanged -= ctrl.CtrlCollectionChanged;
                newValue.CollectionChanged += ctrl.CtrlCollectionChanged;
            }
        }

        /// <summary>
        /// Mirrors edits of the bound list into SelectedItems. Add and Remove are applied item by
        /// item, Reset clears the whole selection, and other actions such as Replace or Move do
        /// nothing. Any exception is swallowed, so a failing edit leaves the selection partly
        /// updated.
        /// </summary>
        private void CtrlCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (var item in e.NewItems)
                        {
                            // Changing SelectedItems raises SelectionChanged, and the Contains
                            // checks in CtrlSelectionChanged stop the item from being added to the
                            // bound list a second time.
                            if (!this.SelectedItems.Contains(item))
                                this.SelectedItems.Add(item);
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                        {
                            if (this.SelectedItems.Contains(item))
                                this.SelectedItems.Remove(item);
                        }
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        this.SelectedItems.Clear();
                        break;

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pushes user selection changes back into the bound list, skipping items already present
        /// or already absent. It also sets or clears IsRLSelected on items that implement the
        /// related-list interface. The control is taken from sender because the handler is attached
        /// only to this control.
        /// </summary>
        private void CtrlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TortenexListViewEx ctrl = sender as TortenexListViewEx;

            foreach (var item in e.AddedItems)
            {
                if (ctrl.BindableSelectedItems != null &&
                    !ctrl.BindableSelectedItems.Contains(item))
                    ctrl.BindableSelectedItems.Add(item);

                if (item is SeltaVo.ViewModel.Interfaces.IRelatedListSelectable)
                {
                    ((SeltaVo.ViewModel.Interfaces.IRelatedListSelectable)item).IsRLSelected = true;
                }
            }

            foreach (var item in e.RemovedItems)
            {
                if (ctrl.BindableSelectedItems != null &&
                    ctrl.BindableSelectedItems.Contains(item))
                    ctrl.BindableSelectedItems.Remove(item);

                if (item is SeltaVo.ViewModel.Interfaces.IRelatedListSelectable)
                {
                    ((SeltaVo.ViewModel.Interfaces.IRelatedListSelectable)item).IsRLSelected = false;
                }
            }
        }

        /// <summary>
        /// Copies any enumerable into a List&lt;object&gt;; null gives an empty list.
        /// </summary>
        private static List<object> ToObjList(IEnumerable input)
        {
            try
            {
                List<object> objList = new List<object>();

                if (input != null)
                {
                    IEnumerator iter = input.GetEnumerator();
                    if (iter == null)
                        return objList;

                    // The enumerator is reset before reading. Any exception during enumeration,
                    // including one from Reset, yields an empty list rather than a partial one.
                    iter.Reset();
                    while (iter.MoveNext())
                    {
                        objList.Add(iter.Current);
                    }
                }

                return objList;
            }
            catch (Exception)
            {

                return new List<object>();
            }
        }
        #endregion

    }

    public sealed partial class TortenexLookupBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only from the Text setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TortenexLookupBox), null);

        public TortenexLookupBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Exposes the inner text box so callers can work with it directly.
        /// </summary>
        public TextBox TortenexLookupTextBox
        {
            get
            {
                return LookupTextBox;
            }
        }

        public string Text
        {
            get { return this.GetValue(TextProperty) as string; }
            set
            {
                this.SetValue(TextProperty, value);
                NotifyPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Active takes precedence over hover, and otherwise the state is Normal. States change
        /// without transitions.
        /// </summary>
        void UpdateStates(bool isActive = false, bool isHover = false)
        {
            if (isActive)
                VisualStateManager.GoToState(this, "Active", false);
            else if (isHover)
                VisualStateManager.GoToState(this, "Hover", false);
            else
                VisualStateManager.GoToState(this, "Normal", false);
        }

        private void MainGrid_PointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            UpdateStates(isHover: true);
        }

        private void MainGrid_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            UpdateStates(isActive: true);
        }

        /// <summary>
        /// A release returns to Normal, not Hover, even while the pointer is still over the grid.
        /// </summary>
        private void MainGrid_PointerReleased(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            UpdateStates();
        }

        private void MainGrid_PointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            UpdateStates();
        }

        /// <summary>
        /// Sets the lookup box to the correct mode. Typically the lookup box is in edit mode.
        /// </summary>
        /// <param name="readOnlyMode">Whether the lookup box is read only mode or not</param>
        public void ChangeMode(bool readOnlyMode)
        {
            // set the interactions based on the readonly flag
            if (readOnlyMode)
            {
                // Turning off hit testing also stops the MainGrid pointer handlers, so the visual
                // state stays where it was while read-only.
                this.MainGrid.IsHitTestVisible = false;
                ControlIcon.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                LookupTextBox.IsReadOnly = true;
                // Read-only mode takes its brush from the application resources, but edit mode
                // takes it from this control's own Resources; a key that is not a SolidColorBrush
                // gives a null background.
                MainGrid.Background = Application.Current.Resources["ControlDisabledBackgroundBrush"] as SolidColorBrush;
                LookupTextBox.Background = Application.Current.Resources["ControlDisabledBackgroundBrush"] as SolidColorBrush;
            }
            else
            {
                this.MainGrid.IsHitTestVisible = true;
                ControlIcon.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                LookupTextBox.IsReadOnly = false;
                MainGrid.Background = this.Resources["TortenexSearchBoxBackgroundBrush"] as SolidColorBrush;
                LookupTextBox.Background = this.Resources["TortenexSearchBoxBackgroundBrush"] as SolidColorBrush;
            }
        }

        /// <summary>
        /// Reflects the text box directly, so it also changes if a caller sets IsReadOnly on the
        /// exposed TortenexLookupTextBox.
        /// </summary>
        public bool IsReadOnlyMode
        {
            get
            {
                return LookupTextBox.IsReadOnly;
            }
        }
    }

    /// <summary>
    /// A plain class, not a control, that owns one MenuFlyout and drives it through IsOpen.
    /// </summary>
    public class TortenexMenuFlyout
    {
        public TortenexMenuFlyout()
            : base()
        {
            _flyOut = new MenuFlyout();
            // The Closed handler resets _IsOpen when the flyout is dismissed by the user, so that
            // a later IsOpen = true is not skipped as unchanged.
            _flyOut.Closed += _flyOut_Closed;

        }

        void _flyOut_Closed(object sender, object e)
        {
            _IsOpen = false;
            if (this.Closed != null)
            {
                Closed(this, e);
            }
        }

        /// <summary>
        /// Raised with the wrapper as sender and the flyout's own event args.
        /// </summary>
        public event EventHandler<Object> Closed;

        bool _IsOpen = false;
        /// <summary>
        /// The setter acts only when the value changes. True shows the flyout at PlacementTarget,
        /// which must be set beforehand. False hides it, and the resulting Closed event is
        /// forwarded to subscribers.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _IsOpen;
            }
            set
            {
                if (_IsOpen != value)
                {
                    _IsOpen = value;
                    if (_IsOpen)
                    {
                        var vmStyle = Application.Current.Resources["TortenexMenuFlyout"] as Style;
                        // A new style based on the app's "TortenexMenuFlyout" style is built on
                        // every open and assigned to the presenter.
                        var newStyle = new Style(typeof(MenuFlyoutPresenter));
                        // If the resource is missing or is not a Style, BasedOn is null and the
                        // presenter gets an empty style.
                        newStyle.BasedOn = vmStyle;

                        _flyOut.MenuFlyoutPresenterStyle = newStyle;
                        _flyOut.ShowAt(PlacementTarget);
                    }
                    else
                    {
                        _flyOut.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// The element the flyout is shown at when IsOpen becomes true.
        /// </summary>
        public FrameworkElement PlacementTarget { get; set; }
        /// <summary>
        /// This is the flyout's own collection, so items added here appear in the menu directly.
        /// </summary>
        public IList<MenuFlyoutItemBase> Items
        {
            get
            {
                return _flyOut.Items;
            }
        }

        private MenuFlyout _flyOut;
        /// <summary>
        /// Full and Mouse map onto each other, and Left, Right, Top and Bottom map by name. For
        /// example, setting Mouse stores Full, and reading it back gives Mouse. The getter returns
        /// Top for any other flyout placement, and the setter ignores any unmapped value, leaving
        /// the placement unchanged.
        /// </summary>
        public Microsoft.UI.Xaml.Controls.Primitives.PlacementMode Placement
        {
            get
            {
                switch (_flyOut.Placement)
                {
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Left;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Top: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
                    case Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Full: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Mouse;
                    default: return Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top;
                }
            }
            set
            {
                switch (value)
                {
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Left: _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Left; break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Right: _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Right; break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Bottom: _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom; break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Top: _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Top; break;
                    case Microsoft.UI.Xaml.Controls.Primitives.PlacementMode.Mouse: _flyOut.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Full; break;
                }
            }
        }
    }
}
