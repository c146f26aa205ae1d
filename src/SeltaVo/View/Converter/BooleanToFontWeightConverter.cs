namespace SeltaVo.View.Converter
{
    /// <summary>
    /// Bold for true, normal for false or a value that is not a bool, as BooleanToBoldConverter.
    /// </summary>
    public class BooleanToFontWeightConverter : BooleanToBoldConverter
    {
    }
}
