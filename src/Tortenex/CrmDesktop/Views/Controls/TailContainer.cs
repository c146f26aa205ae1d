/*
 * Draws a rounded speech-bubble background with an optional triangular tail on one side, sized to
 * the control's actual size. Each property change, each SizeChanged and OnApplyTemplate calls
 * UpdateGeometry. That method picks per-side insets from Placement, sizes the template grid's
 * outer cells to them, builds the bubble path inside the remaining box and moves the shadow border
 * onto that box. Template parts are looked up by name and may be absent; each step skips a part it
 * cannot find, and nothing is drawn until BackgroundPath exists.
 */
using CommunityToolkit.WinUI;
using CommunityToolkit.WinUI.Media;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace Tortenex.CrmDesktop.Views.Controls;

// ReSharper disable once CheckNamespace (Dev Express Namespace)
public sealed class TailContainer : ContentControl
{
    /// <summary>
    /// Unknown is the default and gives no tail, with the plain inset on every side.
    /// </summary>
    public static readonly DependencyProperty PlacementProperty =
        DependencyProperty.Register(nameof(Placement), typeof(TailPlacement), typeof(TailContainer),
            new PropertyMetadata(TailPlacement.Unknown, OnLayoutPropertyChanged));

    /// <summary>
    /// Read in the same coordinate space as the box built in UpdateGeometry; a value of exactly 0
    /// means centre the tail on its side, so the edge coordinate 0 itself cannot be chosen.
    /// </summary>
    public static readonly DependencyProperty TailAnchorOffsetProperty =
        DependencyProperty.Register(nameof(TailAnchorOffset), typeof(double), typeof(TailContainer),
            new PropertyMetadata(0.0, (d, e) => (d as TailContainer)?.UpdateGeometry()));

    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.Register(nameof(Radius), typeof(double), typeof(TailContainer),
            new PropertyMetadata(8.0, (d, e) => (d as TailContainer)?.UpdateGeometry()));

    public static readonly DependencyProperty TailWidthProperty =
        DependencyProperty.Register(nameof(TailWidth), typeof(double), typeof(TailContainer),
            new PropertyMetadata(30.0, (d, e) => (d as TailContainer)?.UpdateGeometry()));

    public static readonly DependencyProperty TailHeightProperty =
        DependencyProperty.Register(nameof(TailHeight), typeof(double), typeof(TailContainer),
            new PropertyMetadata(15.0, (d, e) => (d as TailContainer)?.UpdateGeometry()));

    /// <summary>
    /// Inset for every side without a tail; the tail side uses TailHeight instead, so the tail's
    /// apex still fits inside the control.
    /// </summary>
    private const double ContentInset = 16;
    private Path? _backgroundPath;
    private Border? _shadowBody;
    private Grid? _rootGrid;

    public TailContainer()
    {
        DefaultStyleKey = typeof(TailContainer);
        // The geometry depends on ActualWidth and ActualHeight, so it is rebuilt after every size
        // change.
        SizeChanged += (s, e) => UpdateGeometry();
    }

    public TailPlacement Placement
    {
        get => (TailPlacement)GetValue(PlacementProperty);
        set => SetValue(PlacementProperty, value);
    }

    public double TailAnchorOffset
    {
        get => (double)GetValue(TailAnchorOffsetProperty);
        set => SetValue(TailAnchorOffsetProperty, value);
    }

    public double Radius
    {
        get => (double)GetValue(RadiusProperty);
        set => SetValue(RadiusProperty, value);
    }

    public double TailWidth
    {
        get => (double)GetValue(TailWidthProperty);
        set => SetValue(TailWidthProperty, value);
    }

    public double TailHeight
    {
        get => (double)GetValue(TailHeightProperty);
        set => SetValue(TailHeightProperty, value);
    }

