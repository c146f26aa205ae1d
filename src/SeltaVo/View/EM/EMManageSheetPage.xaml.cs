using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using System.Collections.Generic;

namespace SeltaVo.View.EM;

public partial class EMManageSheetPage : Page
{
	/// <summary>
	/// Sections currently subscribed to OnSectionSelectionChanged; cleared together with those
	/// subscriptions.
	/// </summary>
	private readonly List<EMRecordFilterSection> _filterSections = new();
	/// <summary>
	/// The view model instance OnFilterReset is attached to, kept so the handler comes off the same
	/// instance even if DataContext changes later.
	/// </summary>
	private SeltaVo.ViewModel.EM.VMEMManageSheet _subscribedViewModel;

	public SeltaVo.ViewModel.EM.VMEMManageSheet ViewModel => (SeltaVo.ViewModel.EM.VMEMManageSheet)DataContext;

	public EMManageSheetPage()
	{
		InitializeComponent();
	}

	protected override async void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
	{
		base.OnNavigatedTo(e);
		// DataContext is assigned before any ViewModel access, because ViewModel casts DataContext
		// and must be a VMEMManageSheet.
		DataContext = e.Parameter;
		// Filters are built only after loading, since FilterGroups and FilterToggle come from the
		// loaded data.
		await ViewModel.LoadAsync();
		BuildFilterContent();
		ViewModel.RevealFilterButton();
	}

	protected override void OnNavigatedFrom(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
	{
		base.OnNavigatedFrom(e);
		// Filter handlers are detached before rows are released.
		ReleaseFilterContent();
		ViewModel.ReleaseRows();
	}

    ///<summary>Detaches the filter panel's sections from the page view and the
    /// view model. Runs before the view hierarchy is released on navigation so
    /// no long-lived object keeps the sections, or the page behind them,
    /// alive.</summary>
    private void ReleaseFilterContent()
    {
		foreach (EMRecordFilterSection section in _filterSections)
			section.SelectionChanged -= OnSectionSelectionChanged;
		_filterSections.Clear();
		View.FilterContent = null;
		if (_subscribedViewModel != null)
		{
			_subscribedViewModel.FilterReset -= OnFilterReset;
			_subscribedViewModel = null;
		}
	}

    ///<summary>Builds the collapsible filter panel, one section per filter
    /// group, and subscribes to the view model's reset event.</summary>
    private void BuildFilterContent()
    {
		// Clears any earlier build first, so repeated navigation does not double-subscribe
		// handlers or stack sections.
		ReleaseFilterContent();
		// With no groups and no toggle, the panel is left null and no reset subscription is made.
		if (ViewModel.FilterGroups.Length == 0 && ViewModel.FilterToggle == null)
			return;

		var stack = new Microsoft.UI.Xaml.Controls.StackPanel();
		var toggle = ViewModel.FilterToggle;
		if (toggle != null)
			stack.Children.Add(new EMFilterToggle { Filter = toggle });
		foreach (SeltaVo.ViewModel.EM.EMRecordFilterGroup group in ViewModel.FilterGroups)
		{
			var section = new EMRecordFilterSection { Title = group.Title, Items = group.Items };
			section.SelectionChanged += OnSectionSelectionChanged;
			_filterSections.Add(section);
			stack.Children.Add(section);
		}
		View.FilterContent = new Microsoft.UI.Xaml.Controls.ScrollViewer
		{
			VerticalScrollBarVisibility = Microsoft.UI.Xaml.Controls.ScrollBarVisibility.Auto,
			HorizontalAlignment = HorizontalAlignment.Stretch,
			Content = stack,
		};
		// Subscribed last, once every section is in _filterSections, so a reset reaches all of
		// them.
		ViewModel.FilterReset += OnFilterReset;
		_subscribedViewModel = ViewModel;
	}

    ///<summary>Mirrors a section's selection changes into each filter's
    /// IsSelected flag.</summary>
    private void OnSectionSelectionChanged(object sender, SelectionChangedEventArgs<SeltaVo.ViewModel.EM.IEMRecordFilter> args)
	{
		foreach (SeltaVo.ViewModel.EM.IEMRecordFilter filter in args.AddedItems)
			filter.IsSelected = true;
		foreach (SeltaVo.ViewModel.EM.IEMRecordFilter filter in args.RemovedItems)
			filter.IsSelected = false;
	}

    ///<summary>Clears every section's selection when the view model's filters
    /// are reset.</summary>
    private void OnFilterReset(object sender, System.EventArgs e)
	{
		// Calling Reset may raise SelectionChanged, which then clears IsSelected on the removed
		// filters.
		foreach (EMRecordFilterSection section in _filterSections)
			section.Reset();
	}
}
