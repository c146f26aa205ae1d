/*
 * Renders HTML strings into WinUI text controls through two attached properties. Text puts its
 * value verbatim into a single Run, while HtmlText parses the value with HtmlAgilityPack and walks
 * the node tree recursively to build XAML elements as XElement trees. The resulting XAML is turned
 * into real elements with XamlReader.Load. RichTextBlock targets get one Paragraph block, built on
 * a worker task when the data context is a VMSuggestionBlock. TextBlock targets get a list of
 * separately loaded inlines built from inline-only forms. The recursive builders share an
 * olulDepth counter that drives list indentation, and a line-break cap that limits collapsed
 * suggestions to four top-level breaks.
 */
namespace SeltaVo.View.Controls.Suggestions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Xml.Linq;
using HtmlAgilityPack;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Suggestions;
using static SeltaVo.Utils.AppMessage;

public class RichTextBlockHelper
    {
        /// <summary>
        /// Attached plain-text property; the default is an empty string, and each change rebuilds
        /// the target's content in OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
                   DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RichTextBlockHelper),
                   new PropertyMetadata(string.Empty, OnTextChanged));

        public static string GetText(DependencyObject obj)
        {
            return (string)obj.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject obj, string value)
        {
            obj.SetValue(TextProperty, value);
        }

        /// <summary>
        /// Replaces all existing content rather than appending, so the control only ever shows the
        /// latest value. Senders that are neither RichTextBlock nor TextBlock are ignored.
        /// </summary>
        private static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is RichTextBlock richText)
            {
                richText.Blocks.Clear();

                string html = e.NewValue.ToString();

                // The whole string becomes one Run inside one Paragraph, so any markup shows up
                // literally instead of being interpreted.
                Paragraph paragraph = new();
                paragraph.Inlines.Add(new Run { Text = html });
                richText.Blocks.Add(paragraph);
            }

            if (sender is TextBlock tb)
            {
                tb.Inlines.Clear();

                string html = e.NewValue.ToString();

                tb.Inlines.Add(new Run { Text = html });
            }
        }

        /// <summary>
        /// Attached HTML property; each change triggers a full re-render through OnHtmlTextChanged.
        /// </summary>
        public static readonly DependencyProperty HtmlTextProperty =
            DependencyProperty.RegisterAttached("HtmlText", typeof(string), typeof(RichTextBlockHelper),
            new PropertyMetadata(string.Empty, OnHtmlTextChanged));

        public static string GetHtmlText(DependencyObject obj)
        {
            return (string)obj.GetValue(HtmlTextProperty);
        }

        public static void SetHtmlText(DependencyObject obj, string value)
        {
            obj.SetValue(HtmlTextProperty, value);
        }

        /// <summary>
        /// Clears the target, then converts the HTML. RichTextBlock targets get one Paragraph
        /// block, and TextBlock targets get a list of inlines. Because this handler is async void
        /// and awaits the conversion, exceptions after the await are not returned to any caller, so
        /// the later steps wrap their work in try/catch.
        /// </summary>
        private static async void OnHtmlTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            RichTextBlock richText = sender as RichTextBlock;
            TextBlock tb = sender as TextBlock;

            if (richText is null && tb is null)
            {
                return;
            }

            // A null new value is treated as an empty string, which leads to the fallback Run in
            // AddChildren holding empty text.
            string html = e.NewValue?.ToString() ?? string.Empty;

            // strip line breaks
            html = System.Text.RegularExpressions.Regex.Replace(html, @"(\r\n)+|\r+|\n+|\t+", string.Empty, System.Text.RegularExpressions.RegexOptions.Singleline);

            // full controls the four-line-break cap in AddChildren; it only becomes false for a
            // suggestion block that is not on the detail view. isSuggestion selects the
            // worker-thread conversion.
            bool full = true;
            bool isSuggestion = false;
            if (richText != null)
            {
                richText.Blocks.Clear();

                if (richText.DataContext != null && richText.DataContext is VMSuggestionBlock vMSuggestionBlock)
                {
                    isSuggestion = true;
                    // On the detail view, a busy message is sent before the conversion and cleared
                    // inside the UI callback once loading succeeds or fails.
                    if (vMSuggestionBlock.IsOnSuggestionDetail)
                    {
                        SuggestionDetailSetBusyMessage.Send(new BoolMessage(true));
                    }
                    else
                    {
                        full = false;
                    }
                }
            }
            else if (tb != null)
            {
                tb.Inlines.Clear();
            }

            if (richText != null)
            {
                string xaml = null;
                if (isSuggestion)
                {
                    // Generation runs on a thread-pool task via Task.Run. An empty result means
                    // parsing failed, and no block is added.
                    xaml = await ConvertHTMLToXAML(html, full);
                    // A newer value may have been set while this conversion ran.
                    if (!Equals(GetHtmlText(richText), e.NewValue))
                    {
                        return;
                    }
                }
                // XamlReader.Load and all changes to richText happen inside the callback handed to
                // ThreadingUtil.RunOnUI. Non-suggestion HTML is also converted inside this
                // callback.
                ThreadingUtil.RunOnUI(() =>
                {
                    try
                    {
                        if (!isSuggestion)
                        {
                            xaml = ConvertHTMLToXAMLUI(html, full);
                        }
                        if (!string.IsNullOrEmpty(xaml))
                        {
                            // The generated root is a Paragraph, so the cast to Block succeeds. A
                            // null result is skipped instead of being added.
                            Block block = XamlReader.Load(xaml) as Block;
                            if (block != null)
                            {
                                richText.Blocks.Add(block);
                            }
                        }

                        // Header Size calc
                        if (!string.IsNullOrEmpty(html))
                        {
                            richText.Tag = string.Empty;
                            string[] lines = html.Split(new string[] { "<br>", "<BR>", Environment.NewLine }, StringSplitOptions.None);
                            if (lines != null && lines.Length > 4)
                            {
                                richText.Tag = "T";
                            }
                            else
                            {
                                // Falls back to 170 when the parent is not a Panel. For 170 the
                                // threshold is Convert.ToInt32(170 * 0.65917 - 1) =
                                // Convert.ToInt32(111.06) = 111 characters. A decoded text of 111
                                // or more characters therefore sets "T".
                                double width = (richText.Parent as Panel)?.ActualWidth ?? 170;
                                if (HttpUtility.HtmlDecode(html).Replace(Environment.NewLine, "").Length >= Convert.ToInt32(width * 0.65917 - 1))
                                {
                                    richText.Tag = "T";
                                }
                            }
                        }

                        if (richText.DataContext != null && richText.DataContext is VMSuggestionBlock vMSuggestionBlock && vMSuggestionBlock.IsOnSuggestionDetail)
                        {
                            SuggestionDetailSetBusyMessage.Send(new BoolMessage(false));
                        }
                    }
                    catch
                    {
                        // The catch path also clears the detail view's busy message, so an
                        // exception during load or measuring does not leave it set.
                        if (richText.DataContext is VMSuggestionBlock vMSuggestionBlock && vMSuggestionBlock.IsOnSuggestionDetail)
                        {
                            SuggestionDetailSetBusyMessage.Send(new BoolMessage(false));
                        }
                    }
                });
            }
            else if (tb != null)
            {
                ThreadingUtil.RunOnUI(() =>
                {
                    // Each top-level element is loaded as its own Inline. One fragment that fails
                    // to load is swallowed and skipped, and the remaining fragments are still
                    // added.
                    foreach (string xaml in ConvertHTMLToXAMLInlines(html, full, isSuggestion))
                    {
                        try
                        {
                            Inline inlineUI = XamlReader.Load(xaml) as Inline;
                            inlineUI = CleanLeadingWhitespace(inlineUI);
                            if (inlineUI != null)
                            {
                                tb.Inlines.Add(inlineUI);
                            }
                        }
                        catch
                        {
                        }
                    }
                });

            }
        }

        /// <summary>
        /// Trims leading inline content from a Span before it goes into a TextBlock. It repeatedly
        /// removes LineBreaks, whitespace-only Runs and nested Spans that become empty after their
        /// own recursive trim. It stops at the first inline with content. Example: Span[LineBreak,
        /// Run " ", Run "Hi"] becomes Span[Run "Hi"]. A Span left with nothing, or a
        /// whitespace-only Run, returns null so the caller drops it.
        /// </summary>
        private static Inline CleanLeadingWhitespace(Inline inline)
        {
            if (inline is Span span)
            {
                while (true)
                {
                    Inline firstInline = span.Inlines.FirstOrDefault();

                    bool isWhitespaceOrEmpty = false;

                    if (firstInline is LineBreak)
                    {
                        isWhitespaceOrEmpty = true;
                    }
                    else if (firstInline is Run run)
                    {
                        if (string.IsNullOrWhiteSpace(run.Text))
                        {
                            isWhitespaceOrEmpty = true;
                        }
                    }
                    else if (firstInline is Span nestedSpan)
                    {
                        // The recursion changes the nested span in place, so a nested span that
                        // still has content keeps its trimmed form even though it is not removed.
                        Inline processedNestedSpan = CleanLeadingWhitespace(nestedSpan);
                        if (processedNestedSpan == null ||
                            (processedNestedSpan is Span s && !s.Inlines.Any()))
                        {
                            isWhitespaceOrEmpty = true;
                        }
                    }

                    // An empty span makes FirstOrDefault return null, none of the checks above
                    // match, and the loop ends here.
                    if (!isWhitespaceOrEmpty)
                    {
                        break;
                    }
                    span.Inlines.Remove(firstInline);
                }

                return span.Inlines.Any() ? span : null;
            }

            if (inline is Run runInline && string.IsNullOrWhiteSpace(runInline.Text))
            {
                return null;
            }

            // Return the original inline if it doesn't need cleaning
            return inline;
        }

        /// <summary>
        /// Serializes each top-level element from AddChildrenInline to its own XAML string. Any
        /// exception during parsing or generation is swallowed, and the list built so far is
        /// returned, which can be empty.
        /// </summary>
        private static List<String> ConvertHTMLToXAMLInlines(string html, bool full, bool isSuggestion)
        {
            List<String> result = new();
            try
            {
                HtmlDocument doc = new();
                doc.LoadHtml(html);

                try
                {
                    foreach (XElement element in AddChildrenInline(doc.DocumentNode, full, 0))
                    {
                        result.Add(element.ToString());
                    }
                }
                catch { }
            }
            catch { }

            return result;
        }

        /// <summary>
        /// Parses the HTML on the calling thread and builds the Paragraph tree inside Task.Run.
        /// Every failure collapses to an empty string, which OnHtmlTextChanged treats as nothing to
        /// add.
        /// </summary>
        private static async Task<string> ConvertHTMLToXAML(string html, bool full)
        {
            XElement xamlRoot = null;
            try
            {
                HtmlDocument doc = new();
                doc.LoadHtml(html);
                await Task.Run(() =>
                {
                    try
                    {
                        xamlRoot = GenerateParagraph(doc.DocumentNode, full);
                    }
                    catch { }
                });
            }

            catch { }
            return xamlRoot != null ? xamlRoot.ToString() : String.Empty;
        }


        /// <summary>
        /// Synchronous form of ConvertHTMLToXAML, used for RichTextBlocks that are not bound to a
        /// suggestion block. It has the same empty-string result on failure.
        /// </summary>
        private static string ConvertHTMLToXAMLUI(string html, bool full)
        {
            XElement xamlRoot = null;
            try
            {
                HtmlDocument doc = new();
                doc.LoadHtml(html);
                xamlRoot = GenerateParagraph(doc.DocumentNode, full);
            }

            catch { }

            return xamlRoot != null ? xamlRoot.ToString() : String.Empty;
        }

        /// <summary>
        /// Elements are created in the default XAML presentation namespace, so the serialized root
        /// carries the xmlns declaration that XamlReader.Load needs to resolve Paragraph, Run, Span
        /// and the other element types.
        /// </summary>
        static XNamespace xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Wraps the converted children of the document node in a single Paragraph, the root that
        /// XamlReader.Load returns as a Block.
        /// </summary>
        private static XElement GenerateParagraph(HtmlNode node, bool full)
        {
            XElement p = new(xmlns + "Paragraph");
            AddChildren(p, node, full, 0);
            return p;
        }

        /// <summary>
        /// Converts each child node and appends the result to the paragraph. For UL, OL and LI
        /// children, the wrapper Span is unwrapped and its children are added directly. lineBreaks
        /// counts only LineBreak elements returned for direct children, meaning top-level
        /// &lt;br&gt; tags. With full false, conversion stops right after the fourth one. Example:
        /// "a&lt;br&gt;b&lt;br&gt;c&lt;br&gt;d&lt;br&gt;e" keeps a through d and drops e.
        /// </summary>
        private static void AddChildren(XElement p, HtmlNode node, bool full, int olulDepth)
        {
            bool elementAdded = false;
            int lineBreaks = 0;
            foreach (HtmlNode child in node.ChildNodes)
            {
                XElement element = GenerateBlockForNode(child, node.FirstChild == child, olulDepth);
                if (element != null)
                {
                    if ("LineBreak" == element.Name?.LocalName)
                    {
                        lineBreaks += 1;
                    }

                    if (child.Name.ToUpper() == "UL" || child.Name.ToUpper() == "OL" || child.Name.ToUpper() == "LI")
                    {
                        foreach (XElement element1 in element.Elements())
                        {
                            p.Add(element1);
                        }
                    }
                    else
                    {
                        p.Add(element);
                    }

                    elementAdded = true;

                    if (lineBreaks == 4 && !full)
                    {
                        break;
                    }
                }
            }

            // When no child produced an element (for example, a node with no children), the node's
            // raw InnerText becomes the only Run.
            if (!elementAdded)
            {
                p.Add(GenerateRun(node.InnerText));
            }
        }

        /// <summary>
        /// Inline-list counterpart of AddChildren for TextBlock targets. It passes
        /// noInlineContainers = true and returns each top-level element separately instead of
        /// unwrapping list spans into a shared parent. The same four-break cap and fallback Run
        /// apply.
        /// </summary>
        private static List<XElement> AddChildrenInline(HtmlNode node, bool full, int olulDepth)
        {
            bool elementAdded = false;
            int lineBreaks = 0;

            List<XElement> xElements = new();

            foreach (HtmlNode child in node.ChildNodes)
            {
                XElement element = GenerateBlockForNode(child, node.FirstChild == child, olulDepth, true);
                if (element != null)
                {
                    if ("LineBreak" == element.Name?.LocalName)
                    {
                        lineBreaks += 1;
                    }

                    xElements.Add(element);

                    elementAdded = true;

                    if (lineBreaks == 4 && !full)
                    {
                        break;
                    }
                }
            }
            if (!elementAdded)
            {
                xElements.Add(GenerateRun(node.InnerText));
            }

            return xElements;
        }

        /// <summary>
        /// Maps one HTML node to a XAML inline by its upper-cased tag name, so matching ignores
        /// case. STYLE and SCRIPT return null and are skipped by every caller. HtmlAgilityPack text
        /// nodes are named "#text". Any tag not listed falls to GenerateSpanWNewLine. firstNode
        /// suppresses the leading break of P, UL and OL when the node is its parent's first child.
        /// </summary>
        private static XElement GenerateBlockForNode(HtmlNode node, bool firstNode, int olulDepth, bool noInlineContainers = false)
        {
            XElement xElement;
            switch (node.Name.ToUpper())
            {
                case "STYLE":
                case "SCRIPT":
                    return null;
                case "DIV":
                    xElement = GenerateSpan(node, olulDepth, noInlineContainers);
                    break;
                case "P":
                    xElement = GenerateInnerParagraph(node, firstNode, olulDepth, noInlineContainers);
                    break;
                // IMG shares the link builders, so it renders its inner text and uses an href
                // attribute only if one is present.
                case "IMG":
                case "A":
                    // noInlineContainers selects the pure-inline forms (Hyperlink, and text
                    // bullets or numbers) instead of the forms built on InlineUIContainer.
                    if (noInlineContainers)
                    {
                        xElement = GenerateHyperLink_NoContainer(node);
                    }
                    else
                    {
                        xElement = GenerateHyperLink(node);
                    }
                    break;
                case "LI":
                    if (noInlineContainers)
                    {
                        xElement = GenerateLI_NoContainer(node, olulDepth);
                    }
                    else
                    {
                        xElement = GenerateLI(node, olulDepth);
                    }
                    break;
                case "STRONG":
                case "B":
                    xElement = GenerateBold(node, olulDepth, noInlineContainers);
                    break;
                case "EM":
                case "I":
                    xElement = GenerateItalic(node, olulDepth, noInlineContainers);
                    break;
                case "U":
                    xElement = GenerateUnderline(node, olulDepth, noInlineContainers);
                    break;
                case "BR":
                    xElement = GenerateLineBreak();
                    break;
                // TD, SPAN and DIV become plain Spans with no added breaks, so table cells and
                // divs run together inline.
                case "TD":
                case "SPAN":
                    xElement = GenerateSpan(node, olulDepth, noInlineContainers);
                    break;
                case "#TEXT":
                    xElement = GenerateRun(CleanText(node.InnerText));
                    break;
                case "H1":
                    xElement = GenerateH1(node);
                    break;
                case "H2":
                    xElement = GenerateH2(node);
                    break;
                case "H3":
                    xElement = GenerateH3(node);
                    break;
                case "UL":
                    xElement = GenerateUL(node, olulDepth, noInlineContainers, !firstNode);
                    break;
                case "OL":
                    xElement = GenerateOL(node, olulDepth, noInlineContainers, !firstNode);
                    break;
                default:
                    xElement = GenerateSpanWNewLine(node, olulDepth, noInlineContainers);
                    break;
            }
            return xElement;
        }

        private static XElement GenerateLineBreak()
        {
            return new XElement(xmlns + "LineBreak");
        }

        /// <summary>
        /// Every Run produced here uses Segoe UI at size 13.667. Header runs are built separately
        /// so they can take their size from the enclosing Span.
        /// </summary>
        private static XElement GenerateRun(string text)
        {
            return new XElement(xmlns + "Run",
                        new XAttribute("Text", text),
                        new XAttribute("FontFamily", "Segoe UI"),
                        new XAttribute("FontSize", 13.667));
        }

        /// <summary>
        /// HTML-decodes text node content, for example "a&amp;amp;b" becomes "a&amp;b". Null, empty
        /// or whitespace-only input is returned as is without decoding. When the raw input starts
        /// with whitespace, that leading whitespace is prepended to the decoded text. A decoded
        /// result of exactly "\0" is mapped to "\n".
        /// </summary>
        private static string CleanText(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            // Get the text with all whitespace removed from the start
            string trimmedDecoded = input.TrimStart();
            string decoded = HttpUtility.HtmlDecode(input);

            // Calculate how much whitespace was removed
            int whitespaceCount = input.Length - trimmedDecoded.Length;

            // If there was whitespace, preserve it by adding it at the start
            if (whitespaceCount > 0)
            {
                decoded = input.Substring(0, whitespaceCount) + decoded;
            }

            if (decoded == "\0")
            {
                decoded = "\n";
            }

            return decoded;
        }

        /// <summary>
        /// Shared recursion for container tags. It appends each child's element to s, unwrapping
        /// the Span returned for UL, OL and LI children, and has no line-break cap. Without any
        /// child element, it falls back to a Run of the cleaned InnerText. Because that fallback
        /// Run is added even when the node has no children, a node with no children still yields
        /// one Run.
        /// </summary>
        private static void AddChildrenNodes(XElement s, HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            bool elementAdded = false;
            foreach (HtmlNode child in node.ChildNodes)
            {
                XElement element = GenerateBlockForNode(child, child == node.FirstChild, olulDepth, noInlineContainers);
                if (element != null)
                {
                    if (child.Name.ToUpper() == "UL" || child.Name.ToUpper() == "OL" || child.Name.ToUpper() == "LI")
                    {
                        foreach (XElement element1 in element.Elements())
                        {
                            s.Add(element1);
                        }
                    }
                    else
                    {
                        s.Add(element);
                    }

                    elementAdded = true;
                }
            }

            if (!elementAdded)
            {
                s.Add(GenerateRun(CleanText(node.InnerText)));
            }
        }

        /// <summary>
        /// Converts a P element into a Span ending in a LineBreak, with an extra leading LineBreak
        /// unless it is its parent's first child. Example:
        /// "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" yields a, LineBreak, LineBreak, b, LineBreak.
        /// </summary>
        private static XElement GenerateInnerParagraph(HtmlNode node, bool FirstNode, int olulDepth, bool noInlineContainers = false)
        {
            XElement s = new(xmlns + "Span");
            if (!FirstNode)
                s.Add(GenerateLineBreak());
            AddChildrenNodes(s, node, olulDepth, noInlineContainers);
            s.Add(GenerateLineBreak());
            return s;
        }

        /// <summary>
        /// Builds a HyperlinkButton inside an InlineUIContainer, for RichTextBlock output. The
        /// button content is the link's cleaned inner text, and NavigateUri is only set when href
        /// is present and non-empty.
        /// </summary>
        private static XElement GenerateHyperLink(HtmlNode node)
        {
            XElement s = new(xmlns + "Span");
            XElement inline = new(xmlns + "InlineUIContainer");
            XElement hyperLink = new(xmlns + "HyperlinkButton", new XAttribute("Content", CleanText(node.InnerText)));
            try
            {
                if (! string.IsNullOrEmpty(node.Attributes["href"].Value))
                {
                    hyperLink.Add(new XAttribute("NavigateUri", node.Attributes["href"].Value));
                }
            }
            catch
            {

            }
            // Picks a style resource key that is resolved when the XAML is loaded. RTLinkLI
            // applies inside a list item. RTLinkOnly applies when neither neighbouring sibling
            // carries visible text. RTLink applies in every other case.
            if (node.ParentNode != null && (node.ParentNode.Name == "li" || node.ParentNode.Name == "LI"))
            {
                hyperLink.Add(new XAttribute("Style", "{StaticResource RTLinkLI}"));
            }
            else if (node.NextSibling == null || string.IsNullOrWhiteSpace(node.NextSibling.InnerText))
            {
                if (node.PreviousSibling == null || string.IsNullOrWhiteSpace(node.PreviousSibling.InnerText))
                {
                    hyperLink.Add(new XAttribute("Style", "{StaticResource RTLinkOnly}"));
                }
                else
                {
                    hyperLink.Add(new XAttribute("Style", "{StaticResource RTLink}"));
                }
            }
            else
            {
                hyperLink.Add(new XAttribute("Style", "{StaticResource RTLink}"));
            }
            inline.Add(hyperLink);
            s.Add(inline);
            return s;
        }

        /// <summary>
        /// Inline-only link form for TextBlock output. It builds a Hyperlink with no underline
        /// wrapping a Run of the cleaned text, inside a Span marked xml:space="preserve".
        /// </summary>
        private static XElement GenerateHyperLink_NoContainer(HtmlNode node)
        {
            XElement elementSpan = new(xmlns + "Span");
            elementSpan.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));
            XElement hyperLink = new(xmlns + "Hyperlink", new XAttribute("UnderlineStyle", "None"));
            XElement text = GenerateRun(CleanText(node.InnerText));
            hyperLink.Add(text);
            try
            {
                if (!string.IsNullOrEmpty(node.Attributes["href"].Value))
                {
                    hyperLink.Add(new XAttribute("NavigateUri", node.Attributes["href"].Value));
                }
            }
            catch
            {

            }

            elementSpan.Add(hyperLink);
            return elementSpan;
        }
        /// <summary>
        /// Builds one list item for RichTextBlock output. Any item that is not the first child node
        /// of its parent starts with a LineBreak. A UL parent gets a 6x6 black Ellipse bullet
        /// inside an InlineUIContainer, with a left margin of 30 per depth level (depth 1 gives
        /// "30,0,5,1"). An OL parent gets a numbered Run. Any other parent yields a Span with no
        /// item content.
        /// </summary>
        private static XElement GenerateLI(HtmlNode node, int olulDepth)
        {
            XElement spanTitle = new(xmlns + "Span");
            XElement inline = new(xmlns + "InlineUIContainer");

            int _margin = olulDepth * 30;

            if (node != null && node.ParentNode != null)
            {
                if (node.ParentNode.ChildNodes.IndexOf(node) != 0)
                {
                    spanTitle.Add(GenerateLineBreak());
                }

                if (node.ParentNode.Name == "ul" || node.ParentNode.Name == "UL")
                {
                    XElement ellipse = new(xmlns + "Ellipse", new XAttribute("Fill", "Black"), new XAttribute("Width", 6), new XAttribute("Height", 6),
                               new XAttribute("Margin", _margin + ",0,5,1"));

                    inline.Add(ellipse);

                    spanTitle.Add(inline);
                    AddChildrenNodes(spanTitle, node, olulDepth);
                }
                else if (node.ParentNode.Name == "ol" || node.ParentNode.Name == "OL")
                {
                    // The number counts LI siblings up to and including this node, so interleaved
                    // text nodes do not shift it. Example: the third LI gets position 3.
                    int position = 0;
                    for (int i = 0; i < node.ParentNode.ChildNodes.Count; i++)
                    {
                        if (node.ParentNode.ChildNodes[i].Name.ToUpper() == "LI")
                        {
                            position++;
                        }

                        if (node.ParentNode.ChildNodes[i] == node)
                        {
                            break;
                        }
                    }
                    System.Text.StringBuilder _strPosition = new();
                    string _stPosition = position.ToString();
                    // Left-pads the number to 5 characters per depth level. At depth 1, "3" gets 4
                    // spaces, giving "    3. ". At depth 2, the padding reaches 10 characters.
                    int _pad = 5 * olulDepth;
                    if (_stPosition.Length < _pad)
                    {
                        for (int size = _pad - _stPosition.Length; size > 0; size--)
                        {
                            _strPosition.Append(" ");
                        }
                    }
                    _strPosition.Append(_stPosition);
                    _strPosition.Append(". ");
                    spanTitle.Add(GenerateRun(_strPosition.ToString()));
                    AddChildrenNodes(spanTitle, node, olulDepth);
                }
            }
            return spanTitle;
        }

        /// <summary>
        /// TextBlock variant of GenerateLI that uses text only. UL items get five spaces per depth
        /// level followed by "● ", so depth 1 gives five spaces and the bullet. OL items use the
        /// same numbering and padding as GenerateLI. Children are converted with noInlineContainers
        /// kept true.
        /// </summary>
        private static XElement GenerateLI_NoContainer(HtmlNode node, int olulDepth)
        {
            XElement spanTitle = new(xmlns + "Span");

            if (node != null && node.ParentNode != null)
            {
                if (node.ParentNode.ChildNodes.IndexOf(node) != 0)
                {
                    spanTitle.Add(GenerateLineBreak());
                }

                if (node.ParentNode.Name == "ul" || node.ParentNode.Name == "UL")
                {
                    System.Text.StringBuilder _strPosition = new();
                    for (int i = 0; i < olulDepth; i++)
                    {
                        _strPosition.Append("     ");
                    }
                    _strPosition.Append("● ");
                    XElement text = GenerateRun(_strPosition.ToString());
                    spanTitle.Add(text);
                    AddChildrenNodes(spanTitle, node, olulDepth, true);
                }
                else if (node.ParentNode.Name == "ol" || node.ParentNode.Name == "OL")
                {
                    int position = 0;
                    for (int i = 0; i < node.ParentNode.ChildNodes.Count; i++)
                    {
                        if (node.ParentNode.ChildNodes[i].Name.ToUpper() == "LI")
                        {
                            position++;
                        }

                        if (node.ParentNode.ChildNodes[i] == node)
                        {
                            break;
                        }
                    }
                    System.Text.StringBuilder _strPosition = new();
                    string _stPosition = position.ToString();
                    int _pad = 5 * olulDepth;
                    if (_stPosition.Length < _pad)
                    {
                        for (int size = _pad - _stPosition.Length; size > 0; size--)
                        {
                            _strPosition.Append(" ");
                        }
                    }
                    _strPosition.Append(_stPosition);
                    _strPosition.Append(". ");
                    XElement text = GenerateRun(_strPosition.ToString());
                    spanTitle.Add(text);
                    AddChildrenNodes(spanTitle, node, olulDepth, true);
                }
            }
            return spanTitle;
        }

        /// <summary>
        /// Bold, Italic and Underline wrap the recursively converted children in the matching XAML
        /// inline, keeping nested formatting such as a link inside bold text.
        /// </summary>
        private static XElement GenerateBold(HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            XElement bold = new(xmlns + "Bold");
            AddChildrenNodes(bold, node, olulDepth, noInlineContainers);
            return bold;
        }

        private static XElement GenerateItalic(HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            XElement italic = new(xmlns + "Italic");
            AddChildrenNodes(italic, node, olulDepth, noInlineContainers);
            return italic;
        }

        private static XElement GenerateUnderline(HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            XElement underline = new(xmlns + "Underline");
            AddChildrenNodes(underline, node, olulDepth, noInlineContainers);
            return underline;
        }

        private static XElement GenerateSpan(HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            XElement s = new(xmlns + "Span");
            AddChildrenNodes(s, node, olulDepth, noInlineContainers);
            return s;
        }

        /// <summary>
        /// Headers flatten their content to the node's cleaned InnerText, so nested tags inside
        /// them are dropped. H1 uses size 30 and H2 uses size 24, both set on the enclosing Span.
        /// Each header is surrounded by LineBreaks.
        /// </summary>
        private static XElement GenerateH1(HtmlNode node)
        {

            XElement h1 = new(xmlns + "Span", new XAttribute("FontSize", "30"));
            h1.Add(GenerateLineBreak());
            XElement textInLine = new(xmlns + "Run",
                                        new XAttribute("Text", CleanText(node.InnerText)),
                                        new XAttribute("FontFamily", "Segoe UI"));
            h1.Add(textInLine);
            h1.Add(GenerateLineBreak());
            return h1;
        }

        private static XElement GenerateH2(HtmlNode node)
        {

            XElement h2 = new(xmlns + "Span", new XAttribute("FontSize", "24"));
            h2.Add(GenerateLineBreak());
            XElement s = new(xmlns + "Run",
                                        new XAttribute("Text", CleanText(node.InnerText)),
                                        new XAttribute("FontFamily", "Segoe UI"));
            h2.Add(s);
            h2.Add(GenerateLineBreak());
            return h2;

        }

        /// <summary>
        /// H3 keeps the inherited font size and renders the text in Bold between two LineBreaks.
        /// </summary>
        private static XElement GenerateH3(HtmlNode node)
        {
            XElement h3 = new(xmlns + "Span");
            h3.Add(GenerateLineBreak());
            XElement h3Bold = new(xmlns + "Bold");
            XElement s = new(xmlns + "Run",
                                        new XAttribute("Text", CleanText(node.InnerText)),
                                        new XAttribute("FontFamily", "Segoe UI"));
            h3Bold.Add(s);
            h3.Add(h3Bold);
            h3.Add(GenerateLineBreak());
            return h3;
        }

        /// <summary>
        /// The incremented olulDepth is local to this call and passed down, so nested items indent
        /// one level deeper. A leading break is added unless the list is its parent's first child.
        /// A closing break is added only for an outermost list, where the depth becomes 1, so
        /// nested lists do not add extra blank lines.
        /// </summary>
        private static XElement GenerateUL(HtmlNode node, int olulDepth, bool noInlineContainers = false, bool lineBreak = true)
        {
            XElement ul = new(xmlns + "Span");
            olulDepth++;
            if (lineBreak)
            {
                ul.Add(GenerateLineBreak());
            }

            AddChildrenNodes(ul, node, olulDepth, noInlineContainers);

            if (olulDepth == 1)
            {
                ul.Add(GenerateLineBreak());
            }

            olulDepth--;
            return ul;
        }

        /// <summary>
        /// Same structure as GenerateUL. The numbering itself comes from the LI builders, which
        /// check whether the parent is OL.
        /// </summary>
        private static XElement GenerateOL(HtmlNode node, int olulDepth, bool noInlineContainers = false, bool lineBreak = true)
        {
            XElement ol = new(xmlns + "Span");
            olulDepth++;
            if (lineBreak)
            {
                ol.Add(GenerateLineBreak());
            }

            AddChildrenNodes(ol, node, olulDepth, noInlineContainers);

            if (olulDepth == 1)
            {
                ol.Add(GenerateLineBreak());
            }

            olulDepth--;
            return ol;
        }

        /// <summary>
        /// Fallback for tags not listed in GenerateBlockForNode. It converts the children like a
        /// Span and appends a trailing LineBreak whenever the span ended up with any content.
        /// </summary>
        private static XElement GenerateSpanWNewLine(HtmlNode node, int olulDepth, bool noInlineContainers = false)
        {
            XElement s = new(xmlns + "Span");
            AddChildrenNodes(s, node, olulDepth, noInlineContainers);
            if (s.HasElements)
                s.Add(GenerateLineBreak());

            return s;
        }
    }
