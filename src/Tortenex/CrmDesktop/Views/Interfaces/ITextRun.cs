namespace Tortenex.CrmDesktop.Views.Interfaces
{
    /// <summary>
    /// One formatted span of text (its content, weight and colour), as the views draw search matches.
    /// </summary>
    public interface ITextRun
    {
        string Text { get; set; }

        TextRunFontWeight FontWeight { get; set; }

        TextRunColor ForegroundColor { get; set; }
    }

    /// <summary>
    /// Weight of a text run.
    /// </summary>
    public enum TextRunFontWeight
    {
        Regular,
        Normal,
        Light,
        SemiBold,
        Bold
    }

    /// <summary>
    /// Colour of a text run.
    /// </summary>
    public enum TextRunColor
    {
        Black,
        Gray,
        Orange
    }
}
