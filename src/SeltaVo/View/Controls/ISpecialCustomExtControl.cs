namespace SeltaVo.View.Controls
{
    /// <summary>
    /// Marks a page field whose control is not an ExtField but that a data-entry page still wraps
    /// like one (CreateRequiredControl), e.g. the order line payment fields.
    /// </summary>
    public interface ISpecialCustomExtControl
    {
    }
}
