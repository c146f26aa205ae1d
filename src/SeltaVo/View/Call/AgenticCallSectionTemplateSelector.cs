/*
 * Picks the XAML data template for each item in an agentic call view. A VMAgenticCallSection is
 * mapped by its SectionType to one of the template properties assigned from markup. A bare
 * AgenticCallSectionType value equal to Separator gets the separator template, and any other item
 * is passed to the base selector.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    public class AgenticCallSectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CallHeader { get; set; }
        public DataTemplate Attendees { get; set; }
        public DataTemplate CallText { get; set; }
        public DataTemplate Expenses { get; set; }
        public DataTemplate ClmDetails { get; set; }
        public DataTemplate Samples { get; set; }
        public DataTemplate CallDetails { get; set; }
        public DataTemplate CallKeyMessages { get; set; }
        public DataTemplate Separator { get; set; }
        public DataTemplate CallCommercialInsights { get; set; }

        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            // A section whose type matches no case gets null instead of reaching the base call. A
            // new enum member therefore needs its own case and template property here.
            if (item is VMAgenticCallSection section)
            {
                return section.SectionType switch
                {
                    AgenticCallSectionType.CallHeader => CallHeader,
                    AgenticCallSectionType.Attendees => Attendees,
                    AgenticCallSectionType.CallText => CallText,
                    AgenticCallSectionType.Expenses => Expenses,
                    AgenticCallSectionType.ClmDetails => ClmDetails,
                    AgenticCallSectionType.Samples => Samples,
                    AgenticCallSectionType.CallDetails => CallDetails,
                    AgenticCallSectionType.CallKeyMessages => CallKeyMessages,
                    AgenticCallSectionType.CallCommercialInsights => CallCommercialInsights,
                    AgenticCallSectionType.Separator => Separator,
                    _ => null
                };
            }
            else if (item is AgenticCallSectionType && (AgenticCallSectionType)item == AgenticCallSectionType.Separator)
            {
                return Separator;
            }
            // Reached for any item that is neither a section nor the Separator enum value, for
            // example a plain string or AgenticCallSectionType.Attendees passed in directly.
            return base.SelectTemplateCore(item, container);
        }
    }
}
