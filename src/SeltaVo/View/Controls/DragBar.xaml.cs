/*
 * User control with an int DragBarWidth dependency property, whose default comes from
 * DRAG_BAR_WIDTH (22).
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls;

public sealed partial class DragBar : UserControl
{
    public static int DRAG_BAR_WIDTH = 22;
    public static int VISUAL_BAR_WIDTH = 22;

    /// <summary>
    /// DRAG_BAR_WIDTH is read once at registration, so changing it later leaves the default
    /// unchanged.
    /// </summary>
    public static readonly DependencyProperty DragBarWidthProperty =
        DependencyProperty.Register(nameof(DragBarWidth), typeof(int), typeof(DragBar),
            new PropertyMetadata(DRAG_BAR_WIDTH));

    public DragBar()
    {
        InitializeComponent();
    }

    public int DragBarWidth
    {
        get => (int)GetValue(DragBarWidthProperty);
        set => SetValue(DragBarWidthProperty, value);
    }
}
