/*
 * Drives a call's sample-adding wizard so it offers only products and lots that are not yet
 * recorded as samples on the call report. Both display lists come from a lazily built map of
 * product id to the lot ids already chosen in CallReport.CallSamples. The product list is cached
 * as well. Neither cache is cleared in this class, so samples inserted later do not change them.
 * Steps advance from product to item, then lot, then quantity.
 */
using DynamicData;
using System;
using SeltaVo.ViewModel.NavigationImp;
using SeltaVo.Model;
using System.Collections.Generic;
using SeltaVo.Utils;
using System.Linq;

namespace SeltaVo.ViewModel.Call
{
    class VMCallSampleWizardHost : VMSampleWizardHostBase
    {
        /// <summary>
        /// Filled on the first read of SampleProductsToDisplay and returned unchanged on every
        /// later read.
        /// </summary>
        private IList<CallProduct> sampleProductsWithUnselectedSampleLots;
        /// <summary>
        /// Maps product id to the distinct SelectedLot ids of that product's existing call samples.
        /// It is built once by GetProductIdToSampleLotIdsDict.
        /// </summary>
        private Dictionary<string, HashSet<string>> productIdToSampleLotIdsDict;

        protected override IList<CallProduct> SampleProductsToDisplay
        {
            get
            {
                if (sampleProductsWithUnselectedSampleLots != null)
                {
                    return sampleProductsWithUnselectedSampleLots;
                }

                sampleProductsWithUnselectedSampleLots = new List<CallProduct>();
                foreach (CallProduct sampleProduct in CallReport.SampleProducts)
                {
                    if (HasUnselectedSampleLot(sampleProduct))
                    {
                        sampleProductsWithUnselectedSampleLots.Add(sampleProduct);
                    }
                }

                return sampleProductsWithUnselectedSampleLots;
            }
        }

        /// <summary>
        /// Rebuilt on every read, unlike the product list. It holds the selected item's lots minus
        /// those already sampled; for example, lots A, B and C with A sampled yield B and C. With
        /// no selection it returns an empty list.
        /// </summary>
        protected override List<MSampleLot> SampleLotsToDisplay
        {
            get
            {
                var lotsToDisplay = new List<MSampleLot>();
                if (SelectedSampleItem != null)
                {
                    var sampleLotIds = new HashSet<string>();
                    var productIdToSampleLotIds = GetProductIdToSampleLotIdsDict();
                    // A product with no existing samples keeps the empty set, so all of its lots
                    // are shown.
                    if (productIdToSampleLotIds.ContainsKey(SelectedSampleItem.Product.Product.id))
                    {
                        sampleLotIds = productIdToSampleLotIds[SelectedSampleItem.Product.Product.id];
                    }

                    foreach (var sampleLot in SelectedSampleItem.Product.Lots)
                    {
                        if (!sampleLotIds.Contains(sampleLot.id))
                        {
                            lotsToDisplay.Add(sampleLot);
                        }
                    }
                }

                return lotsToDisplay;
            }
        }

        /// <summary>
        /// A product with no existing samples qualifies only if it has at least one lot with a
        /// non-empty id.
        /// </summary>
        private bool HasUnselectedSampleLot(CallProduct sampleProduct)
        {
            var productIdToSampleLotIds = GetProductIdToSampleLotIdsDict();
            if (!productIdToSampleLotIds.ContainsKey(sampleProduct.Product.id))
            {
                if (sampleProduct.Lots != null)
                {
                    return sampleProduct.Lots.Where(x => !string.IsNullOrEmpty(x.id)).ToList().Count > 0;
                }

                return false;
            }

            // This compares counts, not membership. With three lots that have ids and two distinct
            // sampled ids, 2 < 3 gives true.
            return productIdToSampleLotIds[sampleProduct.Product.id].Count < sampleProduct.Lots.Where(x => !string.IsNullOrEmpty(x.id)).ToList().Count();
        }

        private Dictionary<string, HashSet<string>> GetProductIdToSampleLotIdsDict()
        {
            if (productIdToSampleLotIdsDict != null)
            {
                return productIdToSampleLotIdsDict;
            }

            productIdToSampleLotIdsDict = new Dictionary<string, HashSet<string>>();
            foreach (CallSample callSample in CallReport.CallSamples)
            {
                HashSet<string> sampleLotList = null;
                // The HashSet collapses repeated samples of the same lot into one id, so the count
                // used by HasUnselectedSampleLot stays distinct.
                if (productIdToSampleLotIdsDict.TryGetValue(callSample.Product.Product.id, out sampleLotList))
                {
                    sampleLotList.Add(callSample.SelectedLot.id);
                }
                else
                {
                    sampleLotList = new HashSet<string>();
                    sampleLotList.Add(callSample.SelectedLot.id);
                    productIdToSampleLotIdsDict[callSample.Product.Product.id] = sampleLotList;
                }
            }

            return productIdToSampleLotIdsDict;
        }

        protected override void DoneInsertCallSample()
        {
            CallReport.InsertCallSample(CallReport.CallSamples, SelectedSampleItem);
        }

        /// <summary>
        /// QuantityStep and any other step fall to the default case and leave the current step
        /// unchanged.
        /// </summary>
        protected override void GoToNextWizardStep()
        {
            switch (CurrentSampleWizardStep)
            {
                case SampleWizardStep.ProductStep:
                    CurrentSampleWizardStep = SampleWizardStep.ItemStep;
                    break;
                case SampleWizardStep.ItemStep:
                    CurrentSampleWizardStep = SampleWizardStep.LotStep;
                    break;
                case SampleWizardStep.LotStep:
                    CurrentSampleWizardStep = SampleWizardStep.QuantityStep;
                    break;
                default:
                    break;
            }
        }

    }
}
