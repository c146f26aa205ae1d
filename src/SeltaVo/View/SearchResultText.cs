using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Windows.UI.Text;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Localization;
using Run = Microsoft.UI.Xaml.Documents.Run;

namespace SeltaVo.View
{
    //
    // Provides a text control to highlight matched keywords in search results.
    // Only matched here is the text search function, object search is not supported.
    //
    public class SearchResultText : ContentPresenter
    {
        // only for text search, not for object search
        public static readonly DependencyProperty SearchTextProperty =
            DependencyProperty.Register(nameof(SearchText), typeof(string), typeof(SearchResultText),
                new PropertyMetadata(null, TextChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(nameof(Text), typeof(string), typeof(SearchResultText),
                new PropertyMetadata(null, TextChanged));

        public TextTrimming TextTrimming { get; set; }
        public FontWeight SearchTextFontWeight { get; set; }

        public string SearchText
        {
            get => (string)GetValue(SearchTextProperty);
            set => SetValue(SearchTextProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Both Text and SearchText use this callback, so a change to either discards the current
        /// layout and builds a new one.
        /// </summary>
        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SearchResultText stackPanel)
            {
                stackPanel.RebuildContent();
            }
        }

        private void RebuildContent()
        {
            var rtb = BuildRichTextBlock(Text, SearchText, FontSize, Foreground, FontWeight, SearchTextFontWeight);

            // Null or empty Text yields no block, so the presenter shows nothing.
            if (rtb == null)
            {
                Content = null;
                return;
            }

            // The first layout is limited to one line with an ellipsis; trimming is what triggers
            // the two-line layout.
            rtb.MaxLines = 1;
            rtb.TextTrimming = TextTrimming.CharacterEllipsis;
            rtb.TextWrapping = TextWrapping.Wrap;

            Content = rtb;

            // The handler removes itself on the first trimmed size change, so the two-line layout
            // is built at most once per rebuild.
            SizeChangedEventHandler onSizeChanged = null;
            onSizeChanged = (sender, e) =>
            {
                if (!rtb.IsTextTrimmed)
                    return;

                rtb.SizeChanged -= onSizeChanged;
                BuildTwoLineLayout(rtb);
            };
            rtb.SizeChanged += onSizeChanged;
        }

        private void BuildTwoLineLayout(RichTextBlock rtb)
        {
            var overflowBlock = new RichTextBlockOverflow();
            // The block is cleared from Content first because it is added to a new StackPanel
            // below, and an element can have only one parent.
            Content = null;
            Flyout showMoreFlyout = null;

            // Text that does not fit in rtb flows into overflowBlock, which becomes the second
            // line.
            rtb.OverflowContentTarget = overflowBlock;

            var showMoreButton = new HyperlinkButton
            {
                Content = VaultCrmCommonMessageManager.ShowMoreMessage,
                Visibility = Visibility.Collapsed,
                VerticalAlignment = VerticalAlignment.Bottom,
                FontSize = FontSize,
                Padding = new Thickness(0),
            };

            showMoreButton.Click += (s, _) =>
            {
                // The flyout is built on the first click and reused; its text is the Text value at
                // that moment.
                if (showMoreFlyout == null)
                {
                    showMoreFlyout = new Flyout();
                    showMoreFlyout.Placement = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode.Bottom;

                    var style = new Style(typeof(FlyoutPresenter))
                    {
                        BasedOn = Application.Current.Resources["DefaultFlyoutPresenterStyle"] as Style
                    };
                    // Horizontal scrolling is disabled so the full text wraps to the flyout width
                    // instead of scrolling sideways.
                    style.Setters.Add(new Setter(ScrollViewer.HorizontalScrollModeProperty, ScrollMode.Disabled));
                    style.Setters.Add(new Setter(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled));
                    showMoreFlyout.FlyoutPresenterStyle = style;
                    showMoreFlyout.Content = new TextBlock
                    {
                        Text = Text,
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = FontSize
                    };
                }

                showMoreFlyout.ShowAt((FrameworkElement)s);
            };

            // When the text changes (insert/delete), the height of rtb should also be updated.
            rtb.SizeChanged += (_, _) =>
            {
                // The overflow is capped at the height of rtb, so it shows roughly one more line;
                // a zero height during layout is skipped.
                if (rtb.ActualHeight > 0)
                    overflowBlock.MaxHeight = rtb.ActualHeight;
            };
            // The block already has its size here, so the cap is applied once now as well.
            if (rtb.ActualHeight > 0)
                overflowBlock.MaxHeight = rtb.ActualHeight;

            // When the RichTextBlock overflows, *and* turns out to have overflow content (there is a
            // subtle difference) then the flyout button becomes visible.
            overflowBlock.SizeChanged += (_, _) =>
            {
                // Only real overflow content shows the link, so text that just fits on the second
                // line shows no link.
                showMoreButton.Visibility = overflowBlock.HasOverflowContent
                    ? Visibility.Visible : Visibility.Collapsed;
            };

            var withButton = new Grid();
            // The star column takes the remaining width for the overflow text and the auto column
            // sizes the link to its caption.
            withButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            withButton.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Grid.SetColumn(overflowBlock, 0);
            Grid.SetColumn(showMoreButton, 1);
            withButton.Children.Add(overflowBlock);
            withButton.Children.Add(showMoreButton);

            var presenter = new StackPanel
            {
                Orientation = Orientation.Vertical
            };

            presenter.Children.Add(rtb);
            presenter.Children.Add(withButton);
            Content = presenter;
        }

        private RichTextBlock BuildRichTextBlock(string text, string searchText, double fontSize, Brush foreground, FontWeight fontWeight, FontWeight searchTextFontWeight)
        {
            if (string.IsNullOrEmpty(text))
                return null;

            RichTextBlock rtb;

            // A non-positive size falls back to 14 so the block stays visible.
            if (fontSize <= 0)
            {
                fontSize = 14.0;
            }
            rtb = new RichTextBlock
            {
                FontSize = fontSize,
                Foreground = foreground,
                FontFamily = new FontFamily("XamlAutoFontFamily"),
                IsTapEnabled = true
            };

            var paragraph = new Paragraph();

            if (string.IsNullOrEmpty(searchText))
            {
                paragraph.Inlines.Add(new Run
                {
                    Text = text,
                    FontWeight = Microsoft.UI.Text.FontWeights.Normal
                });
            }
            else
            {
                // The search text is escaped, so it is matched literally and without regard to
                // case.
                var matches = new Regex(Regex.Escape(searchText), RegexOptions.IgnoreCase).Matches(text)
                  .Cast<Match>()
                  .ToList();
                if (matches.Count > 0)
                {
                    // Each character gets its own flag, so overlapping matches merge into one bold
                    // stretch. For example "abcabc" searched with "bc" flags indexes 1, 2, 4 and 5
                    // and gives the runs "a", "bc", "a", "bc".
                    bool[] highlights = new bool[text.Length];
                    foreach (var m in matches.OrderBy((x) =>
                    {
                        return x.Index;
                    }))
                    {
                        for (int i = m.Index; i < m.Index + m.Length; i++)
                        {
                            highlights[i] = true;
                        }
                    }

                    // Starting from the state of the first character means the first run is never
                    // emitted empty.
                    bool chunkedToChunk = highlights[0];
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (chunkedToChunk == highlights[i])
                        {
                            sb.Append(text.Substring(i, 1));
                        }
                        else
                        {
                            // On every change between bold and plain, the collected stretch
                            // becomes a run and collection restarts with the current character.
                            paragraph.Inlines.Add(new Run
                            {
                                Text = sb.ToString(),
                                FontWeight = chunkedToChunk ? searchTextFontWeight : fontWeight
                            });
                            sb = new StringBuilder(text.Substring(i, 1));
                            chunkedToChunk = highlights[i];
                        }
                    }

                    // Text is not empty here, so the last stretch always holds at least one
                    // character and is added.
                    if (sb.Length > 0)
                    {
                        paragraph.Inlines.Add(new Run
                        {
                            Text = sb.ToString(),
                            FontWeight = chunkedToChunk ? searchTextFontWeight : fontWeight
                        });
                    }
                }
                else
                {
                    // Without any match the whole text is one run of normal weight.
                    paragraph.Inlines.Add(new Run
                    {
                        Text = text,
                        FontWeight = Microsoft.UI.Text.FontWeights.Normal
                    });
                }
            }
            rtb.Blocks.Add(paragraph);
            return rtb;
        }
    }
}
