/*
 * Holds the territories offered for selection, a list of selected territory strings that callers
 * fill, the AddParentsToTerritory setting and whether parent accounts exist.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel    
{
    class VMTerritorySelector : TortenexObservableObject
    {        
        IList<ITerritoryObject> _territories = new List<ITerritoryObject>();
        IList<string> _selectedTerritories = new List<string>();

        public VMTerritorySelector(IEnumerable<ITerritoryObject> userTerrs, bool haveAccounts)
        {
            // ToList copies the incoming sequence, so later changes to the source do not reach
            // Territories.
            _territories = userTerrs.ToList();
            HaveParentAccounts = haveAccounts;
        }

        public IList<ITerritoryObject> Territories
        {
            get { return _territories; }
            set
            {
                _territories = value;
            }
        }

        /// <summary>
        /// There is only a getter, so callers add to and remove from this list rather than replace
        /// it.
        /// </summary>
        public IList<string> SelectedTerritories
        {
            get { return _selectedTerritories; }
        }

        public int AddParentsToTerritory
        {
            get { return TortenexSettings.AddParentsToTerritory; }
        }

        public bool HaveParentAccounts { get; set; }        
    }
}
