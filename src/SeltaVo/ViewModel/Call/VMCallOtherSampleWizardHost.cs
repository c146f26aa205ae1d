/*
 * Drives the add-sample wizard for "other" products of one product type. It offers only the
 * OtherProducts whose type matches ProductType. The steps run Product, Item, an optional Recipient
 * step, then Quantity, and on completion the selected item is inserted into CallOtherSamples.
 * Whether the Recipient step appears depends on the call type and on how many receivers are
 * available. When the step is skipped, reading ShowRecipientWizard may assign the recipient on the
 * sample.
 */
using CommunityToolkit.WinUI.Collections;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.ViewModel.Call
{
    class VMCallOtherSampleWizardHost : VMSampleWizardHostBase
    {
        /// <summary>
        /// Reading this property can write SelectedSampleItem.Sample.account__v, so
        /// SelectedSampleItem must be set first, and each read may assign the recipient again.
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
                        // With no receivers the step is skipped and no recipient is assigned.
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
                    // For a non-person call, a single receiver is chosen automatically, and two or
                    // more receivers require the step.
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
        IList<CallProduct> SampleProductsToDisplay
        {
            get
            {
                // Builds a new filtered list on every read, matching each product's
                // product_type__v against ProductType.
                return CallReport.OtherProducts
                    .Where(x => x.Product.product_type__v == ProductType)
                    .ToList();
            }
        }
        protected override void DoneInsertCallSample()
        {
            CallReport.InsertCallSample(CallReport.CallOtherSamples, this.SelectedSampleItem);
        }

        protected override void GoToNextWizardStep()
        {
            // QuantityStep has no case, so advancing from the last step leaves the step unchanged.
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                case SampleWizardStep.ItemStep:
                    // Evaluated only when leaving ItemStep, which is where any automatic recipient
                    // assignment happens.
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
