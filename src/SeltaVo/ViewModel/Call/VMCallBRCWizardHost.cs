using System.Collections.Generic;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Wizard for adding a BRC to a call. Every BRC product is offered; after the item the user
    /// picks the ship-to location and the ship-to address, then the quantity. On Done the chosen
    /// location and address become the call's ship-to location and address, and the BRC is added
    /// to the call's BRC samples.
    /// </summary>
    internal class VMCallBRCWizardHost : VMSampleWizardHostBase
    {
        protected override IList<CallProduct> SampleProductsToDisplay
        {
            get
            {
                return CallReport.BRCProducts;
            }
        }

        protected override void DoneInsertCallSample()
        {
            // The location is set first: setting it rebuilds the call's ship-to addresses, which
            // the chosen address is then picked from.
            if (SelectedShipToLocation != null)
            {
                CallReport.ShipToLocation = SelectedShipToLocation;
            }

            if (SelectedShipToAddress != null)
            {
                CallReport.ShipToAddress = SelectedShipToAddress;
            }

            CallReport.InsertCallSample(CallReport.CallBRCSamples, SelectedSampleItem);
        }

        protected override void GoToNextWizardStep()
        {
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                case SampleWizardStep.ItemStep:
                    CurrentSampleWizardStep = SampleWizardStep.ShipToLocationStep;
                    break;
                case SampleWizardStep.ShipToLocationStep:
                    CurrentSampleWizardStep = SampleWizardStep.ShipToAddressStep;
                    break;
                case SampleWizardStep.ShipToAddressStep:
                    CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    break;
            }
        }
    }
}
