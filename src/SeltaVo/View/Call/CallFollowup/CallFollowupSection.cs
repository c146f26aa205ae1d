/*
 * Renders one follow-up view model as a section and controls how its fields are created.
 * `BuildSection` passes the page's bound custom properties to the view model first and then
 * renders at nine tenths of the page width. `CreateTortenexPageField` makes a field read-only when
 * its definition or the follow-up says so. `BuildToggleSection` hides the expander header.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call.CallFollowup;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.View.Call.CallFollowup
{
    public class CallFollowupSection : TortenexSection
    {
        public CallFollowupSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        public FrameworkElement BuildSection(VMCallFollowup dataContext)
        {
            dataContext.InitBoundCustomProperties(DescribeSection.ParentPage.BoundCustomProperties);

            section.DataContext = dataContext;
            
            // The render width is 90% of the page width, so a page width of 1000 renders at 900.
            RenderSection(ParentPage.PageWidth * 0.9, dataContext);

            // When rendering added no children, the caller gets null instead of an empty panel.
            return section.Children.Count == 0 ? null : section;
        }

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null,
            bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.Subtitle1)
        {
            var expander = base.BuildToggleSection(margin, dataContext, showBorders, headerTypographyKey) as Expander;
            // Only a result that is an `Expander` has its header grid hidden; any other result is
            // returned unchanged.
            expander?.HideHeaderGrid();
            return expander;
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            var vmField = base.CreateTortenexPageField(descrField);
            // The read-only check uses the page's `DataContext`, not the argument given to
            // `BuildSection`; on a page with another kind of context, the field keeps the base
            // setting.
            if (ParentPage.DataContext is VMCallFollowup dataContext)
            {
                vmField.VMField.ReadOnly = descrField.ReadOnly || dataContext.IsReadOnly;
            }

            return vmField;
        }
    }
}
