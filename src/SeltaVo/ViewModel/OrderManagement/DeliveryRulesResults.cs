/*
 * Holds the outcome of delivery rule checks in five lists: date-tied warnings and errors as tuples
 * that pair a date with text, plus generic delivery errors, delivery warnings and other warnings
 * as strings. The constructor creates every list empty.
 */
using System.Collections.Generic;

namespace SeltaVo.ViewModel.OrderManagement {
    internal class DeliveryRulesResults {
        internal DeliveryRulesResults() {
            DeliveryDateWarnings = new List<Tuple<DateTime, string, string>>();
            DeliveryDateErrors = new List<Tuple<DateTime, string>>();
            GenericDeliveryErrors = new List<string>();
            GenericDeliveryWarnings = new List<string>();
            GenericWarnings = new List<string>();
        }

        internal List<Tuple<DateTime, string, string>> DeliveryDateWarnings { get; }

        internal List<Tuple<DateTime, string>> DeliveryDateErrors { get; }

        internal List<string> GenericDeliveryErrors { get; }

        internal List<string> GenericDeliveryWarnings { get; }

        internal List<string> GenericWarnings { get; }
    }
}
