/*
 * Territory scope for attendee hub searches: outside the territory, inside it, or not using
 * territories at all.
 */
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.Repository.Core;
using SeltaVo.Service.EM;
using SeltaVo.Utils;
using SeltaVo.ViewModel.EM.AttendeeHub;

namespace SeltaVo.ViewModel.EM.AttendeeHub;

public enum AttendeeHubTerritorySearchMode
{
    OutsideTerritory,
    InsideTerritory,
    NotUsingTerritory
}
