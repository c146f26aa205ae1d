/*
 * Holds the dynamic attribute fields of an account section and lays them out. InitControls turns
 * each descriptor in the section's DescribeDynamicAttributeSection.DAFields into a page field and
 * stores it in `_daFields`. RenderSection reads only `_daFields`, so InitControls must run first.
 * Rendering resets `_sectionRender`, queues spacers, full-width fields and label-plus-control
 * fields, then organizes them.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Account;
using SeltaVo.ViewModel;
using Color = Microsoft.UI.Colors;

namespace SeltaVo.View.AccountDetail
{
    public class DynamicAttributeSection : TortenexSection
    {
        /// <summary>
        /// Filled only by InitControls, and each call appends, so calling it twice lists every
        /// field twice.
        /// </summary>
        private List<TortenexBasePageField> _daFields = new List<TortenexBasePageField>();

        public DynamicAttributeSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
            
        }
        
        public List<TortenexBasePageField> DAFields
        {
            get
            {
                return _daFields;
            }
        }
        
        internal override void InitControls()
        {
            foreach (DescribeBaseConfig desc in (DescribeSection as DescribeDynamicAttributeSection).DAFields)
            {
                var newPageField = GetPageField(desc);

                // Descriptors for which GetPageField returns null are skipped.
                if (newPageField != null)
                {
                    newPageField.InitPageField(this);
                    
                    // The |= sets read-only outside edit mode and never clears a read-only flag
                    // that was already set.
                    newPageField.GetVMField().ReadOnly |= !IsEditMode;

                    _daFields.Add(newPageField);
                }
            }
        }
        
        public override bool RenderSection(double sectionWidth, VMBase dataContext)
        {
            // A null dataContext keeps whatever DataContext the section already has.
            if (dataContext != null)
                section.DataContext = dataContext;

            // The renderer and VMFields are reset so that a repeated render does not pile up
            // earlier output.
            _sectionRender.Reset();

            SetupGridColumns(sectionWidth);

            VMFields.Clear();

            foreach (TortenexBasePageField pageField in _daFields)
            {
                // Hidden fields produce nothing, and spacers only add a gap.
                if (pageField.DisplayNone)
                    continue;

                if (pageField.IsSpacer)
                {
                    _sectionRender.RenderSpacer();
                }
                else if (pageField.GetDescribe().SpanAllColumns)
                {
                    // A spanning field gets the whole section width and no label.
                    pageField.ControlWidth = sectionWidth;
                    
                    FrameworkElement ctrl = pageField.CreateControl();

                    if (ctrl != null)
                    {
                        _sectionRender.RenderSpanColumnControl(pageField, ctrl);
                    }
                }
                else
                {
                    // Other fields use the section's column widths and are rendered if either the
                    // label or the control exists.
                    pageField.ControlWidth = ControlWidth;
                    pageField.LabelWidth = LabelWidth;

                    FrameworkElement ctrl = pageField.CreateControl();
                    FrameworkElement label = pageField.CreateLabel();

                    if (label != null || ctrl != null)
                    {
                        _sectionRender.RenderField(pageField, label, ctrl);
                    }
                }
            }
            
            // OrganizeFields runs once, after every field has been queued.
            _sectionRender.OrganizeFields();

            // True only if rendering put at least one child into the section.
            return section.Children.Count > 0;
        }
    }
}
