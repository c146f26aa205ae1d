/*
 * Renders task sections with one field override. In edit mode, when the task model refers to a
 * connected SObject, WhatId becomes a read-only link label instead of an editable control. Every
 * other field, and every field in view mode, gets the base page field.
 */
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.View.Controls;

namespace SeltaVo.View.Metadata.TortenexTask
{
    internal class TaskSObjSection : TortenexSection
    {
        public TaskSObjSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr)
        {
        }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            if (ParentPage is { IsEditMode: true } )
            {
                if (descrField?.DescribeField?.DefnField.Name == "WhatId" && IsReferringToConnectedSObject(ParentPage.DataContext))
                {
                    return new TortenexLinkLabel(descrField)
                    {
                        VMField =
                        {
                            ReadOnly = true
                        }
                    };
                }
            }
            
            return base.CreateTortenexPageField(descrField);
        }

        private bool IsReferringToConnectedSObject(ViewModel.VMBase vmb)
        {
            // Yields false when the view model or its model is null, or when the model is not an
            // MTask.
            return (vmb?.Model as MTask) is var mtask && mtask != null && mtask.IsReferringToConnectedSObject;
        }
    }
}
