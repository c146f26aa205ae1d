/*
 * A user control that shows an account timeline in a list view and keeps the visible position tied
 * to view model state. It jumps to numbered sections and restores the scroll offset of a selected
 * activity after data loads. It hosts the layout settings and product filter flyouts. It loads
 * more dates when the user reaches either end of the list by wheel, touch or drag. The view model
 * is read from DataContext when the list loads, and its DataLoadComplete event enables swipe
 * gestures and starts the scroll restore, which the next view change finishes. Wheel and edge
 * handlers share the `_inChangeView` timestamp, so an edge load is skipped within 250 ms of a view
 * change or an earlier wheel step.
 */
using CommunityToolkit.WinUI;
using WinRT;

namespace SeltaVo.View.Controls.AccountOverview;

[global::WinRT.WinRTRuntimeClassName("Microsoft.UI.Xaml.IUIElementOverrides")]
public sealed partial class Timeline : global::Microsoft.UI.Xaml.Controls.UserControl {
	/// <summary>
	/// Taken from DataContext on the first list Loaded whose DataContext is a VMAccountOverview,
	/// and then kept; most handlers read it.
	/// </summary>
	private global::SeltaVo.ViewModel.Account.Overview.VMAccountOverview _vm;

	/// <summary>
	/// Settings flyout, rebuilt on every UserControl_Loaded and attached to SettingsButton.
	/// </summary>
	private global::Microsoft.UI.Xaml.Controls.Flyout? _flyout;

	/// <summary>
	/// Settings panel shown inside `_flyout`, bound to `_vm.Settings`.
	/// </summary>
	private OverviewSettings? _overSetting;

	private bool _saveClicked;

	/// <summary>
	/// Copy of the layout settings taken when the settings button is tapped, for
	/// CheckSettingsChange to compare against. The previous copy is cleaned up before it is
	/// replaced, and again on Unloaded.
	/// </summary>
	private global::SeltaVo.Model.MAccountOverviewLayout? _origSettings;

	/// <summary>
	/// Gates both Grid manipulation handlers. It is false after the list loads and after a swipe
	/// starts a load, and true once DataLoadComplete fires.
	/// </summary>
	private bool _allowManipulation;

	/// <summary>
	/// Set when data finishes loading while an activity is selected; the view-change handler uses
	/// it once to restore that activity's offset.
	/// </summary>
	private bool _dataLoadFinished;

	/// <summary>
	/// Product filter flyout, created on the first filter tap and reused after that.
	/// </summary>
	private global::Microsoft.UI.Xaml.Controls.Flyout? _filterFlyout;

	private bool _filterSaveClicked;

	/// <summary>
	/// Time of the last view change or wheel-started load. Edge handlers treat anything within 250
	/// ms as still moving and skip loading; direct manipulation completion clears it.
	/// </summary>
	private global::System.DateTime? _inChangeView;

	/// <summary>
	/// True from the start of a direct manipulation until a load started by its completion has
	/// finished scrolling. Edge loading on completion only runs while it is set.
	/// </summary>
	private bool _directStarted;

	/// <summary>
	/// Captured in ScrollViewer_Loaded. While it is null, the wheel and border handlers do nothing.
	/// </summary>
	private global::Microsoft.UI.Xaml.Controls.ScrollViewer? _mainScroll;

	/// <summary>
	/// Running vertical drag distance of the border. Its sign picks which end to load, and it is
	/// reset after each completed manipulation.
	/// </summary>
	private double _translationAmt;

	/// <summary>
	/// One-based section number. The callback runs only when the value actually changes, so setting
	/// the same number again does not scroll.
	/// </summary>
	public static readonly global::Microsoft.UI.Xaml.DependencyProperty SectionIndexProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register("SectionIndex", typeof(int), typeof(global::SeltaVo.View.Controls.AccountOverview.Timeline), new global::Microsoft.UI.Xaml.PropertyMetadata(0, delegate(global::Microsoft.UI.Xaml.DependencyObject d, global::Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs _) {
		((global::SeltaVo.View.Controls.AccountOverview.Timeline)d).ScrollToSectionIndex();
	}));

