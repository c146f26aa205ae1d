/*
 * Hosts a suggestion list and reports through a static flag on VMSuggestionSection whether that
 * list is being scrolled. On load it finds the list's inner ScrollViewer and hooks its ViewChanged
 * event, and on unload it unhooks it. Other code can read and set the scroll offset through
 * ViewUtils.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Suggestions;

namespace SeltaVo.View.Controls.Suggestions;

public sealed partial class SuggestionSection : UserControl
{
    public SuggestionSection()
    {
        this.InitializeComponent();
    }

    private ScrollViewer _listViewScroll;

    public void SetVerticalScrollOffset(double verticalOffset)
    {
        ViewUtils.SetScrollViewerVerticalOffset(this.listView, verticalOffset);
    }

    public double GetVerticalScrollOffset()
    {
        return ViewUtils.GetScrollViewerVerticalOffset(this.listView);
    }

    private void listView_Loaded(object sender, RoutedEventArgs e)
    {
        // Expects the list template's first visual child to be a Border that wraps the
        // ScrollViewer; if either cast fails, scroll tracking is not set up.
        var border = VisualTreeHelper.GetChild(sender as ListView, 0) as Border;
        if (border == null)
        {
            return;
        }

        _listViewScroll = border.Child as ScrollViewer;
        if (_listViewScroll == null)
        {
            return;
        }
        _listViewScroll.ViewChanged += _listViewScroll_ViewChanged;
    }

    private void listView_Unloaded(object sender, RoutedEventArgs e)
    {
        if (_listViewScroll != null)
        {
            _listViewScroll.ViewChanged -= _listViewScroll_ViewChanged;
        }
    }
    
    private void _listViewScroll_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
    {
        // Sections that are not from the home page leave the flag alone, but a DataContext that is
        // not a VMSuggestionSection still updates it.
        if (this.DataContext is VMSuggestionSection suggestion && !suggestion.IsFromHomePage)
        {
            return;
        }
        // The flag is static and shared by every section: it is true while a scroll is in progress
        // and false once the view settles.
        if (e.IsIntermediate)
        {
            VMSuggestionSection.IsSuggestionListViewScrolling = true;
        }
        else
        {
            VMSuggestionSection.IsSuggestionListViewScrolling = false;
        }
    }
}
