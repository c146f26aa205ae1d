/*
 * Pairs a local account id with its network id, and shows both in the debugger.
 */
using System.Diagnostics;

namespace SeltaVo.ViewModel.Network
{
  [DebuggerDisplay("LocalAccountMatchingData - Id: {Id}, NetworkId: {NetworkId}")]
  public class LocalAccountMatchingData
  {
    public string Id { get; set; }
    public string NetworkId { get; set; }
  }
}