    private static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is TailContainer t)
        {
            t.UpdateGeometry();
        }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A missing or differently typed part comes back as null, which every later step checks
        // before use.
        _backgroundPath = GetTemplateChild("BackgroundPath") as Path;
        _shadowBody = GetTemplateChild("ShadowBody") as Border;
        _rootGrid = GetTemplateChild("RootGrid") as Grid;

        // Property changes made before the template was applied returned early without a path, so
        // the geometry is built here once the parts are known.
        UpdateGeometry();
    }

    private void UpdateGeometry()
    {
        if (_backgroundPath == null)
        {
            return;
        }

        // Negative sizes are clamped to 0 before the path is sized to match the control.
        var w = Math.Max(0, ActualWidth);
        var h = Math.Max(0, ActualHeight);
        _backgroundPath.Width = w;
        _backgroundPath.Height = h;

        // A zero size still shrinks the path to 0 but leaves its previous Data in place.
        if (w == 0 || h == 0)
        {
            return;
        }

        var r = Math.Max(0, Radius);
        var tH = Math.Max(0, TailHeight);

        // Assign inset to the active tail side. 
        // If no tail, we use the default ContentInset for all sides.
        var left = ContentInset;
        var top = ContentInset;
        var right = ContentInset;
        var bottom = ContentInset;

        // For a 200 by 100 control with Placement Top and the default TailHeight of 15, the insets
        // are left 16, top 15, right 16 and bottom 16. That gives a box at (16, 15) of 168 by 69.
        // Unknown or any other value keeps 16 on all sides.
        switch (Placement)
        {
            case TailPlacement.Top: top = tH; break;
            case TailPlacement.Bottom: bottom = tH; break;
            case TailPlacement.Left: left = tH; break;
            case TailPlacement.Right: right = tH; break;
        }

        // The grid cells are sized before the path is built, so the grid's middle cell and the
        // drawn body share the same bounds.
        SyncBorderCells(left, top, right, bottom);

        var box = new global::Windows.Foundation.Rect(
            left, top,
            Math.Max(0, w - left - right),
            Math.Max(0, h - top - bottom));

        // When the insets use up the whole size, the bubble and its shadow are hidden rather than
        // drawn with zero or negative extents.
        if (box.Width > 0 && box.Height > 0)
        {
            _backgroundPath.Data = CreateBubblePath(box, Placement, r);
            UpdateShadowBody(box, r);
        }
        else
        {
            _backgroundPath.Data = null;
            if (_shadowBody != null)
            {
                _shadowBody.Visibility = Visibility.Collapsed;
            }
        }
    }

    private void SyncBorderCells(double left, double top, double right, double bottom)
    {
        if (_rootGrid is null)
        {
            return;
        }

        // Only the first and last row and column are written, so the template needs at least a 3
        // by 3 grid; a smaller grid is left as it is.
        if (_rootGrid.ColumnDefinitions.Count < 3 || _rootGrid.RowDefinitions.Count < 3)
        {
            return;
        }

        SetColumnWidth(_rootGrid.ColumnDefinitions[0], left);
        SetColumnWidth(_rootGrid.ColumnDefinitions[2], right);

        SetRowHeight(_rootGrid.RowDefinitions[0], top);
        SetRowHeight(_rootGrid.RowDefinitions[2], bottom);
    }

    private static void SetColumnWidth(ColumnDefinition col, double value)
    {
        // A new length is assigned only on a real change or a non-pixel unit. This avoids
        // invalidating layout again on every SizeChanged-driven pass.
        if (Math.Abs(col.Width.Value - value) > double.Epsilon || col.Width.GridUnitType != GridUnitType.Pixel)
        {
            col.Width = new GridLength(value);
        }
    }

    private static void SetRowHeight(RowDefinition row, double value)
    {
        if (Math.Abs(row.Height.Value - value) > 0.000001 || row.Height.GridUnitType != GridUnitType.Pixel)
        {
            row.Height = new GridLength(value);
        }
    }

    private void UpdateShadowBody(global::Windows.Foundation.Rect box, double radius)
    {
        if (_shadowBody == null)
        {
            return;
        }

        // These Canvas attached properties only place the border when its parent in the template
        // is a Canvas.
        Canvas.SetLeft(_shadowBody, box.Left);
        Canvas.SetTop(_shadowBody, box.Top);
        _shadowBody.Width = box.Width;
        _shadowBody.Height = box.Height;
        _shadowBody.Visibility = Visibility.Visible;

        // Recalculate corner radius match for shadow blur.
        var shadowRadius = Math.Min(radius, Math.Min(box.Width / 2, box.Height / 2));
        // The clamp matches the one in CreateBubblePath, so shadow and path corners agree: radius
        // 8 on a 168 by 69 box stays 8, while a box 10 pixels high caps both at 5.
        if (Effects.GetShadow(_shadowBody) is AttachedCardShadow shadow)
        {
            shadow.CornerRadius = shadowRadius;
        }
    }

    private Geometry CreateBubblePath(global::Windows.Foundation.Rect box, TailPlacement placement, double radius)
    {
        var geometry = new PathGeometry();
        var figure = new PathFigure();

        // The radius is clamped to half the box's shorter side, so opposite arcs never overlap.
        var r = Math.Min(radius, Math.Min(box.Width / 2, box.Height / 2));
        var halfW = Math.Max(0, TailWidth) / 2;
        var tDepth = Math.Max(0, TailHeight);

        // If 0, centered.
        var center = TailAnchorOffset;
        // With Placement Top and the example box at (16, 15) of 168 by 69, the centre is 16 + 168
        // / 2 = 100.
        if (center == 0)
        {
            center = placement == TailPlacement.Top || placement == TailPlacement.Bottom
                ? box.Left + (box.Width / 2)
                : box.Top + (box.Height / 2);
        }

        // The figure runs clockwise, starting where the top-left arc ends. Each tail is inserted
        // on its edge in the direction of travel, which is why Bottom and Left list center + halfW
        // before center - halfW.
        figure.StartPoint = new global::Windows.Foundation.Point(box.Left + r, box.Top);

        if (placement == TailPlacement.Top)
        {
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center - halfW, box.Top) });
            // The apex lies tDepth outside the box, inside the inset that UpdateGeometry set to
            // TailHeight for this side.
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center, box.Top - tDepth) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center + halfW, box.Top) });
        }

        // Top Right
        figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Right - r, box.Top) });
        figure.Segments.Add(new ArcSegment
        {
            Point = new global::Windows.Foundation.Point(box.Right, box.Top + r),
            Size = new global::Windows.Foundation.Size(r, r),
            SweepDirection = SweepDirection.Clockwise
        });

        if (placement == TailPlacement.Right)
        {
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Right, center - halfW) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Right + tDepth, center) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Right, center + halfW) });
        }

        // Bottom Right
        figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Right, box.Bottom - r) });
        figure.Segments.Add(new ArcSegment
        {
            Point = new global::Windows.Foundation.Point(box.Right - r, box.Bottom),
            Size = new global::Windows.Foundation.Size(r, r),
            SweepDirection = SweepDirection.Clockwise
        });

        if (placement == TailPlacement.Bottom)
        {
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center + halfW, box.Bottom) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center, box.Bottom + tDepth) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(center - halfW, box.Bottom) });
        }

        // Bottom Left
        figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Left + r, box.Bottom) });
        figure.Segments.Add(new ArcSegment
        {
            Point = new global::Windows.Foundation.Point(box.Left, box.Bottom - r),
            Size = new global::Windows.Foundation.Size(r, r),
            SweepDirection = SweepDirection.Clockwise
        });

        if (placement == TailPlacement.Left)
        {
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Left, center + halfW) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Left - tDepth, center) });
            figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Left, center - halfW) });
        }

        // Top Left
        figure.Segments.Add(new LineSegment { Point = new global::Windows.Foundation.Point(box.Left, box.Top + r) });
        figure.Segments.Add(new ArcSegment
        {
            Point = new global::Windows.Foundation.Point(box.Left + r, box.Top),
            Size = new global::Windows.Foundation.Size(r, r),
            SweepDirection = SweepDirection.Clockwise
        });

        // Closing the figure joins the last arc back to the start point without an extra segment.
        figure.IsClosed = true;
        geometry.Figures.Add(figure);
        return geometry;
    }
}
