/*
 * Converts element coordinates inside a WinUI XAML island into physical screen pixels and builds
 * rectangles from them, such as an element's screen bounds or its visible part inside a GridView
 * relative to the window. PointToScreen is the core. It finds the outermost XamlRoot, maps the
 * point into the root content, scales it by the rasterization scale and passes it to
 * Display.ClientToScreen with the island's window handle. The rectangle helpers call it for two
 * opposite corners and build a Rect from them.
 */
using System;
using DisplayFunctions;
using Microsoft.UI.Content;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.WinUI.Helpers;
using Microsoft.UI;
using Tortenex.CrmDesktop.Views.Windows;
using Windows.Foundation;
using WinUIEx;


namespace Tortenex.CrmDesktop.Views.Utils;

public static class PositionExtension
{
    /// <summary>
    /// Clips the element's screen rectangle to the container's and shifts it by window.Position;
    /// e.g. element (500,300)-(700,400), container (450,250)-(650,600) and a window at (400,200)
    /// give X 100, Y 100, width 150 and height 100. With no overlap it returns a zero-size rect at
    /// the element's window-relative corner, and on any exception it returns Rect.Empty.
    /// </summary>
    public static Rect GetDwmThumbnailPlacement(this FrameworkElement element, GridView containerListView, WindowBase window)
    {
        try
        {
            Point absolutePosition = element.PointToScreen(new Point(0, 0));
            Point absoluteMaxPosition = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
            Rect finalRect = new Rect(absolutePosition, absoluteMaxPosition);

            Point absoluteRecPosition = containerListView.PointToScreen(new Point(0, 0));
            Point absoluteRecMaxPosition = containerListView.PointToScreen(new Point(containerListView.ActualWidth,
                containerListView.ActualHeight));

            Rect containerRect = new Rect(absoluteRecPosition, absoluteRecMaxPosition);
            Point relativePosition = new Point(absolutePosition.X - window.Position.X,
                absolutePosition.Y - window.Position.Y);

            finalRect.Intersect(containerRect);
            if (finalRect == Rect.Empty) return new Rect(relativePosition.X, relativePosition.Y, 0, 0);
            finalRect.X -= window.Position.X;
            finalRect.Y -= window.Position.Y;
            
            return finalRect;
        }
        catch (Exception e)
        {
            return Rect.Empty;
        }
    }

    /// <summary>
    /// Takes the smaller height, and when the element's height is the smaller one it subtracts the
    /// gap again; e.g. 80 and 100 give 60, while 120 and 100 give 100. The result is never below 0.
    /// </summary>
    private static double GetHeight(double elementActualHeight, double recOverlapHeight)
    {
        double height = Math.Min(elementActualHeight, recOverlapHeight);
        if (height == elementActualHeight)
        {
            var subtractValue = Math.Abs(elementActualHeight - recOverlapHeight);
            height -= subtractValue;
        }

        height = Math.Max(0, height);
        return height;
    }
    
    /// <summary>
    /// Recurses into the parent while the root content's parent element belongs to a different
    /// XamlRoot; returns null when the element has no XamlRoot.
    /// </summary>
    public static XamlRoot GetXamlRoot(this FrameworkElement childElement)
    {
        XamlRoot main = childElement.XamlRoot;

        if (main?.Content != null)
        {
            // Check if the Content is a FrameworkElement with a parent
            if (main.Content is FrameworkElement { Parent: FrameworkElement parentElement } && parentElement.XamlRoot != main)
            {
                // This indicates the XAML Island is nested within a XAML Island, we need to find the root element
                return GetXamlRoot(parentElement);
            }
        }

        // This indicates the XAML Island is not nested within a XAML Island
        return main;
    }
    
    /// <summary>
    /// Returns the point unchanged when there is no root or no island environment. Otherwise the
    /// root-relative point in DIPs is multiplied by RasterizationScale, so (100,40) at scale 1.5
    /// becomes (150,60), before ClientToScreen is called with the window handle that Win32Interop
    /// derives from the AppWindowId.
    /// </summary>
    public static Point PointToScreen(this FrameworkElement element, Point point)
    {
        XamlRoot xamlRoot = GetXamlRoot(element);
        if (xamlRoot == null || xamlRoot.ContentIslandEnvironment == null)
        {
            return point;
        }

        IntPtr handle = Win32Interop.GetWindowFromWindowId(xamlRoot.ContentIslandEnvironment.AppWindowId);
        
        Point newPoint = element.TransformToVisual(xamlRoot.Content).TransformPoint(point);
        newPoint.X *= xamlRoot.RasterizationScale;
        newPoint.Y *= xamlRoot.RasterizationScale;
        return global::DisplayFunctions.Display.ClientToScreen(handle, newPoint);
    }
    
    public static Rect GetScreenRect(this FrameworkElement element)
    {
        Point topleft = element.PointToScreen(new Point(0, 0));
        Point bottomright = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
        return new Rect(topleft, bottomright);
    }
    
    /// <summary>
    /// Walks up VisualTreeHelper parents until one is of type T; returns null when the root is
    /// reached without a match.
    /// </summary>
    public static T GetAncestorOfType<T>(FrameworkElement child) where T : FrameworkElement
    {
        var parent = VisualTreeHelper.GetParent(child);
        if (parent != null && !(parent is T))
            return GetAncestorOfType<T>((FrameworkElement)parent);
        return (T)parent;
    }


}
