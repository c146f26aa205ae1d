/*
 * Default English texts for an editor's tooltips, hyperlink menu and popup, character counter and
 * length errors; every text property is settable, so callers can replace any one of them.
 */
using System.Collections.Generic;

namespace SeltaVo.View.Controls
{
    public class FroalaRichTextEditorLabels
    {
        /// <summary>
        /// Defaults to true, and is the only setting here that is not text.
        /// </summary>
        public bool AppendShortcutsToTooltips { get; set; } = true;
        /// <summary>
        /// The ${num_chars} token stays literal text because the string has no $ prefix, so C# does
        /// not interpolate it.
        /// </summary>
        public string CharacterCountLabel { get; set; } = "Character Count: ${num_chars}";
        public string HyperlinkMenuEditLinkLabel { get; set; } = "Edit Link";
        public string HyperlinkMenuRemoveLinkLabel { get; set; } = "Remove Link";
        public string HyperlinkMenuOpenInBrowserLabel { get; set; } = "Open In Browser";
        public string HyperlinkPopupDisplayTextLabel { get; set; } = "Display Text";
        public string HyperlinkPopupUrlLabel { get; set; } = "URL";
        public string HyperlinkPopupApplyLabel { get; set; } = "Apply";
        public string BoldTooltipLabel { get; set; } = "Bold";
        public string ItalicTooltipLabel { get; set; } = "Italic";
        public string UnderlineTooltipLabel { get; set; } = "Underline";
        public string UnorderedListTooltipLabel { get; set; } = "Bulleted List";
        public string OrderedListTooltipLabel { get; set; } = "Numbered List";
        public string IndentTooltipLabel { get; set; } = "Indent";
        public string OutdentTooltipLabel { get; set; } = "Outdent";
        public string HyperlinkTooltipLabel { get; set; } = "Insert Link";
        public string ExpandedViewTooltipLabel { get; set; } = "Expanded View";
        /// <summary>
        /// Has one positional placeholder, so string.Format throws FormatException if it gets no
        /// argument.
        /// </summary>
        public string TooManyCharactersErrorMessage { get; set; } = "Value cannot exceed {0} characters";
        /// <summary>
        /// Needs two format arguments, where the message above needs one.
        /// </summary>
        public string FieldCapacityExceededErrorMessage { get; set; } = "{0} cannot exceed {1} characters";
    }
}
