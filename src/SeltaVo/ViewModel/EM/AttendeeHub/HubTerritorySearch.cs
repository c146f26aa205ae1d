/*
 * Carries territory search filters in, and carries out the accounts found inside and outside the
 * territory.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.EM.AttendeeHub
{
    /// <summary>
    /// Data structure carrying the parameters of the Territory Search
    /// </summary>
    public class HubTerritorySearchParameters
    {
        public string ConfiguredFieldName { get; set; }
        public string ConfiguredFieldFilter { get; set; }
        public string NameFilter { get; set; }
        public string CityFilter { get; set; }
        public string StateFilter { get; set; }
        public string ZipFilter { get; set; }
    }

    /// <summary>
    /// Data structure carrying the results of the Territory Search
    /// </summary>
    public class HubTerritorySearchResults
    {
        private List<MAccount> _insideTerritoryAccts;
        public List<MAccount> InsideTerritoryAccts
        {
            // An unset list reads as a new empty list each time, so callers never get null. Items
            // added to that returned list are not kept, so assign the property to store accounts.
            get { return _insideTerritoryAccts ?? new List<MAccount>(); }
            set { _insideTerritoryAccts = value; }
        }

        private List<MAccount> _outsideTerritoryAccts;
        public List<MAccount> OutsideTerritoryAccts
        {
            get { return _outsideTerritoryAccts ?? new List<MAccount>(); }
            set { _outsideTerritoryAccts = value; }
        }
    }
}
