/*
 * Renders the fields of a single call objective as a section within a page and decides which of
 * those fields are read-only. BuildSection binds the objective, renders at 90% of the page width,
 * and returns null when nothing was rendered. The field factory override locks fields before
 * delegating to the base, using rules that depend on the page type, its state and the objective's
 * data.
 */
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Microsoft.UI.Xaml;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.ViewModel.Call;
using Metadata.SeltaVo.Metadata.VaultObject;


namespace SeltaVo.View.Call
{
    public class CallObjectiveSection : TortenexSection
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// These fields are made read-only for every objective, whatever the page state.
        /// </summary>
        private List<string> _cannotEdit = new List<string>()
        {
            "account__v",
            "recurring__v"
        };
        
        public CallObjectiveSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
            
        }

        public FrameworkElement BuildSection(VMCallObjectiveInCallReport dataContext)
        {
            DataContext = dataContext;
            // User changes the account of call which in CM, and call objectives are associated with PP need to be updated. 
            dataContext.InitBoundCustomProperties(DescribeSection.ParentPage.BoundCustomProperties);
            section.DataContext = dataContext;
            // The section takes 90% of the page width, so a page 1000 wide renders at 900.
            RenderSection(ParentPage.PageWidth * 0.90, dataContext);
            // Null tells the caller there is no visible field to place.
            if(section.Children.Count == 0) return null;
            return section;
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            if(_cannotEdit.Contains(descrField.DescribeField.DefnField.Name))
                descrField.ReadOnly = true;
            
            // Uses the section's DataContext first and falls back to the page's.
            VMCallObjectiveInCallReport vmco = DataContext as VMCallObjectiveInCallReport ?? ParentPage.DataContext as VMCallObjectiveInCallReport;

            // Extra locking only applies on a call report page in New or Edit state. Every other
            // case gets the base field.
            if (ParentPage is VCallReportPage)
            {
                if (ParentPage.VMState == eObjectState.New || ParentPage.VMState == eObjectState.Edit)
                {
                    if (vmco.Objective.completed_flag__v) // Though call is open, the Call Objective has been submited/being brand
                    {
                        var vmField = base.CreateTortenexPageField(descrField);
                        // A completed objective gets every field locked by setting ReadOnly on the
                        // created view-model field, not on the describe config.
                        vmField.VMField.ReadOnly = true;
                        return vmField;
                    }
                    
                    ReadOnlyControlsForSomeFields(vmco, descrField);
                    return base.CreateTortenexPageField(descrField);
                }
            }

            return base.CreateTortenexPageField(descrField);
        }

        /// <summary>
        /// Locks call2__v and completed_flag__v when they are editable, and locks object_type__v
        /// when the objective's record type is the contract record type of call_objective__v.
        /// </summary>
        private void ReadOnlyControlsForSomeFields(VMCallObjectiveInCallReport vmco, DescribeFieldConfig field)
        {
            if (field.DefnField != null && field.DefnField.Editable && vmco != null && vmco.Objective != null)
            {
                if (field.DescribeField.DefnField.Name == "call2__v" ||
                    field.DescribeField.DefnField.Name == "completed_flag__v")
                {
                    field.ReadOnly = true;
                }
            }
            
            if (field.DefnField != null && field.DefnField.Name == "object_type__v")
            {
                var recordType = _metadataProvider.GetObjectTypeByApiName("contract__v", "call_objective__v");
                if (recordType != null && recordType.id == vmco.Objective.object_type__v)
                {
                    field.ReadOnly = true;
                }
            }
        }
    }
}
