using Markdig;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;
using System.Collections.Generic;

namespace SeltaVo.AI;

/// <summary>
/// Splitting of an answer into display segments and their citations
/// </summary>
internal partial class MediaAiMarkdownParser
{
    /// <summary>
    /// Splits markdown text into segments. A top-level list whose items are all citation links
    /// closes the segment before it and becomes that segment's citations; text after the last
    /// citation list forms a last segment without citations. Each segment's text is trimmed and
    /// padded after its line-ending links.
    /// </summary>
    /// <param name="text">The raw markdown text</param>
    /// <returns>The segments in text order; empty when the text is empty or only white space</returns>
    internal List<(string Text, List<MediaAiCitation> Citations)> ParseSegments(string text)
    {
        var segments = new List<(string Text, List<MediaAiCitation> Citations)>();
        if (string.IsNullOrWhiteSpace(text))
        {
            return segments;
        }

        var doc = Markdown.Parse(text, _pipeline);
        var segmentStart = 0;
        foreach (var block in doc)
        {
            if (block is ListBlock listBlock && TryExtractCitationList(listBlock) is { } citations)
            {
                var segmentText = text.Substring(segmentStart, block.Span.Start - segmentStart).Trim();
                segments.Add((AppendCharacterAfterLineEndingLinks(segmentText), citations));
                segmentStart = Math.Min(block.Span.End + 1, text.Length);
            }
        }

        var rest = text.Substring(segmentStart).Trim();
        if (rest.Length > 0)
        {
            segments.Add((AppendCharacterAfterLineEndingLinks(rest), new List<MediaAiCitation>()));
        }
        return segments;
    }

    /// <summary>
    /// Takes the conversation title from the text: a level-one heading that is the first block of
    /// the text is the title, and it is removed from the text.
    /// </summary>
    /// <param name="text">The text of the first segment of an answer</param>
    /// <returns>The text without the title heading, and the title, or the text unchanged and null</returns>
    internal (string Text, string? Title) ExtractConversationTitle(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return (text, null);
        }

        var doc = Markdown.Parse(text, _pipeline);
        if (doc.Count == 0 || doc[0] is not HeadingBlock { Level: 1 } heading)
        {
            return (text, null);
        }

        var title = GetInlineText(heading.Inline).Trim();
        var rest = heading.Span.End + 1 < text.Length ? text.Substring(heading.Span.End + 1).Trim() : string.Empty;
        return (rest, title.Length > 0 ? title : null);
    }

    /// <summary>
    /// Collects the position just after every link in the inlines that ends a line.
    /// </summary>
    /// <param name="container">The inline container to walk.</param>
    /// <param name="positions">The list to append found positions to.</param>
    private static void CollectLineEndingLinks(ContainerInline container, List<int> positions)
    {
        foreach (var inline in container)
        {
            if (inline is LinkInline link)
            {
                if (EndsLine(link))
                {
                    positions.Add(link.Span.End + 1);
                }
            }
            else if (inline is ContainerInline nested)
            {
                CollectLineEndingLinks(nested, positions);
            }
        }
    }
}
