/*
 * A single read-write ExtPanel property that callers can assign.
 */
namespace SeltaVo.View.Controls
{
    public interface IDataEntryExtPanelSupport
    {
        ExtPanel ExtPanel { get; set; }
    }
}
