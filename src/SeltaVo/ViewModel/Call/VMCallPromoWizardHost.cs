/*
 * Drives the add-promotional-item wizard. It offers the call report's PromoProducts. The steps run
 * Product, Item, an optional Recipient step, then Quantity, and on completion the selected item is
 * inserted into CallPromotions. The Recipient step is shown only when the call type and the number
 * of available receivers leave a real choice. Otherwise, reading ShowRecipientWizard may set the
 * recipient on the selected sample.
 */
using CommunityToolkit.WinUI.Collections;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.ViewModel.Call
{
    class VMCallPromoWizardHost : VMSampleWizardHostBase
    {
        /// <summary>
        /// Reading this property can write SelectedSampleItem.Sample.account__v, so a selected item
        /// must exist before it is read.
        /// </summary>
        public bool ShowRecipientWizard
        {
            get
            {
                if (CallReport.IsPersonCall())
                {
                    VMCallEntity callEntity = CallReport.Entity;
                    if (CallReport.IsChildCallMode) {
                        SelectedSampleItem.Sample.account__v = callEntity.Entity.id;
                        return false;
                    }
                    else {
                        // No receivers means no step and no recipient assignment.
                        if (CallReport.AvailableReceivers.Count() == 0) {
                            return false;
                        } else if (CallReport.Attendees_PersonAllowAttendee && CallReport.AvailableReceivers.Count() != 1) {
                            return true;
                        } else {
                            SelectedSampleItem.Sample.account__v = callEntity.Entity.id;
                            return false;
                        }
                    }
                    
                }
                else
                {
                    // For a non-person call, zero receivers skip the step, one is assigned
                    // automatically, and two or more show the step.
                    if (CallReport.AvailableReceivers.Count == 0)
                    {
                        return false;
                    }
                    else if (CallReport.AvailableReceivers.Count == 1)
                    {
                        SelectedSampleItem.Sample.account__v = CallReport.AvailableReceivers[0].Entity.id;
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }
        protected override
        IList<CallProduct> SampleProductsToDisplay {
            get {
                // Returns the report's promotional product list directly, with no filtering.
                return CallReport.PromoProducts;
            }
        }
        protected override void DoneInsertCallSample()
        {
            // Completion targets CallPromotions, not the other-samples collection.
            CallReport.InsertCallSample(CallReport.CallPromotions, this.SelectedSampleItem);
        }

        protected override void GoToNextWizardStep()
        {
            // Calling this at QuantityStep leaves the step unchanged because that step has no
            // case.
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                case SampleWizardStep.ItemStep:
                    if (ShowRecipientWizard)
                    {
                        CurrentSampleWizardStep = SampleWizardStep.RecipientStep;
                    }
                    else
                    {
                        CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    }
                    break;
                case SampleWizardStep.RecipientStep:
                    CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    break;
            }
        }
    }
}
