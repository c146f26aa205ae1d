/*
 * Lays out one call discussion section and decides per field whether it is built, built read-only
 * or dropped. BuildSection binds the section to a VMCallDiscussion, renders it at 90% of the page
 * width, and returns null when nothing was rendered. CreateTortenexPageField finds the call report
 * from the page's DataContext, directly or through a VMMedicalDiscussion, and applies
 * field-specific rules before calling the base factory.
 */
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using MColor = Windows.UI.Color;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;
using Windows.UI.Input;


namespace SeltaVo.View.Call.CallDiscussion
{
    public class CallDiscussionSection : TortenexSection
    {
        public CallDiscussionSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {}

        public FrameworkElement BuildSection(VMCallDiscussion dataContext)
        {
            // The data context is set before rendering, so fields created during RenderSection
            // bind to it. For example, a page 1000 wide renders the section at 900.
            dataContext.InitBoundCustomProperties(DescribeSection.ParentPage.BoundCustomProperties);
            section.DataContext = dataContext;
            RenderSection(ParentPage.PageWidth*0.9,dataContext);

            // A section whose fields were all dropped yields null instead of an empty panel.
            if (section.Children.Count == 0)
                return null;   
            

            return section;
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            // When the page holds neither a call report nor a medical discussion, no rules apply
            // and the base field is created as is.
            VMCallReport callReport = ParentPage.DataContext as VMCallReport ?? (ParentPage.DataContext as VMMedicalDiscussion)?.CallReport;
            if (callReport != null)
            {
                switch (descrField.DescribeField.DefnField.Name)
                {
                    case "medical_event__v":
                        // For event calls, medical_event__v is built normally and then marked
                        // read-only on its view-model field.
                        if (callReport.IsEventCall())
                        {
                            TortenexPageField retVal = base.CreateTortenexPageField(descrField);
                            retVal.VMField.ReadOnly = true;
                            return retVal;
                        }
                        break;
                    case "account_tactic__v":
                        // In group-unique mass detail mode, the account tactic field returns null
                        // instead of a field.
                        if (callReport.IsGroupUnique && callReport.IsMassDetailMode)
                        {
                            return null;
                        }
                        break;
                    case "detail_group__v":
                        // These two are made read-only on the descriptor, before the base factory
                        // builds the field.
                        descrField.ReadOnly = true;
                        break;
                    case "interaction__v":
                        descrField.ReadOnly = true;
                        break;
                    default:
                        break;
                }
                // The same mode also drops every field marked Unique, whatever its name.
                if(callReport.IsGroupUnique && callReport.IsMassDetailMode && descrField.DescribeField.DefnField.Unique)
                {
                    return null;
                }
            }
            
            return base.CreateTortenexPageField(descrField);
            
        }

    }
}
