/*
 * Response choices; Discard is 0 and so the default value.
 */
namespace ClmPlayer.ViewModel;

public enum SelectedResponse
{
    Discard,
    SelectAccount,
    SaveForLater,
    Cancel
}
