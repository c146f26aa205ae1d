/*
 * Holds one layout rule read by Json.NET, each property bound to its JSON key. A rule carries a
 * status, an expression and flags to hide or focus the layout. It also lists the fields, sections,
 * controls and pages it hides, and the fields it shows as read-only or required.
 */
using Newtonsoft.Json;

namespace Metadata.SeltaVo.Metadata.VaultLayout;

public class DescribeLayoutRule
{
    [JsonProperty(PropertyName="status")]
    public string Status { get; set; } = null!;

    [JsonProperty(PropertyName="hideLayout")]
    public bool HideLayout { get; set; }

    [JsonProperty(PropertyName="focusOnLayout")]
    public bool FocusOnLayout { get; set; }

    [JsonProperty(PropertyName="expression")]
    public string Expression { get; set; } = null!;

    /// <summary>
    /// Not read from JSON. It stays null after deserialization until other code assigns it, so it
    /// must be set before any caller invokes it.
    /// </summary>
    [JsonIgnore]
    public Predicate<object?> Predicate { get; set; } = null!;

    /// <summary>
    /// This and the lists below start empty, so a rule whose JSON lacks the key gives an empty
    /// array rather than null.
    /// </summary>
    [JsonProperty(PropertyName="fieldsToHide")]
    public string[] FieldsToHide { get; set; } = [];

    [JsonProperty(PropertyName="sectionsToHide")]
    public string[] SectionsToHide { get; set; } = [];

    [JsonProperty(PropertyName="controlsToHide")]
    public string[] ControlsToHide { get; set; } = [];

    [JsonProperty(PropertyName="hiddenPages")]
    public string[] HiddenPages { get; set; } = [];

    [JsonProperty(PropertyName="displayedAsReadOnlyFields")]
    public string[] DisplayedAsReadOnlyFields { get; set; } = [];

    [JsonProperty(PropertyName="displayedAsRequiredFields")]
    public string[] DisplayedAsRequiredFields { get; set; } = [];
}
