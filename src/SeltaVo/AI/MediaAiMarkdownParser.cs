using Markdig;
using Markdig.Extensions.Tables;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.AI;

/// <summary>
/// Processes markdown for mobile display
/// </summary>
internal partial class MediaAiMarkdownParser
{
    // braille empty pattern character, this is invisible in the UI but still counts as text for markdown parsing,
    // so we can use it to trick the markdown parser into rendering links that are followed by line endings as if they
    // are followed by visible text.
    private const char BraillePaddingChar = '\u2800'; // invisible character that markdown will not collapse

    /// <summary>
    /// Precise source locations are needed because link spans are used as insertion offsets into
    /// the raw text; pipe tables are enabled so that table cells are parsed as inline content.
    /// </summary>
    private readonly MarkdownPipeline _pipeline = new MarkdownPipelineBuilder()
        .UsePreciseSourceLocation()
        .UsePipeTables()
        .Build();

    /// <summary>
    /// Appends a character after any link that is followed by a line ending, so that the markdown renderer treats it as inline content
    /// instead of a standalone block.
    /// </summary>
    /// <remarks>
    /// LLMs often emit links at the end of a line which formats the link as its own block, this causes it to render by itself on a new line.
    /// This method works around that by appending a character to links followed by line endings so that the parser treats them as text within their lines.
    /// </remarks>
    /// <param name="text">The raw markdown text</param>
    /// <returns>The processed text with padding after line-ending links</returns>
    internal string AppendCharacterAfterLineEndingLinks(string text)
    {
        // Null or empty input is returned as is, without parsing.
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var doc = Markdown.Parse(text, _pipeline);

        var positions = new List<int>();
        CollectLineEndingLinkPositions(doc, positions);

        if (positions.Count == 0)
        {
            return text;
        }

        // Insertions go from the highest offset to the lowest, so that earlier offsets are not
        // shifted by earlier inserts. For example, positions 10 and 25 get their characters at 25
        // first and then at 10.
        var sb = new StringBuilder(text);
        positions.Sort();
        for (int i = positions.Count - 1; i >= 0; i--)
        {
            sb.Insert(positions[i], BraillePaddingChar);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Extracts citations from a markdown list whose items are each a single citation link.
    /// Returns <c>null</c> if any item in the list isn't a citation link.
    /// </summary>
    /// <param name="listBlock">The markdown list to extract citations from.</param>
    /// <returns>The list of citations, or <c>null</c> when the list isn't a pure citations list.</returns>
    internal List<MediaAiCitation>? TryExtractCitationList(ListBlock listBlock)
    {
        // Returns null as soon as any item is not a citation link, so that a mixed list is left
        // for normal rendering.
        var citations = new List<MediaAiCitation>();
        foreach (var block in listBlock)
        {
            // Every child of a ListBlock is assumed to be a ListItemBlock; any other child type
            // makes the cast throw.
            var item = (ListItemBlock)block;
            var citation = ExtractCitation(item);
            if (citation == null)
            {
                return null;
            }
            citations.Add(citation);
        }
        return citations;
    }

    /// <summary>
    /// Recursively walks the document and collects link positions from the inlines of every leaf block.
    /// </summary>
    /// <param name="container">The block container to walk.</param>
    /// <param name="positions">The list to append found positions to.</param>
    private static void CollectLineEndingLinkPositions(ContainerBlock container, List<int> positions)
    {
        // Recurses into container blocks such as lists and quotes, so that links nested inside
        // them are found too.
        foreach (Block block in container)
        {
            if (block is ContainerBlock childContainer)
            {
                CollectLineEndingLinkPositions(childContainer, positions);
            }
            else if (block is LeafBlock { Inline: not null } leaf)
            {
                CollectLineEndingLinks(leaf.Inline, positions);
            }
        }
    }

    /// <summary>
    /// Determines whether the given inline, or one of its ancestors, ends a line.
    /// </summary>
    /// <param name="inline">The inline node to evaluate.</param>
    /// <returns><c>true</c> if it ends a line, otherwise <c>false</c>.</returns>
    private static bool EndsLine(Inline inline)
    {
        // check immediate siblings first
        for (Inline? node = inline; node != null; node = node.Parent)
        {
            // Walks up through the parent inlines, so that a link inside emphasis still counts as
            // line-ending when its enclosing inline is the one followed by a break.
            if (node.NextSibling is LineBreakInline)
            {
                // a line break explicitly ends a line
                return true;
            }
            // The nearest following sibling at any level decides the result; only a line break
            // counts as ending the line.
            if (node.NextSibling != null)
            {
                // some other content, this link doesn't end a line
                return false;
            }
        }
        // no next siblings, this link ends a container and probably a line.
        return true;
    }

    /// <summary>
    /// Extracts a citation from a list item, validating that it contains a single paragraph with a qualified link inline.
    /// </summary>
    /// <param name="item">The list item block to extract from.</param>
    /// <returns>The extracted citation, or null if the item doesn't match the citation pattern.</returns>
    internal MediaAiCitation? ExtractCitation(ListItemBlock item)
    {
        // validate the list item contains a single paragraph
        if (item.Count != 1 || item[0] is not ParagraphBlock paragraph)
        {
            // An item holding more than one block, or a non-paragraph block, cannot be a citation.
            return null;
        }

        // validate the paragraph contains a single citation link
        var firstInline = paragraph.Inline?.FirstChild;
        // The paragraph must hold nothing but one link with the citation scheme; any surrounding
        // text disqualifies it.
        if (!(firstInline is LinkInline link && firstInline.NextSibling == null && IsCitationLink(link)))
        {
            return null;
        }
        return ParseCitationFromLink(link);
    }

    /// <summary>
    /// Parses a citation from a qualified link inline, taking the id and name from the link text and keeping the link url.
    /// </summary>
    /// <param name="link">The link inline containing the citation.</param>
    /// <returns>A citation instance with extracted id, name, and url components.</returns>
    internal MediaAiCitation ParseCitationFromLink(LinkInline link)
    {
        var linkText = GetInlineText(link);
        var url = link.Url;

        // link text of the form "id", name gives both an id and a name
        if (linkText.StartsWith("\""))
        {
            // An opening quote with no closing quote falls through, and the whole text becomes the
            // name.
            var closingQuote = linkText.IndexOf('"', 1);
            if (closingQuote >= 0)
            {
                // For example, "42", Report gives the id 42 and the name Report; a leading comma
                // and surrounding spaces are removed from the name.
                var id = linkText.Substring(1, closingQuote - 1);
                var name = linkText.Substring(closingQuote + 1).TrimStart(',').Trim();
                return new MediaAiCitation(id, name, url);
            }
        }

        // otherwise the whole link text is the name
        return new MediaAiCitation(null, linkText, url);
    }

    /// <summary>
    /// Recursively collects text from inline containers, handling literal inlines and nested containers to preserve the full text.
    /// </summary>
    /// <param name="container">The container inline to extract text from.</param>
    internal string GetInlineText(ContainerInline? container)
    {
        if (container == null)
        {
            return string.Empty;
        }

        var sb = new System.Text.StringBuilder();
        foreach (var inline in container)
        {
            // Only literal text is kept; code spans, line breaks and other non-container inlines
            // are dropped, while nested emphasis and links are descended into.
            if (inline is LiteralInline literal)
            {
                sb.Append(literal.Content.ToString());
            }
            else if (inline is ContainerInline nestedContainer)
            {
                sb.Append(GetInlineText(nestedContainer));
            }
        }
        return sb.ToString();
    }

    private bool IsCitationLink(LinkInline link)
    {
        // A link with a null url is never a citation; the scheme comparison uses the default
        // culture-sensitive StartsWith.
        return link.Url?.StartsWith("com.tortenex.vaultcrm://") ?? false;
    }
}
