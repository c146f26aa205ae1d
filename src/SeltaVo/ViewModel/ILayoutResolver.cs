using Metadata.SeltaVo.Metadata.VaultLayout;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// A view model that picks its own page layout (an event object by its page layout rules, a key
    /// stakeholder by its plan) instead of the layout of its object type; null falls back to that.
    /// </summary>
    public interface ILayoutResolver
    {
        DescribeLayout? ResolveLayout();
    }
}