	/// <summary>
	/// The callback runs on any change, but only a change to true records positions; a change to
	/// false returns early.
	/// </summary>
	public static readonly global::Microsoft.UI.Xaml.DependencyProperty SetActivityScrollPositionProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register("SetActivityScrollPosition", typeof(bool), typeof(global::SeltaVo.View.Controls.AccountOverview.Timeline), new global::Microsoft.UI.Xaml.PropertyMetadata(false, delegate(global::Microsoft.UI.Xaml.DependencyObject d, global::Microsoft.UI.Xaml.DependencyPropertyChangedEventArgs _) {
		((global::SeltaVo.View.Controls.AccountOverview.Timeline)d).SetActivityScrollPosToVM();
	}));

	public int SectionIndex {
		get {
			return (int)GetValue(SectionIndexProperty);
		}
		set {
			SetValue(SectionIndexProperty, value);
		}
	}

	/// <summary>
	/// Converts the one-based number to an index; for example, 3 selects ExpanderItems[2], checks
	/// it and aligns it to the top. The default 0, or any value past the count, does nothing.
	/// </summary>
	private void ScrollToSectionIndex() {
		int num = SectionIndex - 1;
		if (_vm != null && _vm.ExpanderItems != null && num >= 0 && num < _vm.ExpanderItems.Count) {
			_vm.ExpanderItems[num].IsChecked = true;
			overviewListView.ScrollIntoView(_vm.ExpanderItems[num], global::Microsoft.UI.Xaml.Controls.ScrollIntoViewAlignment.Leading);
		}
	}

	public bool SetActivityScrollPosition {
		get {
			return (bool)GetValue(SetActivityScrollPositionProperty);
		}
		set {
			SetValue(SetActivityScrollPositionProperty, value);
		}
	}

	/// <summary>
	/// Records where the selected activity sits in the viewport so that the view-change handler can
	/// restore it later. It returns without changes if no scroll viewer exists or the activity's
	/// control is not in the visual tree.
	/// </summary>
	private void SetActivityScrollPosToVM() {
		if (!SetActivityScrollPosition) {
			return;
		}
		global::Microsoft.UI.Xaml.Controls.ScrollViewer scrollViewer = FindScrollViewer(overviewListView);
		if (scrollViewer == null) {
			return;
		}
		global::SeltaVo.View.Controls.AccountOverview.OverviewActivity overviewActivity = FindActivityControl(overviewListView, _vm.SelectedActivity);
		if (overviewActivity == null) {
			return;
		}
		// Transforming the origin gives the control's top-left corner in scroll viewer
		// coordinates, so Y is its distance from the top of the visible area.
		global::Windows.Foundation.Point point = overviewActivity.TransformToVisual(scrollViewer).TransformPoint(default(global::Windows.Foundation.Point));
		if (_vm != null) {
			_vm.OffsetPosition = point.Y;
			_vm.ScrollPosition = scrollViewer.VerticalOffset;
			_vm.SetTimelineActivityScrollPos = false;
		}
	}

	/// <summary>
	/// Depth-first search with an explicit stack that returns the first element whose Name matches,
	/// testing the root first. Children that are not FrameworkElements are not searched, and
	/// neither are their subtrees. It returns null when nothing matches.
	/// </summary>
	private global::Microsoft.UI.Xaml.FrameworkElement? FindByName(string name, global::Microsoft.UI.Xaml.FrameworkElement root) {
		global::System.Collections.Generic.Stack<global::Microsoft.UI.Xaml.FrameworkElement> stack = new global::System.Collections.Generic.Stack<global::Microsoft.UI.Xaml.FrameworkElement>();
		stack.Push(root);
		while (stack.Count > 0) {
			global::Microsoft.UI.Xaml.FrameworkElement frameworkElement = stack.Pop();
			if (frameworkElement.Name == name) {
				return frameworkElement;
			}
			int childrenCount = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(frameworkElement);
			for (int i = 0; i < childrenCount; i++) {
				global::Microsoft.UI.Xaml.DependencyObject child = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(frameworkElement, i);
				if (child is global::Microsoft.UI.Xaml.FrameworkElement item) {
					stack.Push(item);
				}
			}
		}
		return null;
	}

	public Timeline() {
		InitializeComponent();
		// An empty collection replaces the list's default item container transitions, so items
		// appear without animation.
		overviewListView.ItemContainerTransitions = new global::Microsoft.UI.Xaml.Media.Animation.TransitionCollection();
	}

