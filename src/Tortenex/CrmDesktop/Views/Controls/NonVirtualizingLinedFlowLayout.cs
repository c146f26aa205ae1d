using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Tortenex.CrmDesktop.Views.Controls;

public class NonVirtualizingLinedFlowLayout : LinedFlowLayout
{
	private double[] _itemWidths = [];
	private double[] _aspectRatios = [];		// width:Height, Height is activeLineHeight
	private VirtualizingLayoutContext _context;

	private global::Windows.Foundation.Size _availableSize;
	protected override void InitializeForContextCore(VirtualizingLayoutContext context)
	{
		base.InitializeForContextCore(context);

		ItemsInfoRequested += OnItemsInfoRequested;
		_context = context;
	}

	protected override void UninitializeForContextCore(VirtualizingLayoutContext context)
	{
		ItemsInfoRequested -= OnItemsInfoRequested;

		base.UninitializeForContextCore(context);
	}

	protected override void OnItemsChangedCore(VirtualizingLayoutContext context, object source, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
	{
		// Clear cached widths
		_itemWidths = [];
		_aspectRatios = [];
		base.OnItemsChangedCore(context, source, args);
	}

	private void OnItemsInfoRequested(LinedFlowLayout sender, LinedFlowLayoutItemsInfoRequestedEventArgs args)
	{
		if(_itemWidths.Length == 0)
		{
			// Items are measured at the current line height with the last width passed to
			// MeasureOverride.
			var activeLineAvailableSize = _availableSize with { Height = sender.ActualLineHeight };
			// Every item is realized and measured once, so the cost grows with item count; results
			// stay cached until the items change.
			_itemWidths = [.. Enumerable.Range(0, _context.ItemCount).Select(i => MeasureItemWidth(i, activeLineAvailableSize))];
			// Ratio is width over line height, e.g. a 120-wide item on a 40-high line gives 3.
			_aspectRatios = [.. _itemWidths.Select(w => w / activeLineAvailableSize.Height)];
		}

		// Start index 0 with min and max both set to the measured widths fixes every item at its
		// natural width.
		args.ItemsRangeStartIndex = 0;
		args.SetMinWidths(_itemWidths);
		args.SetMaxWidths(_itemWidths);
		args.SetDesiredAspectRatios(_aspectRatios);
	}

	private double MeasureItemWidth(int index, global::Windows.Foundation.Size availableSize)
	{
		var element = _context.GetOrCreateElementAt(index, ElementRealizationOptions.ForceCreate);
		element.Measure(availableSize);
		var desiredWidth = element.DesiredSize.Width;
		_context.RecycleElement(element);
		return desiredWidth;
	}

	// For horizontal layout with unknown width, just use available size and adjust onItemsInfoRequested
	protected override global::Windows.Foundation.Size MeasureOverride(VirtualizingLayoutContext context, global::Windows.Foundation.Size availableSize)
	{
		// Saved for OnItemsInfoRequested, which has no size of its own.
		_availableSize = availableSize;
		return base.MeasureOverride(context, availableSize);
	}

	// By default, LinedFlowLayout uses ItemCollectionTransitionProvider that cause FlowLayout automatic stretching on pointer hover.
	// When layout is non-virtualizing these transistions make each line keep all horizontal space after any hover over the line item.
	// Disable transition provider here.
	protected override ItemCollectionTransitionProvider CreateDefaultItemTransitionProvider()
	{
		return null;
	}

	public void SetItemsJustification(int index)
	{
		// The int must match a LinedFlowLayoutItemsJustification value; any other number is cast
		// unchecked.
		ItemsJustification = (LinedFlowLayoutItemsJustification)index;
	}
	public void SetItemsStretch(int index)
	{
		// The int must match a LinedFlowLayoutItemsStretch value; any other number is cast
		// unchecked.
		ItemsStretch = (LinedFlowLayoutItemsStretch)index;
	}
}
