/*
 * A ListView that binds each item container's selection two-way to its data item's IsSelected
 * property and tracks whether the pointer is over the list.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;

namespace MultiSelectionDragger;

public class ListViewEx : ListView
{
    public static readonly DependencyProperty IsPointOverProperty = DependencyProperty.Register(
        "IsPointerOver", typeof(bool), typeof(ListViewEx), new PropertyMetadata(false));

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);
        // The two-way binding means changing IsSelected on the data object selects the row, and
        // selecting a row in the list writes back to the object.
        var listViewItem = element as ListViewItem;
        var binding = new Binding
        {
            Mode = BindingMode.TwoWay,
            Source = listViewItem.Content,
            Path = new PropertyPath("IsSelected")
        };
        listViewItem.SetBinding(SelectorItem.IsSelectedProperty, binding);
    }

    public bool IsPointOver
    {
        get { return (bool)GetValue(IsPointOverProperty); }
        set { SetValue(IsPointOverProperty, value); }
    }

    protected override void OnPointerEntered(PointerRoutedEventArgs e)
    {
        base.OnPointerEntered(e);
        // Set on enter and cleared on exit, so bindings or styles can react to hovering over the
        // whole list.
        IsPointOver = true;
    }

    protected override void OnPointerExited(PointerRoutedEventArgs e)
    {
        base.OnPointerExited(e);
        IsPointOver = false;
    }
}
