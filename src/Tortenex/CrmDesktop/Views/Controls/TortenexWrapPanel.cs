/*
 * Lays out children in lines that wrap when the next child would pass the available extent: rows
 * going down when Orientation is Horizontal, and columns going right otherwise. MeasureOverride
 * sums the line extents from each child's desired size. ArrangeOverride repeats the same wrap
 * decisions against finalSize. In horizontal mode each finished row goes through ComputeShiftX for
 * HorizontalContentAlignment and is then placed by ArrangeHorizontalLine.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Windows.Foundation;

namespace Tortenex.CrmDesktop.Views.Controls;

public class TortenexWrapPanel : Panel
{
  #region Member Variables

  /// <summary>
  /// Set while MeasureOverride runs, so a nested measure of this panel during that time returns a
  /// zero size instead of recursing.
  /// </summary>
  private bool _inMeasureOverride;

  #endregion
  #region Dependancy Properties

  /// <summary>
  /// Neither property registers a change callback, so setting one does not by itself invalidate
  /// this panel's layout.
  /// </summary>
  public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register
  (
    nameof(HorizontalContentAlignment),
    typeof(HorizontalAlignment),
    typeof(TortenexWrapPanel),
#pragma warning disable CA1508
    default
#pragma warning restore
  );

  public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
    typeof(Orientation), typeof(TortenexWrapPanel), null);
    
  #endregion

  public HorizontalAlignment HorizontalContentAlignment
  {
    get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty);
    set => SetValue(HorizontalContentAlignmentProperty, value);
  }

  public Orientation Orientation
  {
    get => (Orientation)GetValue(OrientationProperty);
    set => SetValue(OrientationProperty, value);
  }
  #region Constructors

  public TortenexWrapPanel()
  {
    Orientation = Orientation.Horizontal;
  }

  #endregion

  #region Protected Methods

  protected override Size MeasureOverride(Size availableSize)
  {
    if (_inMeasureOverride)
    {
      return new Size(0, 0);
    }

    _inMeasureOverride = true;

    // Every child is measured against the whole available size, not the space left on its line, so
    // a child's desired size does not depend on where it wraps.
    foreach (var child in Children)
    {
      child.Measure(availableSize);
    }

    var nextPoint = new Point(0, 0);
    var i = 0;
    
    if (Orientation == Orientation.Horizontal)
    {
      var maxLineHeight = 0.0d;

      foreach (UIElement child in Children)
      {
        // FIND THE BIGGEST HEIGHT.
        if (child.DesiredSize.Height > maxLineHeight)
        {
          maxLineHeight = child.DesiredSize.Height;
        }

        // GET NEXT CHILD
        nextPoint.X = nextPoint.X + child.DesiredSize.Width;

        // A line breaks when adding the next child's width would pass the available width.
        // Example: width 250 and children 100x20, 100x30, 100x10. After the second child X is 200,
        // and 200+100>250, so Y becomes 30. The third child ends the pass with X=250 and Y=40, so
        // the desired size is 250x40.
        if (i + 1 < Children.Count)
        {
          // GO TO THE NEXT CHILD TO SEE IF IT IS GOING TO WRAP.
          if (nextPoint.X + base.Children[i + 1].DesiredSize.Width > availableSize.Width)
          {
            nextPoint.X = 0;
            nextPoint.Y += maxLineHeight;
            maxLineHeight = 0;
          }
        }
        else
        {
          // After the last child the desired width is the full available width when that width is
          // finite; otherwise it is the width of the single unwrapped row.
          nextPoint.X = double.IsInfinity(availableSize.Width) ? nextPoint.X : availableSize.Width;
          nextPoint.Y += maxLineHeight;
        }

        i++;
      }
    }
    else
    {
      var maxLineWidth = 0.0d;

      foreach (UIElement child in Children)
      {
        // FIND THE BIGGEST WIDTH.
        if (child.DesiredSize.Width > maxLineWidth)
        {
          maxLineWidth = child.DesiredSize.Width;
        }

        // GET NEXT CHILD
        nextPoint.Y = nextPoint.Y + child.DesiredSize.Height;

        // This is the same rule applied along the height; maxLineWidth carries each column's
        // widest child into X.
        if (i + 1 < Children.Count)
        {
          // GO TO THE NEXT CHILD TO SEE IF IT IS GOING TO WRAP.
          if (nextPoint.Y + base.Children[i + 1].DesiredSize.Height > availableSize.Height)
          {
            nextPoint.Y = 0;
            nextPoint.X += maxLineWidth;
            maxLineWidth = 0;
          }
        }
        else
        {
          nextPoint.X += maxLineWidth;
          // The vertical case mirrors this: the last column asks for the full available height
          // when it is finite.
          nextPoint.Y = double.IsInfinity(availableSize.Height) ? nextPoint.Y : availableSize.Height;
        }

        i++;
      }
    }

    _inMeasureOverride = false;
    return new Size(nextPoint.X, nextPoint.Y);
  }

  protected override Size ArrangeOverride(Size finalSize)
  {
    if (Orientation == Orientation.Horizontal)
    {
      var usedWidth = 0.0;
      var currentYOffset = 0.0;
      var currentLine = new System.Collections.Generic.List<UIElement>();
      for (var i = 0; i < Children.Count; i++)
      {
        var child = Children[i];
        // The wrap rule matches MeasureOverride but uses finalSize, and the pending line is
        // flushed before the child that overflows it. If the first child alone is wider than the
        // panel, an empty line is flushed with zero height.
        if (usedWidth + child.DesiredSize.Width > finalSize.Width)
        {
          // Example: with width 250 and Center alignment, the row 100+100 shifts by
          // (250-200)/2=25, and the third child, alone on its row at Y=30, shifts by 75.
          var xOffset = ComputeShiftX(finalSize.Width, usedWidth);
          currentYOffset += ArrangeHorizontalLine(currentLine, xOffset, currentYOffset);
          currentLine.Clear();

          usedWidth = child.DesiredSize.Width;
          currentLine.Add(child);
        }
        else
        {
          usedWidth += child.DesiredSize.Width;
          currentLine.Add(child);
        }
      }

      // The loop never flushes the last line, so it is arranged here; Count is 0 only when the
      // panel has no children.
      if (currentLine.Count > 0)
      {
        var lastLineXOffset = ComputeShiftX(finalSize.Width, usedWidth);
        ArrangeHorizontalLine(currentLine, lastLineXOffset, currentYOffset);
      }
    }
    else
    {
      // Vertical columns use the same next-child test on height and start at x=0 with no alignment
      // shift.
      var maxLineWidth = 0.0;
      var nextPoint = new Point(0, 0);
      for (var i = 0; i < Children.Count; i++)
      {
        var child = Children[i];
        child.Arrange(new Rect(nextPoint, new Point(nextPoint.X + child.DesiredSize.Width, nextPoint.Y + child.DesiredSize.Height)));
        if (child.DesiredSize.Width > maxLineWidth)
        {
          maxLineWidth = child.DesiredSize.Width;
        }

        nextPoint.Y = nextPoint.Y + child.DesiredSize.Height;
        if (i + 1 < Children.Count)
        {
          if (nextPoint.Y + base.Children[i + 1].DesiredSize.Height > finalSize.Height)
          {
            nextPoint.Y = 0;
            nextPoint.X += maxLineWidth;
            maxLineWidth = 0;
          }
        }
      }
    }
    return base.ArrangeOverride(finalSize);
  }
  #endregion

  #region Private Methods
    
  /// <summary>
  /// Left, Stretch and any other value give 0, while Right gives all the leftover width. A line
  /// wider than finalWidth gets a negative shift.
  /// </summary>
  private double ComputeShiftX(double finalWidth, double usedWidth)
  {
    return HorizontalContentAlignment switch
    {
      HorizontalAlignment.Center => (finalWidth - usedWidth) / 2,
      HorizontalAlignment.Right => (finalWidth - usedWidth),
      _ => 0,
    };
  }

  /// <summary>
  /// Arranges one row at its children's desired sizes, starting from the given offsets. It returns
  /// the tallest child's height, which the caller adds to Y for the next row; an empty list returns
  /// 0.
  /// </summary>
  private double ArrangeHorizontalLine(System.Collections.Generic.List<UIElement> children, double xOffset, double yOffset)
  {
    var nextPoint = new Point(xOffset, yOffset);

    // Compute the max height
    var maxLineHeight = 0.0;
    foreach (var child in children)
    {
      child.Arrange(new Rect(nextPoint, new Point(nextPoint.X + child.DesiredSize.Width, nextPoint.Y + child.DesiredSize.Height)));
      if (child.DesiredSize.Height > maxLineHeight)
      {
        maxLineHeight = child.DesiredSize.Height;
      }
            
      nextPoint.X = nextPoint.X + child.DesiredSize.Width;
    }

    return maxLineHeight;
  }
  #endregion
}
