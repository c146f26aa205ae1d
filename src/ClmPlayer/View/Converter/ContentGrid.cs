namespace ClmPlayer.View.Converter
{
    /// <summary>
    /// The items of the content viewer's grid, one for each way a slide is shown. Each item passes its name
    /// as the ConverterParameter of <see cref="ContentGridToVisibilityConverter"/> to get its visibility.
    /// </summary>
    public enum ContentGrid
    {
        /// <summary>No slide, a slide without content, or content that no other item shows.</summary>
        EmptyItem,
        /// <summary>A placeholder slide whose content is not available.</summary>
        NoContentItem,
        /// <summary>HTML, PDF and video slides, shown in the browser.</summary>
        HTMLPDFItem,
        /// <summary>Image slides.</summary>
        ImageItem
    }
}
