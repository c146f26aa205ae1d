/*
 * Shows a flyout above a target element that lists messages, each in a row with an error or
 * warning icon beside wrapped text. All three constructors fill one message-to-flag dictionary and
 * then call SetDefault, which builds the content a single time and sets placement and brushes.
 * Because the rows are built during construction, later changes to the messages are not shown.
 * ShowWithDefault only opens the flyout that is already prepared.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI.Text;
using System;
using System.Collections.Generic;

namespace SeltaVo.View.Controls;
using Colors = Microsoft.UI.Colors;

public class ShowErrorWarningMsgsFlyout : TortenexFlyout
{
    /// <summary>
    /// The key is the message text, and the value is true for the error icon or false for the
    /// warning icon. Keys are unique, so a repeated message appears as a single row.
    /// </summary>
    private readonly Dictionary<string, bool> _dictMessages;

    public ShowErrorWarningMsgsFlyout(List<string> messages, FrameworkElement placementTarget, bool allError = true)
    {
        _dictMessages = new Dictionary<string, bool>();
        if (messages != null)
        {
            foreach (var m in messages)
            {
                // The indexer overwrites instead of throwing, so the list ["a", "a"] gives one row
                // rather than an exception.
                _dictMessages[m] = allError;
            }
        }

        SetDefault(placementTarget);
    }

    /// <summary>
    /// Wraps the one message in a single-element list and reuses the list constructor, with error
    /// choosing the icon.
    /// </summary>
    public ShowErrorWarningMsgsFlyout(string message, FrameworkElement placementTarget, bool error = true) : this(
        [message], placementTarget, error)
    {
    }

    public ShowErrorWarningMsgsFlyout(Dictionary<string, bool> messages, FrameworkElement placementTarget)
    {
        // The caller's dictionary is stored by reference, and null becomes an empty flyout.
        _dictMessages = messages ?? new Dictionary<string, bool>();
        SetDefault(placementTarget);
    }

    private FrameworkElement PrepareContent()
    {
        var content =
            new StackPanel
            {
                Padding = new Thickness(0, 24, 24, 24)
            }; // padding of default sunrise flyout taken it out since we need
        // With no messages, the flyout shows only the empty padded panel.
        if (_dictMessages.Count == 0)
        {
            return content;
        }

        var counter = 0;
        foreach (var kvp in _dictMessages)
        {
            var grid = new Grid();
            // The two columns, 52 + 308, add up to the fixed 360 grid width, with the icon in
            // column 0 and the text in column 1.
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(52, GridUnitType.Pixel)});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(308, GridUnitType.Pixel)});
            grid.Width = 360; // fixed width for the expected size of the message flyout
            var text = new TextBlock
            {
                FontFamily = new FontFamily("Segoe UI"),
                FontSize = (double) Application.Current.Resources["Sunrise14"],
                FontStyle = FontStyle.Normal,
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Text = kvp.Key,
                Width = 308,
            };
            var img = PrepareImages(kvp.Value);
            grid.Children.Add(img);
            grid.Children.Add(text);
            Grid.SetColumn(img, 0);
            Grid.SetColumn(text, 1);
            content.Children.Add(grid);
            // Dictionary enumeration gives no index, so counter tracks the row position. With
            // three messages, rows 0 and 1 get 16 px of bottom padding and row 2 gets none, so the
            // spacing falls only between rows.
            if (counter != _dictMessages.Count - 1)
            {
                grid.Padding = new Thickness(0, 0, 0, 16); // bottom padding to each message row.
            }

            counter++;
        }

        return content;
    }

    public void ShowWithDefault()
    {
        // Content, placement and target were already set in the constructor, so opening only needs
        // IsOpen.
        IsOpen = true;
    }

    private void SetDefault(FrameworkElement placementTarget)
    {
        Content = PrepareContent();
        Placement = PlacementMode.Top; // default behaviour
        PlacementTarget = placementTarget;
        Background = new SolidColorBrush(Colors.White);
        // The as cast leaves BorderBrush null if the resource is not a SolidColorBrush.
        BorderBrush = Application.Current.Resources["FlyoutBorderBrush"] as SolidColorBrush;
    }

    private Image PrepareImages(bool isError)
    {
        SvgImageSource img;
        if (isError)
        {
            img = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-error-sync.svg"));
        }
        else
        {
            img = new SvgImageSource(new Uri("ms-appx:///CRMDesktopResources/Assets/SVG_GenericWarning.svg"));
        }

        // The 20x20 icon is aligned to the top, so it stays level with the first line of text that
        // wraps.
        return new Image
        {
            Width = 20,
            Height = 20,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Center,
            Source = img
        };
    }
}
