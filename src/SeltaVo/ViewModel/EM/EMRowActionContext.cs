namespace SeltaVo.ViewModel.EM
{
    /// <summary>Pairs a row item with the UI element the user right-clicked, so row commands
    /// can be anchored to that context.</summary>
    public record EMRowActionContext(object Item, object Anchor);
}
