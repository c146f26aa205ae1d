/*
 * User control that holds one record filter in a dependency property; the manage-sheet page sets
 * it when building its filter panel.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.EM;

public sealed partial class EMFilterToggle : UserControl
{
	/// <summary>
	/// Defaults to null, and no change callback is registered.
	/// </summary>
	public static readonly DependencyProperty FilterProperty = DependencyProperty.Register(
		nameof(Filter),
		typeof(SeltaVo.ViewModel.EM.IEMRecordFilter),
		typeof(EMFilterToggle),
		new PropertyMetadata(null));

	public SeltaVo.ViewModel.EM.IEMRecordFilter Filter
	{
		get => (SeltaVo.ViewModel.EM.IEMRecordFilter)GetValue(FilterProperty);
		set => SetValue(FilterProperty, value);
	}

	public EMFilterToggle()
	{
		InitializeComponent();
	}
}
