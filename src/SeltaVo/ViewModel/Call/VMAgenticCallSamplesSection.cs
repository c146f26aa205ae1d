/*
 * Lists every sample and promotion on the call as one formatted line. Refresh merges six
 * collections from the call report, sorts them by a fixed product-type rank, then by picklist
 * label for types outside that list, then by product name, lot and sample id, all ignoring case,
 * and formats each one. Picklist labels come from the metadata provider and are cached per
 * instance for the section's life. In group calls that are not child calls, BRC and transactable
 * lines also name the receiving account.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using DynamicData;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel.Call;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call;

public class VMAgenticCallSamplesSection : VMAgenticCallSection
{
    private const string NoLot = "no_lot__v";

    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    /// <summary>
    /// Keyed by product type API value and never cleared, so a label is looked up at most once per
    /// section instance.
    /// </summary>
    private readonly Dictionary<string, string> _productTypeLabels = new();

    public ObservableCollection<string> Samples { get; } = [];

    public VMAgenticCallSamplesSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall)
        : base(AgenticCallSectionType.Samples, true, title, callReport, parentAgenticCall)
    {
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Cleared before rebuilding so a second Refresh does not repeat lines.
        Samples.Clear();

        // LINQ ordering is stable, so rows equal on every key keep the order of the concatenated
        // collections.
        IOrderedEnumerable<CallSample> allSamples = CallReport.CallBRCSamples
            .Concat(CallReport.CallSamples)
            .Concat(CallReport.CallAltSamples)
            .Concat(CallReport.CallHVPromotions)
            .Concat(CallReport.CallPromotions)
            .Concat(CallReport.CallOtherSamples)
            .OrderBy(GetProductTypeGroupRank)
            .ThenBy(GetCustomProductTypeSortLabel, StringComparer.OrdinalIgnoreCase)
            .ThenBy(sample => sample.Product?.Product?.name__v, StringComparer.OrdinalIgnoreCase)
            .ThenBy(sample => sample.Sample?.lot__v, StringComparer.OrdinalIgnoreCase)
            .ThenBy(sample => sample.Sample?.id, StringComparer.OrdinalIgnoreCase);

        Samples.AddRange(allSamples.Select(FormatSample));

        IsVisible = Samples.Count > 0;
    }

    /// <summary>
    /// Array position is the group rank, 0 through 5.
    /// </summary>
    private static readonly string[] ProductTypeGroupOrder =
    {
        "brc__v",
        "sample__v",
        "alternative_sample__v",
        "high_value_promotional__v",
        "promotional__v",
        "reprint__v",
    };

    private static int GetProductTypeGroupRank(CallSample sample)
    {
        var productType = sample.Product?.Product?.product_type__v ?? string.Empty;
        var index = Array.IndexOf(ProductTypeGroupOrder, productType);

        // Example: "promotional__v" ranks 4; an unlisted or empty type ranks int.MaxValue and
        // sorts after all listed types.
        return index >= 0 ? index : int.MaxValue;
    }

    /// <summary>
    /// Listed types all get an empty key, so this step leaves their order to the later keys.
    /// </summary>
    private string GetCustomProductTypeSortLabel(CallSample sample)
    {
        // Non-standard product types come after brc/sample/alternative_sample/high_value_promotional/promotional/reprint
        // and are sorted by their picklist label rather than their API value.
        return GetProductTypeGroupRank(sample) == int.MaxValue ? GetProductTypeLabel(sample) : string.Empty;
    }

    private string GetProductTypeLabel(CallSample sample)
    {
        var productType = sample.Product?.Product?.product_type__v ?? string.Empty;

        if (string.IsNullOrEmpty(productType))
        {
            return string.Empty;
        }

        // Only the first request for a type reaches the metadata provider; later ones reuse the
        // cached label.
        if (!_productTypeLabels.TryGetValue(productType, out var label))
        {
            label = _metadataProvider.GetPicklistLabel(productType, "product__v", "product_type__v");
            _productTypeLabels[productType] = label;
        }

        return label;
    }

    /// <summary>
    /// Example: label "L", product "P", lot "X", quantity 2 gives "L: P, X (2)". A lot equal to
    /// NoLot is left out, and a missing quantity shows as 0.
    /// </summary>
    private string FormatSample(CallSample sample)
    {
        var productTypeLabel = GetProductTypeLabel(sample);
        var productName = sample.Product?.Product?.name__v ?? string.Empty;
        var lot = sample.Sample?.lot__v ?? string.Empty;
        var quantity = sample.Sample?.quantity__v ?? 0;

        var result = new StringBuilder();

        if (!string.IsNullOrEmpty(productTypeLabel))
        {
            result.Append(productTypeLabel).Append(": ");
        }

        result.Append(productName);

        if (!string.IsNullOrEmpty(lot) && lot != NoLot)
        {
            result.Append(", ").Append(lot);
        }

        result.Append(" (").Append(quantity).Append(')');

        if (AppendSampleRecipient(sample) && TryGetSampleRecipient(sample, out var sampleRecipient))
        {
            result.Append($" - {sampleRecipient}");
        }

        return result.ToString();
    }

    /// <summary>
    /// True only for a non-child group call whose product type is BRC, transactable or alternative
    /// transactable.
    /// </summary>
    private bool AppendSampleRecipient(CallSample callSample)
    {
        if (IsChildCall)
        {
            return false;
        }
        if (!CallReport.IsGroupCall())
        {
            return false;
        }
        if (callSample.Product?.Product == null)
        {
            return false;
        }
        switch (callSample.Product.Product.eProductType)
        {
            case EnumProductType.BRC:
            case EnumProductType.TRANSACTABLE:
            case EnumProductType.TRANSACTABLE_ALT:
                return true;
        }
        return false;
    }

    private bool TryGetSampleRecipient(CallSample callSample, out string recipientName)
    {
        recipientName = null;
        if (callSample.Sample == null)
        {
            return false;
        }
        // Takes the display name of the first receiver whose entity id equals the sample's
        // account; false when no receiver matches or the name is empty.
        recipientName = (from callEntity in CallReport.AvailableReceivers
                         where callEntity.Entity.id.Equals(callSample.Sample.account__v)
                         select callEntity.DisplayName).FirstOrDefault();

        return !string.IsNullOrEmpty(recipientName);
    }
}
