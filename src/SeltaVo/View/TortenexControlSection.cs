/*
 * Renders a section whose body is one custom element from GetTortenexControl rather than a list of
 * fields. Subclasses supply the element, report through HasTortenexControl whether they have one,
 * and can drop the outer margin with HideSectionMargin. ToRender collapses the section when no
 * control is declared, and RenderSection reports whether anything was added.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.ViewModels;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    public class TortenexControlSection: TortenexSection
    {
        public TortenexControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }
        protected virtual FrameworkElement  GetTortenexControl()
        {
            // The base returns no content, so a plain instance renders nothing.
            return null;
        }
        protected virtual bool HasTortenexControl
        {
            get { return false; }
        }
        protected virtual bool HideSectionMargin { get { return false; }  }

        public override FrameworkElement BuildToggleSection(Thickness margin, VMBase dataContext = null, bool showBorders = true, TypographyThemeResourceKey headerTypographyKey = TypographyThemeResourceKey.TextTitleMedium)
        {
            // When HideSectionMargin is true, any margin passed in is replaced by zero thickness.
            return base.BuildToggleSection(HideSectionMargin ? new Thickness(0) : margin, dataContext, showBorders, headerTypographyKey);
        }

        public override bool RenderSection(double sectionWidth, VMBase dataContext)
        {
            // Resets the render state and binds the data context before adding content, so the new
            // element inherits the context.
            _sectionRender.Reset();
            section.DataContext = dataContext;
            
            var content = GetTortenexControl();
            if( content != null)
            {
                section.Children.Add(content);
            }
           

            // True only if the section holds at least one child after the content is added.
            return section.Children.Count > 0;
        }
        internal override Visibility ToRender()
        {
            if (!HasTortenexControl)
            {
                // Sections without a custom control are collapsed before the base visibility rules
                // are checked.
                return Visibility.Collapsed;
            }
            return base.ToRender();
        }
    }
}
