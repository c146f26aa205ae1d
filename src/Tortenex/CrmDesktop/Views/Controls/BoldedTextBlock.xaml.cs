/*
 * Text control that shows either plain text or a sequence of styled runs, chosen by
 * IsSearchResult. While loaded, it watches IsSearchResult, SearchText and BoldedTextGroups
 * together and rebuilds the inner TextBlock on the main thread whenever any of them changes.
 * Unloading disposes that subscription. The tooltip carries the plain SearchText and is only set
 * again when that text differs from the last one applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData.Binding;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using ReactiveUI;
using Tortenex.CrmDesktop.Views.Interfaces;
using WinRT;

namespace Tortenex.CrmDesktop.Views.Controls;

[GeneratedBindableCustomProperty()]
public sealed partial class BoldedTextBlock : UserControl
{
    #region Fields
    /// <summary>
    /// Last text given to the tooltip, so an unchanged text doesn't reset it.
    /// </summary>
    private string? _currentToolTipText;
    #endregion

    /// <summary>
    /// Holds the subscription made on Loaded; Unloaded disposes and clears it, so loading again
    /// creates a fresh one.
    /// </summary>
    private List<IDisposable> _rxDisposables = new();

    #region Properties
    public TextWrapping TextWrapping
    {
        get => (TextWrapping) GetValue(TextWrappingProperty);
        set => SetValue(TextWrappingProperty, value);
    }

    public int MaxLines
    {
        get => (int) GetValue(MaxLinesProperty);
        set => SetValue(MaxLinesProperty, value);
    }

    public bool IsSearchResult
    {
        get => (bool) GetValue(IsSearchResultProperty);
        set => SetValue(IsSearchResultProperty, value);
    }

    public string? SearchText
    {
        get => (string?) GetValue(SearchTextProperty);
        set => SetValue(SearchTextProperty, value);
    }

    public IObservableCollection<ITextRun>? BoldedTextGroups
    {
        get => (IObservableCollection<ITextRun>?) GetValue(BoldedTextGroupsProperty);
        set => SetValue(BoldedTextGroupsProperty, value);
    }

    public static readonly DependencyProperty TextWrappingProperty =
        DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(BoldedTextBlock), new PropertyMetadata(TextWrapping.NoWrap));

    public static readonly DependencyProperty MaxLinesProperty =
        DependencyProperty.Register("MaxLines", typeof(int), typeof(BoldedTextBlock), new PropertyMetadata(0));

    public static readonly DependencyProperty IsSearchResultProperty =
        DependencyProperty.Register("IsSearchResult", typeof(bool), typeof(BoldedTextBlock), new PropertyMetadata(false));

    public static readonly DependencyProperty SearchTextProperty =
        DependencyProperty.Register("SearchText", typeof(string), typeof(BoldedTextBlock), new PropertyMetadata(null));

    public static readonly DependencyProperty BoldedTextGroupsProperty =
        DependencyProperty.Register("BoldedTextGroups", typeof(IObservableCollection<ITextRun>), typeof(BoldedTextBlock), new PropertyMetadata(null));
    #endregion

    public BoldedTextBlock()
    {
        InitializeComponent();
    }

    #region Methods
    protected void AddRxDisposable(IDisposable disposable) => _rxDisposables.Add(disposable);

    protected void CleanupRxDisposables()
    {
        _rxDisposables.ForEach(x =>
        {
            x.Dispose();
            x = null;
        });
        _rxDisposables.Clear();
    }
    #endregion

    #region Event Handlers
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // WhenAnyValue emits the current triple at once, so the block fills as soon as it loads.
        // Replacing BoldedTextGroups triggers an update, but adding or removing items inside the
        // same collection does not.
        AddRxDisposable(
            this.WhenAnyValue
            (
                x => x.IsSearchResult,
                x => x.SearchText,
                x => x.BoldedTextGroups
            ).ObserveOn(RxApp.MainThreadScheduler).Subscribe(x =>
                {
                    UpdateTextBlock(x.Item1, x.Item2, x.Item3);
                }
            )
        );
    }

    private void UserControl_Unloaded(object sender, RoutedEventArgs e) => CleanupRxDisposables();
    #endregion

    private void UpdateTextBlock(bool isSearchResult, string? text, IObservableCollection<ITextRun>? textRuns)
    {
        // Both inputs are required even in plain mode; with either null the block is emptied and
        // the tooltip keeps its previous text.
        if (text is null || textRuns is null)
        {
            TextBlockElement.Inlines?.Clear();
            TextBlockElement.Text = "";
            return;
        }

        // Snapshot of the runs taken once, so this pass works on a fixed list.
        var groups = textRuns.ToList();

        if (isSearchResult)
        {
            // Old runs are removed first so each update replaces rather than appends. Example:
            // runs "Jo" bold orange and "hn" normal black become two Runs with those styles.
            TextBlockElement.Inlines?.Clear();

            foreach (var group in groups)
            {
                TextBlockElement.Inlines.Add(
                    new Run
                    {
                        Text = group.Text,
                        FontWeight = GetFontWeight(group.FontWeight),
                        Foreground = new SolidColorBrush(GetColor(group.ForegroundColor))
                    });
            }
        }
        else
        {
            // Plain mode ignores the runs and shows the text as is.
            TextBlockElement.Text = text;
        }
        
        // Runs on both paths, so the tooltip always shows the full plain text even when the block
        // shows styled runs.
        if (!string.Equals(_currentToolTipText, text))
        {
            _currentToolTipText = text;
            ToolTipService.SetToolTip(TextBlockElement, text);
        }
    }

    /// <summary>
    /// Only Orange maps to a non-black colour; any other value falls back to black.
    /// </summary>
    private global::Windows.UI.Color GetColor(TextRunColor textRunColor)
    {
        switch (textRunColor)
        {
            case TextRunColor.Black:
                return Colors.Black;
            case TextRunColor.Orange:
                return Colors.Orange;
            default:
                return Colors.Black;
        }
    }

    /// <summary>
    /// Any value not listed falls back to Normal.
    /// </summary>
    private global::Windows.UI.Text.FontWeight GetFontWeight(TextRunFontWeight textRunFontWeight)
    {
        switch (textRunFontWeight)
        {
            case TextRunFontWeight.Normal:
                return FontWeights.Normal;
            case TextRunFontWeight.Bold:
                return FontWeights.Bold;
            case TextRunFontWeight.SemiBold:
                return FontWeights.SemiBold;
            default:
                return FontWeights.Normal;
        }
    }
}
