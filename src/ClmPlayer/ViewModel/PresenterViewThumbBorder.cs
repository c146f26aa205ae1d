/*
 * Thumbnail border states; KeyboardFocus is 0 and so the default value.
 */
namespace ClmPlayer.ViewModel;

public enum PresenterViewThumbBorder
{
    KeyboardFocus,
    Selected,
    Unselected,
    Hover,
}
