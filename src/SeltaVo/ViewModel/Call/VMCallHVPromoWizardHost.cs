/*
 * Drives a sample-picking wizard for high-value promotion products on a call, built on the shared
 * sample wizard base. It offers only the products that no existing high-value promotion on the
 * call already uses. It moves through product, item, optional recipient and quantity steps. On
 * completion it inserts the selected sample into the call's promotion list and records that
 * sample's account as the promotion recipient. Deciding whether to show the recipient step also
 * fills in the sample's account when a recipient can be inferred, so ShowRecipientWizard has side
 * effects and needs SelectedSampleItem to be set.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel.Call
{
    internal class VMCallHVPromoWizardHost : VMSampleWizardHostBase
    {
        /// <summary>
        /// Filled on the first read of SampleProductsToDisplay and never rebuilt, so promotions
        /// added later do not shrink the list for this host instance.
        /// </summary>
        private IList<CallProduct> hvPromoProductsNotSelected;

        /// <summary>
        /// Person calls always skip the recipient step after stamping the call's own entity as the
        /// sample's account; other calls go through the HCP rules.
        /// </summary>
        public bool ShowRecipientWizard =>
            CallReport.IsPersonCall() ? _HandlePersonAccountCall() : _HandleHCPCall();

        protected override IList<CallProduct> SampleProductsToDisplay
        {
            get
            {
                if (hvPromoProductsNotSelected != null)
                    return hvPromoProductsNotSelected;

                hvPromoProductsNotSelected = new List<CallProduct>();
                foreach (CallProduct hvPromoProduct in CallReport.HVPromoProducts)
                {
                    // A product counts as taken when any promotion's product id matches its id,
                    // e.g. with products A, B and C and a promotion on B, only A and C are shown.
                    if (CallReport.CallHVPromotions.FirstOrDefault(x => x.Product.Product.id == hvPromoProduct.Product.id) == null)
                    {
                        hvPromoProductsNotSelected.Add(hvPromoProduct);
                    }
                }

                return hvPromoProductsNotSelected;
            }
        }

        protected override void DoneInsertCallSample()
        {
            // Inserts into CallHVPromotions, then copies the account chosen for the sample as the
            // call's high-value promotion recipient.
            CallReport.InsertCallSample(CallReport.CallHVPromotions, SelectedSampleItem);
            CallReport.HVPromoRecipientId = SelectedSampleItem.Sample.account__v;
        }

        protected override void GoToNextWizardStep()
        {
            // Any step not listed, such as QuantityStep, leaves the current step unchanged.
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                case SampleWizardStep.ItemStep:
                    // Read only when leaving the item step, by which point SelectedSampleItem is
                    // known.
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

        private bool _HandlePersonAccountCall()
        {
            SelectedSampleItem.Sample.account__v = CallReport.Entity.Entity.id;
            return false;
        }

        /// <summary>
        /// Checks in order: no receivers, an existing sample receiver, a recipient already used by
        /// another promotion, then a single receiver. Each hit returns false, and all but the first
        /// fill in the sample's account. Only when all of them fail is the user asked to choose.
        /// </summary>
        private bool _HandleHCPCall()
        {
            if (CallReport.AvailableReceivers.Count == 0)
            {
                return false;
            }

            if (CallReport.SampleReceiver != null)
            {
                // Reuses the call's sample receiver both as the selected recipient and as the
                // sample's account.
                SelectedRecipient = CallReport.SampleReceiver;
                SelectedSampleItem.Sample.account__v = CallReport.SampleReceiver.Entity.id;
                return false;
            }

            string sampleRecipientId = string.Empty;
            // The first promotion with a non-empty account wins, so a new promotion follows the
            // recipient of earlier ones.
            foreach (CallSample hvPromotion in CallReport.CallHVPromotions)
            {
                if (!string.IsNullOrEmpty(hvPromotion.Sample.account__v))
                {
                    sampleRecipientId = hvPromotion.Sample.account__v;
                    break;
                }
            }

            if (!string.IsNullOrEmpty(sampleRecipientId))
            {
                SelectedSampleItem.Sample.account__v = sampleRecipientId;
                return false;
            }

            // Exactly one receiver is picked automatically; with two or more, the method returns
            // true and the recipient step is shown.
            if (CallReport.AvailableReceivers.Count == 1)
            {
                SelectedSampleItem.Sample.account__v = CallReport.AvailableReceivers[0].Entity.id;
                return false;
            }

            return true;
        }
    }
}
