/*
 * Base for layout sections read from JSON. Each subclass fixes its section kind through the
 * abstract property. The two ignored indexes track a section's original position and its current
 * order.
 */
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout;

public abstract class DescribeLayoutSection
{
    public abstract DescribeLayoutSectionType DescribeLayoutSectionType { get; }

    private int _initialIndex;

    [JsonProperty(PropertyName="title")]
    public string Title { get; set; } = null!;

    [JsonProperty(PropertyName="name")]
    public string Name { get; set; } = null!;

    [JsonIgnore]
    public int InitialIndex
    {
        get => _initialIndex;
        // Setting the initial index also resets the sorting index. Assign InitialIndex first, then
        // adjust SortingIndex; the reverse order would lose the adjustment. Example: InitialIndex
        // = 3 makes SortingIndex 3, and a later SortingIndex = 0 keeps InitialIndex at 3.
        set
        {
            _initialIndex = value;
            SortingIndex = value;
        }
    }

    [JsonIgnore]
    public int SortingIndex { get; set; }
}
