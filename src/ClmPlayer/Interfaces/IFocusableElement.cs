namespace ClmPlayer.Interfaces;

/// <summary>
/// A control that can put the keyboard focus on one of its items by id, as the media library control does
/// for the presentation that was open when a find-presentation view comes back.
/// </summary>
public interface IFocusableElement
{
    /// <summary>Focuses the item with this id, or the control itself where no such item is shown.</summary>
    void SetFocus(string id);
}