	/// <summary>
	/// Manipulation stays blocked until the view model reports DataLoadComplete. The view model is
	/// taken from DataContext only once; the handler is attached on each Loaded and removed on Unloaded.
	/// </summary>
	private void overviewListView_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		_allowManipulation = false;
		if (_vm == null && base.DataContext != null && base.DataContext is global::SeltaVo.ViewModel.Account.Overview.VMAccountOverview) {
			_vm = base.DataContext as global::SeltaVo.ViewModel.Account.Overview.VMAccountOverview;
		}
		if (_vm != null) {
			// Removing the handler before adding it keeps one subscription when Loaded fires more
			// than once.
			_vm.DataLoadComplete -= _vm_DataLoadComplete;
			_vm.DataLoadComplete += _vm_DataLoadComplete;
		}
	}

	/// <summary>
	/// Enables swipes again. When an activity is selected, it brings that activity to the top and
	/// marks the load finished, so the resulting view change can set the exact offset.
	/// </summary>
	private void _vm_DataLoadComplete(object? sender, global::System.EventArgs e) {
		_allowManipulation = true;
		if (_vm != null && _vm.SelectedActivity != null) {
			_dataLoadFinished = true;
			overviewListView.ScrollIntoView(_vm.SelectedActivity, global::Microsoft.UI.Xaml.Controls.ScrollIntoViewAlignment.Leading);
		}
	}

	/// <summary>
	/// Depth-first search in child order that checks each child before descending into it. It
	/// returns the first ScrollViewer found, or null if there is none.
	/// </summary>
	private global::Microsoft.UI.Xaml.Controls.ScrollViewer? FindScrollViewer(global::Microsoft.UI.Xaml.DependencyObject topControl) {
		int childrenCount = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(topControl);
		global::Microsoft.UI.Xaml.Controls.ScrollViewer scrollViewer = null;
		for (int i = 0; i < childrenCount; i++) {
			global::Microsoft.UI.Xaml.DependencyObject child = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(topControl, i);
			if (child is global::Microsoft.UI.Xaml.Controls.ScrollViewer) {
				scrollViewer = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)child;
			}
			if (scrollViewer != null) {
				break;
			}
			if (global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(child) > 0) {
				scrollViewer = FindScrollViewer(child);
			}
			if (scrollViewer != null) {
				break;
			}
		}
		return scrollViewer;
	}

	/// <summary>
	/// Same search as FindScrollViewer, but it matches an OverviewActivity whose DataContext is the
	/// same object reference as selectedActivity, since == here compares object references.
	/// </summary>
	private global::SeltaVo.View.Controls.AccountOverview.OverviewActivity? FindActivityControl(global::Microsoft.UI.Xaml.DependencyObject topControl, global::SeltaVo.ViewModel.Account.Overview.VMActivityDetails selectedActivity) {
		int childrenCount = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(topControl);
		global::SeltaVo.View.Controls.AccountOverview.OverviewActivity overviewActivity = null;
		for (int i = 0; i < childrenCount; i++) {
			global::Microsoft.UI.Xaml.DependencyObject child = global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChild(topControl, i);
			if (child is global::SeltaVo.View.Controls.AccountOverview.OverviewActivity overviewActivity2 && overviewActivity2.DataContext == selectedActivity) {
				overviewActivity = overviewActivity2;
			}
			if (overviewActivity != null) {
				break;
			}
			if (global::Microsoft.UI.Xaml.Media.VisualTreeHelper.GetChildrenCount(child) > 0) {
				overviewActivity = FindActivityControl(child, selectedActivity);
			}
			if (overviewActivity != null) {
				break;
			}
		}
		return overviewActivity;
	}

	/// <summary>
	/// Takes a copy of the settings before the flyout opens so that later edits can be compared
	/// with the values at this moment.
	/// </summary>
	private void SettingsButton_Tapped(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		_saveClicked = false;
		if (_origSettings != null) {
			_origSettings.Cleanup();
		}
		_origSettings = (global::SeltaVo.Model.MAccountOverviewLayout)_vm.Settings.Model.Clone(null);
	}

	private void UserControl_Unloaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		if (_origSettings != null) {
			_origSettings.Cleanup();
		}
		if (_vm != null) {
			_vm.DataLoadComplete -= _vm_DataLoadComplete;
		}
	}

	/// <summary>
	/// Returns true if there is no copy, or if any of the nine timeline flags or FilterByOwner
	/// differs from the copy. It returns false only when all ten match.
	/// </summary>
	private bool CheckSettingsChange(global::SeltaVo.Model.MAccountOverviewLayout newSettings) {
		if (_origSettings == null) {
			return true;
		}
		if (_origSettings.zvod_Timeline_Calls_vod__c != newSettings.zvod_Timeline_Calls_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_Email_vod__c != newSettings.zvod_Timeline_Email_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_MI_vod__c != newSettings.zvod_Timeline_MI_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_ME_vod__c != newSettings.zvod_Timeline_ME_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_Engage_vod__c != newSettings.zvod_Timeline_Engage_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_Orders_vod__c != newSettings.zvod_Timeline_Orders_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_IM_vod__c != newSettings.zvod_Timeline_IM_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_Publication_vod__c != newSettings.zvod_Timeline_Publication_vod__c) {
			return true;
		}
		if (_origSettings.zvod_Timeline_CT_vod__c != newSettings.zvod_Timeline_CT_vod__c) {
			return true;
		}
		if (_origSettings.FilterByOwner != newSettings.FilterByOwner) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs as the settings panel's SaveCommand.
	/// </summary>
	private void CloseFlyout() {
		_vm.SettingsChange(false, true)
;
	}

	/// <summary>
	/// Each load builds a new flyout and panel and replaces Settings.SaveCommand. The style lookup
	/// uses `as`, so a resource that is not a Style leaves the default presenter style.
	/// </summary>
	private void UserControl_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		_flyout = new global::Microsoft.UI.Xaml.Controls.Flyout {
			AreOpenCloseAnimationsEnabled = false,
			FlyoutPresenterStyle = global::Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as global::Microsoft.UI.Xaml.Style,
			Placement = global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedRight
		}
;
		_vm.Settings.SaveCommand = new global::CommunityToolkit.Mvvm.Input.RelayCommand(CloseFlyout);
		_overSetting = new OverviewSettings {
			DataContext = _vm.Settings
		}
;
		_flyout.Content = _overSetting;
		SettingsButton.Flyout = _flyout;
	}

	/// <summary>
	/// The flyout is created once, but every tap gives it a new filter panel. The filter records
	/// its current state before the user edits it, and its SaveCommand is reassigned to SaveFilter.
	/// </summary>
	private void ProductFilterButton_Tapped(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		if (_filterFlyout == null) {
			_filterFlyout = new global::Microsoft.UI.Xaml.Controls.Flyout {
				AreOpenCloseAnimationsEnabled = false,
				FlyoutPresenterStyle = global::Microsoft.UI.Xaml.Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as global::Microsoft.UI.Xaml.Style,
				Placement = global::Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.BottomEdgeAlignedRight
			}
;
			ProductFilterButton.Flyout = _filterFlyout;
		}
		TimelineProductFilter timelineProductFilter = new TimelineProductFilter {
			DataContext = _vm.Filter
		};
		_vm.Filter.SaveOriginalStatus();
		_vm.Filter.SaveCommand = new global::CommunityToolkit.Mvvm.Input.RelayCommand(SaveFilter);
		_filterFlyout.Content = timelineProductFilter;
	}

	/// <summary>
	/// Applies the change through the view model, then refreshes the filter's count.
	/// </summary>
	private void SaveFilter() {
		_vm.SettingsChange(false, true)
;
		_vm.Filter.UpdateCount();
	}

	/// <summary>
	/// Restores the selected activity's position once after a load. For example, if the control's Y
	/// in the items panel is 1200 and OffsetPosition is 150, it scrolls to 1050, which puts the
	/// activity 150 px below the viewport top again. If the control is not found, it falls back to
	/// the stored ScrollPosition, and negative targets become 0. Clearing the selection and the
	/// flag before ChangeView stops the view change that ChangeView causes from repeating the
	/// restore.
	/// </summary>
	private void ScrollViewer_ViewChange(object? sender, global::Microsoft.UI.Xaml.Controls.ScrollViewerViewChangedEventArgs e) {
		if (_vm != null && _vm.SelectedActivity != null && _dataLoadFinished) {
			global::Microsoft.UI.Xaml.Controls.ScrollViewer scrollViewer = FindScrollViewer(overviewListView);
			global::SeltaVo.View.Controls.AccountOverview.OverviewActivity overviewActivity = FindActivityControl(scrollViewer, _vm.SelectedActivity);
			double num = _vm.ScrollPosition;
			if (overviewActivity != null) {
				// Y relative to the items panel is the control's position within the whole list
				// content, not within the viewport.
				global::Windows.Foundation.Point point = overviewActivity.TransformToVisual(overviewListView.ItemsPanelRoot).TransformPoint(default(global::Windows.Foundation.Point));
				num = point.Y - _vm.OffsetPosition;
			}
			if (num < 0.0) {
				num = 0.0;
			}
			_vm.ScrollPosition = 0.0;
			_vm.SelectedActivity = null;
			_dataLoadFinished = false;
			scrollViewer.ChangeView(null, num, null);
		}
		// Stamped on every view change so that edge loading waits until scrolling has been still
		// for 250 ms.
		_inChangeView = global::System.DateTime.Now;
	}

	/// <summary>
	/// Moves the load-more row with the finger, capped at 60 px, and only in the allowed direction.
	/// For example, with AllowSwipeUp a cumulative -80 sets -60, while +20 leaves the transform
	/// unchanged.
	/// </summary>
	private void Grid_ManipulationDelta(object sender, global::Microsoft.UI.Xaml.Input.ManipulationDeltaRoutedEventArgs e) {
		if (!_allowManipulation) {
			e.Handled = true;
			return;
		}
		if (!(sender is global::Microsoft.UI.Xaml.FrameworkElement frameworkElement)) {
			return;
		}
		if (!(frameworkElement.RenderTransform is global::Microsoft.UI.Xaml.Media.TranslateTransform translateTransform)) {
			return;
		}
		if (!(frameworkElement.DataContext is global::SeltaVo.ViewModel.Account.Overview.VMTimelineLoadAdditionalDates vMTimelineLoadAdditionalDates)) {
			return;
		}
		if (vMTimelineLoadAdditionalDates.AllowSwipeUp) {
			if (e.Cumulative.Translation.Y < -60.0) {
				translateTransform.Y = -60.0;
			} else if (e.Cumulative.Translation.Y <= 0.0) {
				translateTransform.Y = e.Cumulative.Translation.Y;
			}
		} else if (e.Cumulative.Translation.Y > 60.0) {
			translateTransform.Y = 60.0;
		} else if (e.Cumulative.Translation.Y >= 0.0) {
			translateTransform.Y = e.Cumulative.Translation.Y;
		}
	}

	/// <summary>
	/// Dragging more than 50 px in the allowed direction runs LoadMoreDataCommand and blocks
	/// further swipes until the next DataLoadComplete. The row is then snapped back and scrolled
	/// into view.
	/// </summary>
	private void Grid_ManipulationCompleted(object sender, global::Microsoft.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs e) {
		if (!_allowManipulation) {
			e.Handled = true;
			return;
		}
		if (!(sender is global::Microsoft.UI.Xaml.FrameworkElement frameworkElement)) {
			return;
		}
		if (!(frameworkElement.DataContext is global::SeltaVo.ViewModel.Account.Overview.VMTimelineLoadAdditionalDates vMTimelineLoadAdditionalDates)) {
			return;
		}
		// The trigger distance of 50 px is below the 60 px visual cap, so a fully stretched row
		// always triggers a load on release.
		if ((vMTimelineLoadAdditionalDates.AllowSwipeUp && e.Cumulative.Translation.Y < -50.0) || (!vMTimelineLoadAdditionalDates.AllowSwipeUp && e.Cumulative.Translation.Y > 50.0)) {
			_allowManipulation = false;
			vMTimelineLoadAdditionalDates.LoadMoreDataCommand.Execute(null);
		}
		if (!(frameworkElement.RenderTransform is global::Microsoft.UI.Xaml.Media.TranslateTransform translateTransform)) {
			return;
		}
		translateTransform.Y = 0.0;
		if (vMTimelineLoadAdditionalDates.AllowSwipeUp) {
			overviewListView.ScrollIntoView(vMTimelineLoadAdditionalDates, global::Microsoft.UI.Xaml.Controls.ScrollIntoViewAlignment.Default);
		} else {
			overviewListView.ScrollIntoView(vMTimelineLoadAdditionalDates, global::Microsoft.UI.Xaml.Controls.ScrollIntoViewAlignment.Leading);
		}
	}

	private void ScrollViewer_DirectManipulationStarted(object sender, object e) {
		_directStarted = true;
	}

	/// <summary>
	/// Unless a view change happened in the last 250 ms, this loads future dates when the sender is
	/// within 5 px of the top. It loads past dates when `_mainScroll` is within 5 px of its
	/// scrollable height. The timestamp is always cleared at the end.
	/// </summary>
	private void ScrollViewer_DirectManipulationCompleted(object? sender, object e) {
		if (_vm == null) {
			return;
		}
		global::Microsoft.UI.Xaml.Controls.ScrollViewer scrollViewer = sender as global::Microsoft.UI.Xaml.Controls.ScrollViewer;
		if (!_inChangeView.HasValue || (global::System.DateTime.Now - _inChangeView.Value).TotalMilliseconds > 250.0) {
			if (scrollViewer.VerticalOffset < 5.0) {
				if (_directStarted) {
					// Loads, waits 100 ms, then scrolls smoothly to the first item. The flag is
					// cleared only after the scroll finishes.
					global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
						await _vm.LoadFuture();
						await global::System.Threading.Tasks.Task.Delay(100);
						await overviewListView.SmoothScrollIntoViewWithIndexAsync(0);
						_directStarted = false;
					});
				}
			} else if (global::System.Math.Abs(_mainScroll.VerticalOffset - _mainScroll.ScrollableHeight) < 5.0 && _directStarted) {
				// Same sequence for the bottom edge, ending on the last timeline item.
				global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
					await _vm.LoadPast();
					await global::System.Threading.Tasks.Task.Delay(100);
					await overviewListView.SmoothScrollIntoViewWithIndexAsync(_vm.TimelineItems.Count - 1);
					_directStarted = false;
				});
			}
		}
		_inChangeView = null;
	}

	/// <summary>
	/// A positive wheel delta (scrolling up) at the top loads future dates, and a negative delta at
	/// the bottom loads past dates. The timestamp is set before these checks, so any wheel step
	/// within 250 ms of the previous one or of a view change is ignored.
	/// </summary>
	private void ItemsPresenter_PointerWheelChanged(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e) {
		if (_mainScroll == null || _vm == null) {
			return;
		}
		int mouseWheelDelta = e.GetCurrentPoint((global::Microsoft.UI.Xaml.UIElement)sender).Properties.MouseWheelDelta;
		if (_inChangeView.HasValue && (global::System.DateTime.Now - _inChangeView.Value).TotalMilliseconds <= 250.0) {
			return;
		}
		_inChangeView = global::System.DateTime.Now;
		if (_mainScroll.VerticalOffset < 5.0 && mouseWheelDelta > 0) {
			global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
				await _vm.LoadFuture();
				await global::System.Threading.Tasks.Task.Delay(100);
				await overviewListView.SmoothScrollIntoViewWithIndexAsync(0);
			});
		} else if (global::System.Math.Abs(_mainScroll.VerticalOffset - _mainScroll.ScrollableHeight) < 5.0 && mouseWheelDelta < 0) {
			global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
				await _vm.LoadPast();
				await global::System.Threading.Tasks.Task.Delay(100);
				await overviewListView.SmoothScrollIntoViewWithIndexAsync(_vm.TimelineItems.Count - 1);
			});
		}
	}

	private void ScrollViewer_Loaded(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e) {
		_mainScroll = sender as global::Microsoft.UI.Xaml.Controls.ScrollViewer;
	}

	/// <summary>
	/// Adds up each delta, so the total is the net vertical drag; for example, deltas of +30, -10
	/// and +5 give +25.
	/// </summary>
	private void Border_ManipulationDelta(object sender, global::Microsoft.UI.Xaml.Input.ManipulationDeltaRoutedEventArgs e) {
		_translationAmt += e.Delta.Translation.Y;
	}

	/// <summary>
	/// A net downward drag at the top loads future dates, and a net upward drag at the bottom loads
	/// past dates. This happens only when no view change occurred in the last 250 ms.
	/// </summary>
	private void Border_ManipulationCompleted(object sender, global::Microsoft.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs e) {
		if (_mainScroll == null || _vm == null) {
			return;
		}
		if (!_inChangeView.HasValue || (global::System.DateTime.Now - _inChangeView.Value).TotalMilliseconds > 250.0) {
			_inChangeView = null;
				if (_mainScroll.VerticalOffset < 5.0 && _translationAmt > 0.0) {
				global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
					await _vm.LoadFuture();
					await global::System.Threading.Tasks.Task.Delay(100);
					await overviewListView.SmoothScrollIntoViewWithIndexAsync(0);
				});
			} else if (global::System.Math.Abs(_mainScroll.VerticalOffset - _mainScroll.ScrollableHeight) < 5.0 && _translationAmt < 0.0) {
				global::Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUi(async delegate {
					await _vm.LoadPast();
					await global::System.Threading.Tasks.Task.Delay(100);
					await overviewListView.SmoothScrollIntoViewWithIndexAsync(_vm.TimelineItems.Count - 1);
				});
			}
		}
		_translationAmt = 0.0;
	}
}
