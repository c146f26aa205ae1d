/*
 * Keeps the base field's label and input control but binds each one's visibility to the response's
 * reassign flag, so both update together through data binding whenever the flag changes.
 */
using CommonServiceLocator;
using System;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml;
using SeltaVo.Common;
namespace SeltaVo.View.MedicalInqFF
{
    class MIFFAssignedToCommentsField : TortenexPageField
    {
        public MIFFAssignedToCommentsField(DescribeFieldConfig field) : base(field)
        {

        }
        /// <summary>
        /// The label and the control both bind to Response.reassign__v, so the comments field shows
        /// only while the reassign flag is true.
        /// </summary>
        public override FrameworkElement CreateLabel()
        {
            FrameworkElement element = base.CreateLabel();
            // The path resolves against the inherited data context, which must expose a Response
            // object; true gives Visible, false gives Collapsed.
            element.SetBinding(UIElement.VisibilityProperty, new Binding() { Path = new PropertyPath("Response.reassign__v"), Converter = new BooleanToVisibilityConverter() });
            return element;
        }
        internal override FrameworkElement CreateControlInstance()
        {
            FrameworkElement element = base.CreateControlInstance();
            // This binding replaces any visibility the base control set, so only the flag decides
            // whether the input shows.
            element.SetBinding(UIElement.VisibilityProperty, new Binding() { Path = new PropertyPath("Response.reassign__v"), Converter = new BooleanToVisibilityConverter() });
            return element;
        }
    }
}
