using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata
{
    /// <summary>
    /// A control whose bindings come from a metadata section configuration.
    /// </summary>
    public interface IDataControl
    {
        // we should not call setdatabinding with the same DescribeSecitonConfig as it cause performance issue
        // if a page has a single IDataControl, it should be implemented with a section,
        // so we can control it at DescribePageConfigBase level
        void SetDataBinding(DescribeSectionConfigBase sec);

        // used by custom PageLayout view
        string GetText(VMBase vm);
    }

}
