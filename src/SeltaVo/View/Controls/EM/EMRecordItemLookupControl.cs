using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

namespace SeltaVo.View.Controls.EM;

/// <summary>
/// The lookup list of EMRecordItemLookUpView's flyout: one list of record items whose selection is
/// the data context's SelectedRecordItem (two-way), so the view can scroll the selected item into
/// sight.
/// </summary>
public sealed class EMRecordItemLookupControl : UserControl
{
    public EMRecordItemLookupControl()
    {
        SelectableItemListView = new ListView { SelectionMode = ListViewSelectionMode.Single };
        SelectableItemListView.SetBinding(Selector.SelectedItemProperty,
            new Binding { Path = new PropertyPath("SelectedRecordItem"), Mode = BindingMode.TwoWay });
        Content = SelectableItemListView;
    }

    public ListView SelectableItemListView { get; }
}
