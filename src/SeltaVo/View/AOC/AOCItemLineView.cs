/*
 * Locks the AOC related list once its parent acknowledgement is signed. Creating, deleting and
 * editing items from the list are each refused when the VMAOC behind the data context has a model
 * with signature_date__v set. In every other case, including a missing data context or a base
 * context that is not a VMAOC, the base related list decides.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Model.AOC;
using SeltaVo.ViewModel;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel.AOC;

namespace SeltaVo.View.AOC
{
    class AOCItemLineView : TortenexRelatedList
    {
        /// <summary>
        /// A signed acknowledgement blocks new items; the two methods below repeat the same check
        /// for delete and edit.
        /// </summary>
        public override bool IsCreateableFromRelatedList()
        {
            if (this.DataContext != null && this.DataContext.BaseDataContext != null)
            {
                VMAOC vmAOC = this.DataContext.BaseDataContext as VMAOC;
                if (vmAOC != null && vmAOC.Model != null)
                {
                    // The model is cast to MContentAcknowledgement, and only its signature date is
                    // read.
                    MContentAcknowledgement ca = vmAOC.Model as MContentAcknowledgement;
                    if (ca.signature_date__v.HasValue)
                    {
                        return false;
                    }
                }
            }
            return base.IsCreateableFromRelatedList();
        }

        protected override bool IsDeleteablefromRL(SObject sObject)
        {
            if (this.DataContext != null && this.DataContext.BaseDataContext != null)
            {
                VMAOC vmAOC = this.DataContext.BaseDataContext as VMAOC;
                if (vmAOC != null && vmAOC.Model != null)
                {
                    MContentAcknowledgement ca = vmAOC.Model as MContentAcknowledgement;
                    if (ca.signature_date__v.HasValue)
                    {
                        return false;
                    }
                }
            }
            return base.IsDeleteablefromRL(sObject);
        }

        protected override bool IsEditablefromRL(SObject sObject)
        {
            if (this.DataContext != null && this.DataContext.BaseDataContext != null)
            {
                VMAOC vmAOC = this.DataContext.BaseDataContext as VMAOC;
                if (vmAOC != null && vmAOC.Model != null)
                {
                    MContentAcknowledgement ca = vmAOC.Model as MContentAcknowledgement;
                    if (ca.signature_date__v.HasValue)
                    {
                        return false;
                    }
                }
            }
            return base.IsEditablefromRL(sObject);
        }
    }
}
