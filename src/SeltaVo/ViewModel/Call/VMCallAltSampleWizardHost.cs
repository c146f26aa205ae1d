/*
 * Drives the sample wizard for alternate samples on a call. It offers only the call report's
 * alternate sample products that have no matching entry in CallAltSamples, inserts the chosen item
 * into CallAltSamples when done, and moves through the product, item, lot and quantity steps.
 */
using System.Collections.Generic;
using System.Linq;

namespace SeltaVo.ViewModel.Call
{
    internal class VMCallAltSampleWizardHost : VMSampleWizardHostBase
    {
        private IList<CallProduct> altSampleProductsNotSelected;

        protected override IList<CallProduct> SampleProductsToDisplay
        {
            get
            {
                // The filtered list is built once and cached; later changes to CallAltSamples do
                // not rebuild it.
                if (altSampleProductsNotSelected != null)
                    return altSampleProductsNotSelected;

                altSampleProductsNotSelected = new List<CallProduct>();

                foreach (var altSampleProduct in this.CallReport.AltSampleProducts)
                {
                    // A product counts as already used when any alternate sample on the call has
                    // the same product id.
                    var found = CallReport.CallAltSamples.FirstOrDefault(x => x.Product.Product.id == altSampleProduct.Product.id);
                    if (found != null)
                        continue;

                    altSampleProductsNotSelected.Add(altSampleProduct);
                }

                return altSampleProductsNotSelected;
            }
        }

        protected override void DoneInsertCallSample()
        {
            CallReport.InsertCallSample(this.CallReport.CallAltSamples, SelectedSampleItem);
        }

        protected override void GoToNextWizardStep()
        {
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                // From the item step the wizard goes straight to quantity, as it does from the lot
                // step; any other step leaves CurrentSampleWizardStep unchanged.
                case SampleWizardStep.ItemStep:
                    CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    break;
                case SampleWizardStep.LotStep:
                    CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    break;
            }
        }
    }
}
