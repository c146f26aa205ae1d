using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.View.Metadata;
using SeltaVo.View.Converter;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    public class CallControlSection : TortenexControlSection
    {
        private static ISet<ControlSectionType> _zvodChildControlTypes = null;

        /// <summary>
        /// Sections shown only in a child call of a group call; the group parent hides them.
        /// </summary>
        public static ISet<ControlSectionType> zvodChildOnlyControlTypes = 
            new HashSet<ControlSectionType>() {
                ControlSectionType.ZvodAttendeesCommunityTopicsSection, ControlSectionType.ZvodEncounteredBrandProductsSection,
                ControlSectionType.ZvodEngageDetailSection, ControlSectionType.ZvodGroupCallFocusationDetailSection,
                ControlSectionType.ZvodEngageRecipientSection, ControlSectionType.ZvodEngageRecipientAllSection,
                ControlSectionType.ZvodEngageRecipientGroupSection,
                ControlSectionType.ZvodCALLSUMMARYsection };
        
        /// <summary>
        /// Only these sections show on a group call in mass detail mode.
        /// </summary>
        public static ISet<ControlSectionType> zvodRecordDetailOnlyControlTypes =
            new HashSet<ControlSectionType>() {
                ControlSectionType.ZvodEncounteredBrandProductsSection,
                ControlSectionType.ZvodEngageDetailSection, ControlSectionType.ZvodGroupCallFocusationDetailSection,
                ControlSectionType.ZvodSignatures
            }; 
        
        /// <summary>
        /// Sections shown in both the group parent and its child calls.
        /// </summary>
        public static ISet<ControlSectionType> zvodParentAndChildControlTypes =
            new HashSet<ControlSectionType>() {
                ControlSectionType.ZvodQuickSignSection,
                ControlSectionType.ZvodCallDetailLabelSection,
                ControlSectionType.ZvodAggregateReportRefSection };

        // Control types shown in a child call of a group call
        private static ISet<ControlSectionType> ZvodChildControlTypes
        {
            get
            {
                // Built lazily from the child-only and shared sets; later changes to those public
                // sets are not picked up once built.
                if (_zvodChildControlTypes == null)
                {
                    _zvodChildControlTypes = new HashSet<ControlSectionType>();
                    _zvodChildControlTypes.UnionWith(zvodChildOnlyControlTypes);
                    _zvodChildControlTypes.UnionWith(zvodParentAndChildControlTypes);
                }

                return _zvodChildControlTypes;
            }
        }

        public CallControlSection(TortenexPage parentPage, DescribeSectionConfig section) : base(parentPage, section)
        {
        }

        // Determine whether to render individual control section in edit and view mode
        internal override Visibility ToRender()
        {
            if (!HasTortenexControl)
            {
                return Visibility.Collapsed;
            }

            // Determine whether an individual section should be shown or hidden in call in group 
            //
            // Note, because there is no easy way to rearrange section positional order in each of the
            // parent and child pages accessed within the same group's calls, all sections are rendered
            // in the parent page of the group but it is collapsed and control fields are added to ChildVmFields
            // collection to be part of the saved child call detail row.
            var uniqueInGroupControlSection = IsShowingControlSectionInUniqueActivityCall();
            // A group or child call decision overrides the base rendering rule.
            if (uniqueInGroupControlSection.HasValue)
            {
                return uniqueInGroupControlSection.Value ? Visibility.Visible : Visibility.Collapsed;
            }

            return base.ToRender();
        }

        // Determine whether control section in call activity should be shown in current call page
        // return true, display in current page; false, should not show at all; null, use regular rendering heuristic
        protected virtual bool? IsShowingControlSectionInUniqueActivityCall()
        {
            var callReport = ParentPage.DataContext as VMCallReport;

            // Calls that are neither group unique nor in child mode use regular rendering.
            if (callReport == null || !callReport.IsGroupUnique && !callReport.IsChildCallMode)
            {
                return null;
            }

            // Determine whether header should or shouldn't show for a given control section in 
            // child call or parent group call mode
            if (callReport.IsChildCallMode)
            {
                // In child mode a section shows exactly when its controls are child-only or
                // shared.
                return DescribeSection.ContainsControlType(DescribeSection.DescrSection.Name, ZvodChildControlTypes);
            }
            else if (callReport.IsGroupCall())
            {
                // In view or edit mode of a group call
                if (callReport.IsMassDetailMode)
                {
                    // Show detail only sections in mass detail mode
                    if (!DescribeSection.ContainsControlType(DescribeSection.DescrSection.Name, zvodRecordDetailOnlyControlTypes))
                    {
                        // Sections outside the detail-only set are hidden; those in it fall
                        // through to regular rendering.
                        return false;
                    }
                }
                else if (DescribeSection.ContainsControlType(DescribeSection.DescrSection.Name, zvodChildOnlyControlTypes))
                {
                    // When in edit mode, store 'child online controls' in the
                    // context of group parent call.
                    if (callReport.IsEditMode())
                    {
                        // Add the control section's control fields to ChildVmFields
                        // of the parent record.
                        foreach (var pageField in PageFields)
                        {
                            // Fields hidden by layout, full-width fields and fields with no
                            // describe or view model field are not copied to the child row.
                            if (!pageField.DisplayNone)
                            {
                                var field = pageField.GetDescribe();
                                
                                if (field != null && !field.SpanAllColumns)
                                {
                                    var vmField = pageField.GetVMField();
                                    
                                    if (vmField != null)
                                    {
                                        // Runs on every render check in edit mode, so the same
                                        // field can be added to ChildVMFields more than once.
                                        callReport.ChildVMFields.Add(vmField);
                                    }
                                }
                            }
                        }
                    }
                    
                    // Child-only sections are hidden on the group parent in view and edit mode
                    // alike.
                    return false;
                }
            }

            return null;
        }
    }
}
