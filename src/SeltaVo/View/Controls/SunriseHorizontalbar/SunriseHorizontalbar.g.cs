#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.View.Controls.SunriseHorizontalbar
{
    /// <summary>
    /// SunriseHorizontalbar.
    /// </summary>
    public partial class SunriseHorizontalbar : global::Microsoft.UI.Xaml.Controls.Control
    {
        private const string PART_GRID = "PART_Grid";
        private const string PART_SCROLLVIEWER = "PART_ScrollViewer";
        private const string PART_ITEMSCONTROL = "PART_ItemsControl";
        private const string PART_BTN_LEFT = "PART_btnLeft";
        private const string PART_BTN_RIGHT = "PART_btnRight";
        private const double CLICK_SCROLL_EXTRA_WIDTH = 50;


        private global::Microsoft.UI.Xaml.Controls.Grid _grid;
        private global::Microsoft.UI.Xaml.Controls.ScrollViewer _scrollViewer;
        private global::Microsoft.UI.Xaml.Controls.ItemsControl _itemsControl;
        private global::Microsoft.UI.Xaml.Controls.Button _btnLeft;
        private global::Microsoft.UI.Xaml.Controls.Button _btnRight;
        List<global::Microsoft.UI.Xaml.FrameworkElement> _loadedBarElements = new List<global::Microsoft.UI.Xaml.FrameworkElement>();

        public SunriseHorizontalbar()
        {
            this.DefaultStyleKey = typeof(SunriseHorizontalbar);
        }

        public string BarItemsControlName { get { return PART_ITEMSCONTROL; } }

        /// <summary>
        /// BarItemsSource.
        /// </summary>
        public global::System.Collections.IEnumerable BarItemsSource
        {
            get { return ((global::System.Collections.IEnumerable)GetValue(BarItemsSourceProperty)); }
            set { SetValue(BarItemsSourceProperty, value); }
        }

		/// <summary>
		/// Identifies the <see cref="BarItemsSource" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarItemsSourceProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(BarItemsSource),
				propertyType: typeof(global::System.Collections.IEnumerable),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(global::System.Collections.IEnumerable),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnBarItemsSource();
					}
				)
			);

        private void UpdateOnBarItemsSource()
        {
            if (_itemsControl != null)
            {
                _itemsControl.ItemsSource = BarItemsSource;
            }
        }
		/// <summary>
		/// Barbackground.
		/// </summary>
		public global::Microsoft.UI.Xaml.Media.Brush Barbackground
		{
			get { return (global::Microsoft.UI.Xaml.Media.Brush)GetValue(BarbackgroundProperty); }
			set { SetValue(BarbackgroundProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="Barbackground" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarbackgroundProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(Barbackground),
				propertyType: typeof(global::Microsoft.UI.Xaml.Media.Brush),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(global::Microsoft.UI.Xaml.Media.Brush),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnBarbackground();
					}
				)
			);

        private void UpdateOnBarbackground()
        {
            if (_grid != null)
            {
                _grid.Background = Barbackground;
            }
        }
		/// <summary>
		/// BarHeight.
		/// </summary>
		public double BarHeight
		{
			get { return (double)GetValue(BarHeightProperty); }
			set { SetValue(BarHeightProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="BarHeight" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarHeightProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(BarHeight),
				propertyType: typeof(double),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(double),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnBarHeight();
					}
				)
			);

        private void UpdateOnBarHeight()
        {
            if (_itemsControl != null)
            {
                _itemsControl.Height = BarHeight;
            }
        }
		/// <summary>
		/// BarMaxHeight.
		/// </summary>
		public double BarMaxHeight
		{
			get { return (double)GetValue(BarMaxHeightProperty); }
			set { SetValue(BarMaxHeightProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="BarMaxHeight" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarMaxHeightProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(BarMaxHeight),
				propertyType: typeof(double),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(double),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnBarMaxHeight();
					}
				)
			);

        private void UpdateOnBarMaxHeight()
        {
            if (_itemsControl != null)
            {
                _itemsControl.MaxHeight = BarMaxHeight;
            }
        }
		/// <summary>
		/// BarMinHeight.
		/// </summary>
		public double BarMinHeight
		{
			get { return (double)GetValue(BarMinHeightProperty); }
			set { SetValue(BarMinHeightProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="BarMinHeight" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarMinHeightProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(BarMinHeight),
				propertyType: typeof(double),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(double),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnBarMinHeight();
					}
				)
			);

        private void UpdateOnBarMinHeight()
        {
            if (_itemsControl != null)
            {
                _itemsControl.MinHeight = BarMinHeight;
            }
        }
		/// <summary>
		/// ItemsControlMargin.
		/// </summary>
		public Microsoft.UI.Xaml.Thickness ItemsControlMargin
		{
			get { return (Microsoft.UI.Xaml.Thickness)GetValue(ItemsControlMarginProperty); }
			set { SetValue(ItemsControlMarginProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="ItemsControlMargin" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty ItemsControlMarginProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(ItemsControlMargin),
				propertyType: typeof(Microsoft.UI.Xaml.Thickness),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: new global::Microsoft.UI.Xaml.Thickness(0),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnItemsControlMargin();
					}
				)
			);

        private void UpdateOnItemsControlMargin()
        {
            if (_itemsControl != null)
            {
                _itemsControl.Margin = ItemsControlMargin;
            }
        }
		/// <summary>
		/// ShowBar.
		/// </summary>
		public bool ShowBar
		{
			get { return (bool)GetValue(ShowBarProperty); }
			set { SetValue(ShowBarProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="ShowBar" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty ShowBarProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(ShowBar),
				propertyType: typeof(bool),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(bool),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnShowBar();
					}
				)
			);

        private void UpdateOnShowBar()
        {
            if (_grid != null)
            {
                _grid.Visibility = (ShowBar ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed);
            }
        }
		/// <summary>
		/// BarType.
		/// </summary>
		public global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType BarType
		{
			get { return (global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType)GetValue(BarTypeProperty); }
			set { SetValue(BarTypeProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="BarType" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty BarTypeProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(BarType),
				propertyType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbarType),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                    defaultValue: SunriseHorizontalbarType.None
				)
			);
        public global::Microsoft.UI.Xaml.DataTemplate BarItemTemplate { get; set; }

		/// <summary>
		/// IsBarItemsCentered.
		/// </summary>
		public bool IsBarItemsCentered
		{
			get { return (bool)GetValue(IsBarItemsCenteredProperty); }
			set { SetValue(IsBarItemsCenteredProperty, value); }
		}

		/// <summary>
		/// Identifies the <see cref="IsBarItemsCentered" /> dependency property.
		/// </summary>
		public static readonly global::Microsoft.UI.Xaml.DependencyProperty IsBarItemsCenteredProperty =
			global::Microsoft.UI.Xaml.DependencyProperty.Register(
			    name: nameof(IsBarItemsCentered),
				propertyType: typeof(bool),
				ownerType: typeof(global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar),
                typeMetadata: new global::Microsoft.UI.Xaml.PropertyMetadata(
                defaultValue: default(bool),
                propertyChangedCallback: (s, e) =>
					{
						((global::SeltaVo.View.Controls.SunriseHorizontalbar.SunriseHorizontalbar)s).UpdateOnIsBarItemsCentered();
					}
				)
			);

        private void UpdateOnIsBarItemsCentered()
        {
            if (_itemsControl != null)
            {
                _itemsControl.HorizontalAlignment = (IsBarItemsCentered ? global::Microsoft.UI.Xaml.HorizontalAlignment.Center : global::Microsoft.UI.Xaml.HorizontalAlignment.Left);
            }
        }
        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            AttachToVisualTree();
        }
        private void AttachToVisualTree()
        {
            AttachGrid();
            AttachScrollViewer();
            AttachItemsControl();
            AttachLeftButton();
            AttachRightButton();
        }

        private void AttachGrid()
        {
            if (GetTemplateChild(PART_GRID) is global::Microsoft.UI.Xaml.Controls.Grid grid)
            {
                _grid = grid;
                _grid.Background = Barbackground;
                if (ReadLocalValue(ShowBarProperty) != global::Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                {
                    _grid.Visibility = (ShowBar ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed);
                }
            }
        }

        private void AttachScrollViewer()
        {
            if (GetTemplateChild(PART_SCROLLVIEWER) is global::Microsoft.UI.Xaml.Controls.ScrollViewer scrollViewer)
            {
                _scrollViewer = scrollViewer;
                _scrollViewer.Loaded += _scrollViewer_Loaded;
                _scrollViewer.Unloaded += _scrollViewer_Unloaded;
            }
        }

        private void AttachItemsControl()
        {
            if (GetTemplateChild(PART_ITEMSCONTROL) is global::Microsoft.UI.Xaml.Controls.ItemsControl itemsControl)
            {
                _itemsControl = itemsControl;
                if (BarItemsSource != null)
                {
                    _itemsControl.ItemsSource = BarItemsSource;
                }
                if (ReadLocalValue(BarHeightProperty) != global::Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                {
                    _itemsControl.Height = BarHeight;
                }
                if (ReadLocalValue(BarMaxHeightProperty) != global::Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                {
                    _itemsControl.MaxHeight = BarMaxHeight;
                }
                if (ReadLocalValue(BarMinHeightProperty) != global::Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                {
                    _itemsControl.MinHeight = BarMinHeight;
                }

                if (ReadLocalValue(ItemsControlMarginProperty) != global::Microsoft.UI.Xaml.DependencyProperty.UnsetValue)
                {
                    _itemsControl.Margin = ItemsControlMargin;
                }
                if (BarItemTemplate != null)
                {
                    _itemsControl.ItemTemplate = BarItemTemplate;
                }
                _itemsControl.HorizontalAlignment = (IsBarItemsCentered ? global::Microsoft.UI.Xaml.HorizontalAlignment.Center : global::Microsoft.UI.Xaml.HorizontalAlignment.Stretch);
                _itemsControl.SizeChanged += ItemsControl_SizeChanged;

            }
        }

        private void ItemsControl_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            if(_itemsControl.Items != null && _itemsControl.Items.Count > 0)
            {
                _loadedBarElements.Clear();
                for(int i = 0; i < _itemsControl.Items.Count; i++)
                {
                    if (_itemsControl.ContainerFromIndex(i) is global::Microsoft.UI.Xaml.Controls.ContentPresenter itemElement)
                    {
                        _loadedBarElements.Add(itemElement);
                    }
                }

                ShowScrollIndicator();
            }
        }

        private void AttachLeftButton()
        {
            if (GetTemplateChild(PART_BTN_LEFT) is global::Microsoft.UI.Xaml.Controls.Button btnLeft)
            {
                _btnLeft = btnLeft;
                _btnLeft.Click += LeftButtonClicked;
            }
        }
        private void AttachRightButton()
        {
            if (GetTemplateChild(PART_BTN_RIGHT) is global::Microsoft.UI.Xaml.Controls.Button btnRight)
            {
                _btnRight = btnRight;
                _btnRight.Click += RightButtonClicked;
            }
        }

        private void _scrollViewer_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ViewChanged += _scrollViewer_ViewChanged;
            }
        }

        private void _scrollViewer_Unloaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ViewChanged -= _scrollViewer_ViewChanged;
            }
        }

        private void _scrollViewer_ViewChanged(object sender, global::Microsoft.UI.Xaml.Controls.ScrollViewerViewChangedEventArgs e)
        {
            ShowScrollIndicator();
        }

        private void ShowScrollIndicator()
        {
            if (_scrollViewer == null || _btnLeft == null || _btnRight == null) return;

            SeltaVo.Utils.ThreadingUtil.RunOnUI(() =>
            {
                //left
                if (_scrollViewer.HorizontalOffset <= 1)
                {
                    //scroll bar in first
                    _btnLeft.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                }
                else
                {
                    //scroll bar is not in first
                    _btnLeft.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                }

                //right
                if (Math.Abs(_scrollViewer.HorizontalOffset - _scrollViewer.ScrollableWidth) <= 1)
                {
                    //scroll bar in last
                    _btnRight.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
                }
                else
                {
                    //scroll bar is not in last
                    _btnRight.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                }
            });
        }

        private void LeftButtonClicked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Scrollbar(isRight: false);
        }

        private void RightButtonClicked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            Scrollbar(isRight: true);
        }

        private void Scrollbar(bool isRight)
        {
            if (_itemsControl == null || _scrollViewer == null) return;

            var totalLength = _itemsControl.ActualWidth;
            var visbleLength = _scrollViewer.ActualWidth;
            if(visbleLength >= totalLength)//everything visible, nothing to scroll
            {
                return;
            }

            //find last element in view
            var currentIndex = GetLastTabIndexInView();
            var visibleElementPosition = isRight ?  1 : -1;

            //calc target length and change view
            var targetValue = GetElementsLength(currentIndex + visibleElementPosition) - visbleLength + (CLICK_SCROLL_EXTRA_WIDTH * visibleElementPosition);
            targetValue = Math.Clamp(targetValue, 0, _scrollViewer.ScrollableWidth);
            _scrollViewer.ChangeView(targetValue,null,null);//animated by default
        }

        private int GetLastTabIndexInView()
        {
            if (_itemsControl == null) return 0;

            var tabIndex = 0;
            var offsetLength = Math.Ceiling(_scrollViewer.ActualWidth + _scrollViewer.HorizontalOffset - _itemsControl.Margin.Left - _itemsControl.Margin.Right);
            for(var i = 0; i<_loadedBarElements.Count; i++)
            {
                offsetLength -= _loadedBarElements[i].ActualWidth;

                if(offsetLength >= 0)
                {
                    tabIndex = i;
                    continue;
                }

                break;
            }

            return tabIndex;
        }

        private double GetElementsLength(int elementIndex)
        {
            if (_loadedBarElements.Any() == false) return 0;

            return _loadedBarElements.Take(elementIndex + 1).Sum(element => element.ActualWidth + element.Margin.Left + element.Margin.Right) + _itemsControl.Margin.Left + _itemsControl.Margin.Right;
        }
    }
}

#pragma warning restore 1591
