/*
 * Lists the call's product details that have a product name, ordered by detail priority, each
 * shown as the name alone or as name | group.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;

namespace SeltaVo.ViewModel.Call
{
    public class VMAgenticCallCallDetailsSection : VMAgenticCallSection
    {
        public ObservableCollection<string> CallDetails { get; } = new();

        public VMAgenticCallCallDetailsSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
            : base(AgenticCallSectionType.CallDetails, true, title, callReport, parentAgenticCall)
        {
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            CallDetails.Clear();
            // Details with no priority sort last through int.MaxValue; equal priorities keep
            // report order because OrderBy is stable.
            var callDetails = CallReport.CallDetails
                .Where(detail => !string.IsNullOrEmpty(detail.Product?.name__v))
                .OrderBy(detail => detail.Detail?.detail_priority__v ?? int.MaxValue);
            CallDetails.AddRange(callDetails.Select(FormatDetail));
            IsVisible = CallDetails.Count > 0;
        }

        private static string FormatDetail(CallDetail detail)
        {
            var productName = detail.Product?.name__v ?? string.Empty;
            var productGroup = detail.Product?.ProductGroup?.Name ?? string.Empty;
            // Product Alpha in group Cardio gives Alpha | Cardio; without a group it gives Alpha.
            return !string.IsNullOrEmpty(productGroup) ? productName + " | " + productGroup : productName;
        }
    }
}
