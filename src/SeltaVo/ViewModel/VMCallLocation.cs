/*
 * Holds the navigation parameters for creating a new object, along with the call locations found
 * for the account passed under CLMAccount. Setting CallLocations raises notifications for both it
 * and HasCallLocations, so bound views refresh. The action methods either run the given view
 * model's new command or ask the navigation service to open a new object with the same parameters.
 */
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.CLM;
using SeltaVo.Service;
using SeltaVo.ViewModel.CLM;
using SeltaVo.ViewModel.Interfaces;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public class VMCallLocation : TortenexObservableObject
    {
        private Dictionary<string, object> _parameters;
        public Dictionary<string, object> Parameters
        {
            get
            {
                return _parameters;
            }
        }

        private IList<MAccount> _callLocations = new List<MAccount>();

        public VMCallLocation()
        {
        }
        
        /// <summary>
        /// Without a CLMAccount entry the list stays empty; a value that is not an MAccount is
        /// passed on as null.
        /// </summary>
        public VMCallLocation(Dictionary<string, object> parameters)
        {
            this._parameters = parameters;
            object clmAccount;
            if (parameters.TryGetValue("CLMAccount", out clmAccount))
            {
                MAccount account = clmAccount as MAccount;
                _callLocations = CallLocationUtil.GetCallLocationsForAccount(account);
            }
        }

        public IList<MAccount> CallLocations
        {
            get { return _callLocations; }
            set 
            { 
                _callLocations = value; 
                RaisePropertyChanged("CallLocations"); 
                RaisePropertyChanged("HasCallLocations");
            }
        }

        /// <summary>
        /// False for a null list as well as an empty one.
        /// </summary>
        public bool HasCallLocations
        {
            get
            {
                if (_callLocations == null) return false;
                return _callLocations.Count>0;
            }
        }

        /// <summary>
        /// Does nothing when no parameters were given, as after the parameterless constructor.
        /// </summary>
        internal virtual void CallLocationSelected(VMBase? vm)
        {
            if (_parameters != null)
            {
                if (vm != null)
                {                
                    vm.CommandNew.Execute(_parameters);
                }
                else
                {
                    ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
                }
            }                    
        }


        internal virtual void ActionWithNoCallLocation()
        {
            ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
        }

        internal virtual void ActionWithSingleCallLocation()
        {
            ServiceLocator.Current.GetInstance<INavigationService>().NavigateToNewObject(_parameters);
        }
    }
}
