using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Metadata;

namespace SeltaVo.View
{
    /// <summary>
    /// A page field that is simply a Text, not referencing any model property
    /// </summary>
    internal class StaticTextPageField(DescribeFieldConfig descr, string staticText) 
        : TortenexPageField(descr)
    {
        private readonly string _staticText = staticText;

        /// <summary>
        /// Static text never binds to a view-model property, so the control always shows the same
        /// string, as a text box in edit mode and a text block in view mode.
        /// </summary>
        internal override FrameworkElement? CreateControlInstance()
        {
            return GetReadonlyTextControl(text: _staticText);
        }
    }
}
