/*
 * Holds one location search history entry and flags whether it is the current location.
 */
namespace SeltaVo.ViewModel.Network
{
  public class LocationSearchHistoryItem
  {
    public string LocationText { get; set; }

    public bool IsCurrentLocation { get; set; }
  }
}
