/*
 * Gives text blocks a tooltip holding their full text whenever that text is trimmed, switched on
 * per element through the ShowOverFlowText attached property. Turning it on waits for Loaded. It
 * then records the text block under its Page ancestor, hooks IsTextTrimmedChanged and applies the
 * current trim state at once. GetShowOverFlowText reads from the same page-keyed lookup. When the
 * page unloads, all its text blocks are unhooked and lose their tooltips, and the page entry is
 * removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Views.Features;

namespace Tortenex.CrmDesktop.Views.Utils;

public static class TextblockAttachedProp
{
    /// <summary>
    /// The registered value is never set or read in this class; the accessors below work on the
    /// lookup instead.
    /// </summary>
    public static readonly DependencyProperty ShowOverFlowTextProperty = DependencyProperty.RegisterAttached(
        "ShowOverFlowText",
        typeof(bool),
        typeof(FrameworkElement),
        new PropertyMetadata(false));
    
    /// <summary>
    /// Maps each page to the text blocks registered under it; an entry and the page's Unloaded
    /// subscription are created together for the first text block of that page.
    /// </summary>
    private static ConcurrentDictionary<Page, List<TextBlock>> _pageBlockLookup = new();
    
    public static bool GetShowOverFlowText(FrameworkElement element)
    {
        // True only for a text block already registered under its current page; false for other
        // elements or before Loaded has run.
        bool response = false;
        if (element is TextBlock textBlock)
        {
            Page parent = textBlock.GetFirstAncestorOfType<Page>();
            response = parent != null && _pageBlockLookup.ContainsKey(parent) && _pageBlockLookup[parent].Contains(textBlock);
        }
        return response;
    }
    
    public static void SetShowOverFlowText(FrameworkElement element, bool input)
    {
        if (element is TextBlock textblock)
        {
            if (input)
            {
                textblock.Loaded += TextBlock_Loaded;
            }
            else
            {
                Page parent = textblock.GetFirstAncestorOfType<Page>();
                if (parent != null && _pageBlockLookup.ContainsKey(parent) && _pageBlockLookup[parent].Contains(textblock))
                {
                    _pageBlockLookup[parent].Remove(textblock);
                    textblock.IsTextTrimmedChanged -= TextBlock_IsTextTrimmedChanged;
                    ToolTipService.SetToolTip(textblock, null);
                }
            }
        }
    }

    private static void TextBlock_Loaded(object sender, RoutedEventArgs e)
    {
        TextBlock textblock = sender as TextBlock;
        if (textblock != null)
        {
            // The handler removes itself, so each true assignment registers once; a text block
            // with no Page ancestor still gets its tooltip set now but is not tracked for later
            // trim changes.
            textblock.Loaded -= TextBlock_Loaded;
            
            Page parent = textblock.GetFirstAncestorOfType<Page>();
            if (parent != null)
            {
                if (!_pageBlockLookup.ContainsKey(parent))
                {
                    _pageBlockLookup[parent] = new List<TextBlock>();
                    parent.Unloaded += Page_Unloaded;
                }

                // The Contains check keeps a repeated registration from adding a second
                // IsTextTrimmedChanged subscription.
                if (!_pageBlockLookup[parent].Contains(textblock))
                {
                    _pageBlockLookup[parent].Add(textblock);
                    textblock.IsTextTrimmedChanged += TextBlock_IsTextTrimmedChanged;
                }
            }

            HandleTextTrimmed(textblock);
        }
    }

    private static void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        Page parent = sender as Page;
        if (parent != null && _pageBlockLookup.ContainsKey(parent))
        {
            // Unhooks and clears the tooltip of every tracked block before dropping the entry and
            // the page's own Unloaded subscription, so a later load starts a fresh entry.
            foreach (var textBlock in _pageBlockLookup[parent])
            {
                textBlock.IsTextTrimmedChanged -= TextBlock_IsTextTrimmedChanged;
                ToolTipService.SetToolTip(textBlock, null);
            }
            _pageBlockLookup[parent].Clear();
            _pageBlockLookup.Remove(parent, out _);
            parent.Unloaded -= Page_Unloaded;
        }
    }

    public static void TextBlock_IsTextTrimmedChanged(TextBlock sender, IsTextTrimmedChangedEventArgs args)
    {
        HandleTextTrimmed(sender);
    }

    private static void HandleTextTrimmed(TextBlock textBlock)
    {
        if (textBlock != null)
        {
            if (textBlock.IsTextTrimmed)
            {
                // A new ToolTip is built on each trim, styled with the application resource
                // OverFlowToolTip and holding the text as it is at that moment; untrimmed text
                // removes the tooltip.
                var toolt = new ToolTip();
                toolt.Style = Application.Current.Resources["OverFlowToolTip"] as Style;
                toolt.Content = textBlock.Text;
                ToolTipService.SetToolTip(textBlock, toolt);
            }
            else
            {
                ToolTipService.SetToolTip(textBlock, null);
            }
        }
    }
}
