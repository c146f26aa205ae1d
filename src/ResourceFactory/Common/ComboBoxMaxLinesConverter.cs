namespace ResourceFactory.Common
{
    /// <summary>
    /// The max-lines height converter of the shared views for the combo box styles: a line height
    /// times the lines given as parameter (two by default).
    /// </summary>
    public class ComboBoxMaxLinesConverter : Tortenex.CrmDesktop.Views.Converters.MaxLinesConverter
    {
    }
}
