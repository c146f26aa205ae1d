/*
 * Builds a two-header tab bar above this sidebar and keeps the sidebar at a fixed width. On load,
 * SetupSunrisebar fills the bar's view model with an Accounts icon and a Calendars icon that
 * carries warning and refresh badges. It then attaches the bar to the root grid and selects the
 * header for the last chosen tab. Later SelectedTab changes from the view model select the header
 * again, and size, load and data-context events re-apply the width.
 */
using SeltaVo.Helper;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MySchedule.SchedulerSidebar;
using CommunityToolkit.WinUI.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.View.Controls.Scheduler;

public sealed partial class SchedulerSidebar
{
	/// <summary>
	/// Created once in the constructor and reused on every Loaded, so its header list is cleared
	/// before it is filled again.
	/// </summary>
	private readonly TortenexSunrisebar _sidebarSunrisebar;
	public VMSchedulerSidebar ViewModel { get; set; }
	public SchedulerSidebarAccounts SidebarAccounts => AccountsView;

	public static double SideBarWidth => 320;

	public SchedulerSidebar()
	{
		InitializeComponent();

		// The PropertyChanged handler is attached only when the new context is a
		// VMSchedulerSidebar; it is removed again on Unloaded.
		DataContextChanged += (s, e) =>
		{
			ViewModel = DataContext as VMSchedulerSidebar;
			if (ViewModel == null) return;
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		};

		_sidebarSunrisebar = new TortenexSunrisebar();
		Loaded += SchedulerSidebar_Loaded;
		Unloaded += SchedulerSidebar_UnLoaded;
	}

	/// <summary>
	/// Unloaded detaches only the handler on the current ViewModel.
	/// </summary>
	private void SchedulerSidebar_UnLoaded(object sender, RoutedEventArgs e)
	{
		if (ViewModel == null) return;
		ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
	}

	private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if(e.PropertyName == nameof(VMSchedulerSidebar.SelectedTab))
			SetHeaderIndex();
	}

	/// <summary>
	/// Header positions follow the order SetupSunrisebar adds them: 0 for Accounts, 1 for
	/// Calendars.
	/// </summary>
	public void SetHeaderIndex()
	{
		// Reads the static LastSelectedTab, not the instance property named in the change event;
		// any other tab value leaves the selection unchanged.
		switch (VMSchedulerSidebar.LastSelectedTab)
		{
			case VMSchedulerSidebar.SchedulerSidebarTab.Accounts:
				_sidebarSunrisebar.SelectHeaderByIndex(0); //accounts
				break;
			case VMSchedulerSidebar.SchedulerSidebarTab.Calendars:
				_sidebarSunrisebar.SelectHeaderByIndex(1); //calendars
				break;
		}
	}


	// ---PRIVATE

	private void SchedulerSidebar_Loaded(object sender, RoutedEventArgs e)
	{
		// Nothing is set up unless the control's root content is a Grid.
		if (Content is Grid mainGrid)
			SetupSunrisebar(mainGrid);
	}

	private void SetupSunrisebar(Grid mainGrid)
	{
		// Without a VMSunrisebar data context there is no header list to fill, so setup stops
		// here.
		if (_sidebarSunrisebar.DataContext is not VMSunrisebar vm) return;
		// Clearing first keeps a second Loaded from adding the two headers twice.
		vm.SunrisebarHeaders.Clear();

		ImageSource svgIcon = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/SVG_MySchedule_Account.svg");
		vm.SunrisebarHeaders.Add(new VMSunrisebarItem {
			Name = "Accounts",
			Header = new Image() { Source = svgIcon,Width = 14,Height = 16 },
			CommandPath = "ShowAccountsViewCommand"
		});

		ImageSource svgCalendarIcon = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/SVG_MySchedule_Calendar.svg");
		// A 26x26 container lets the badges sit over the top-right corner of the 16x16 icon.
		var calendarSidebarButtonGrid = new Grid { Width = 26, Height = 26 };
		calendarSidebarButtonGrid.Children.Add(new Image() { Source = svgCalendarIcon, Width = 16, Height = 16,VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center});

		ImageSource svgCalendarWarning = SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/SVG_MySchedule_CalendarW.svg");
		// The negative top and right margins push the badge 4 pixels past the container's corner.
		var calendarWarning = new Image() {
			Source = svgCalendarWarning,
			Width = 16,
			Height = 16,
			VerticalAlignment = VerticalAlignment.Top,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, -4, -4, 0),
		};
		// Reads SidebarCalendarsVm from ViewModel, so this step relies on DataContextChanged
		// having set ViewModel before Loaded. The converter turns ShowWarningBadge into Visible or
		// Collapsed.
		calendarWarning.SetBinding(UIElement.VisibilityProperty, new Microsoft.UI.Xaml.Data.Binding() { Source = ViewModel.SidebarCalendarsVm, Path = new PropertyPath("ShowWarningBadge"), Converter = (Microsoft.UI.Xaml.Data.IValueConverter)Application.Current.Resources["BooleanToVisibilityConverter"]});
		calendarSidebarButtonGrid.Children.Add(calendarWarning);
		ImageSource svgCalendarRefresh= SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/SVG_MySchedule_CalendarR.svg");
		var calendarRefresh = new Image() {
			Source = svgCalendarRefresh,
			Width = 16,
			Height = 16,
			Stretch = Microsoft.UI.Xaml.Media.Stretch.UniformToFill,
			VerticalAlignment = VerticalAlignment.Top,
			HorizontalAlignment = HorizontalAlignment.Right,
			Margin = new Thickness(0, -4, -4, 0),
		};
		// Same position as the warning badge; if both flags are true, the two images overlap.
		calendarRefresh.SetBinding(UIElement.VisibilityProperty, new Microsoft.UI.Xaml.Data.Binding() { Source = ViewModel.SidebarCalendarsVm, Path = new PropertyPath("ShowRefreshBadge"), Converter = (Microsoft.UI.Xaml.Data.IValueConverter)Application.Current.Resources["BooleanToVisibilityConverter"]});
		calendarSidebarButtonGrid.Children.Add(calendarRefresh);

		vm.SunrisebarHeaders.Add(new VMSunrisebarItem
		{
			Name = "Calendars",
			Header = calendarSidebarButtonGrid,
			CommandPath = "ShowCalendarsViewCommand"
		});

		_sidebarSunrisebar.IsBarItemsCentered = true;
		_sidebarSunrisebar.BarHeight = 44;
		// Inserts the bar into mainGrid with 0 as its last argument, after the bar's layout
		// settings are made.
		_sidebarSunrisebar.AddSunrisebar(ViewModel, mainGrid, 0);

		// Selects the right header once the bar exists, since property changes made earlier had no
		// headers to select.
		SetHeaderIndex();
	}

	void UpdateWidth()
	{
		// Width is only enforced when ViewModel is set and IsSchedulerSidebar is true.
		if (ViewModel?.IsSchedulerSidebar != true)
			return;

		SideBarMainGrid.Width = SideBarWidth;
		AccountsView.Width = SideBarWidth;
		// The accounts view takes the grid's current rendered height, so it is updated again on
		// each size change.
		AccountsView.Height = SideBarMainGrid.ActualHeight;
	}

	private void SchedulerSidebarCalendarCtrl_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
	{
		UpdateWidth();
	}

	private void SideBarMainGrid_Loaded(object sender, RoutedEventArgs e)
	{
		UpdateWidth();
	}

	private void SchedulerSidebarCalendarCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
	{
		UpdateWidth();
	}
}
