/*
 * Lets the user pick a business location for a call in a wizard step. InitializeLocations fills
 * the full list from the wizard's call report and copies it into DisplayItems, which the view
 * shows. Setting SearchText re-filters that full list into DisplayItems under an async lock.
 * Setting SelectedItem tells the wizard. Reset restores the full list and clears the search text
 * and the selection. InitializeLocations must run before filtering has anything to match.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Settings;
using Tortenex.CrmDesktop.Universal;
using System;
using SeltaVo.Service;

namespace SeltaVo.ViewModel.Call.TDDD
{
    public class VMCallBusinessLocation : TortenexObservableObject
    {
        /// <summary>
        /// The owning wizard, which the SelectedItem setter notifies. Cleanup sets it to null.
        /// </summary>
        private VMCallTDDDWizard _wizard;
        private string _searchText;
        private VMCallEntity _selectedItem;
        private string _title;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Holds every location, including the leading placeholder entry when one is added.
        /// DisplayItems holds the subset currently shown.
        /// </summary>
        private readonly BatchObservableCollection<VMCallEntity> _initialLocations = new BatchObservableCollection<VMCallEntity>();
        public BatchObservableCollection<VMCallEntity> DisplayItems { get; } = new BatchObservableCollection<VMCallEntity>();
        /// <summary>
        /// Serialises RunFilter calls, so overlapping filter runs cannot interleave their resets of
        /// DisplayItems.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();

        public VMCallBusinessLocation(VMCallTDDDWizard wizard)
        {
            _wizard = wizard;
        }

        public VMCallTDDDWizard Wizard => _wizard;

        public BatchObservableCollection<VMCallEntity> InitialLocations
        {
            get => _initialLocations;
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                RaisePropertyChanged("SearchText");
                // The returned task is not awaited, so the setter returns at once and the lock
                // orders successive runs.
                RunFilter(_searchText);
            }
        }

        public async Task RunFilter(string filterText)
        {         
            using (await _asyncLock.LockAsync())
            {
                // A null or empty filter shows every location.
                if (string.IsNullOrEmpty(filterText))
                {
                    DisplayItems.Reset(InitialLocations);
                }
                else
                {
                    List<VMCallEntity> toDisplay = new List<VMCallEntity>();
                    foreach (VMCallEntity location in InitialLocations)
                    {
                        // This is a culture-aware, case-insensitive substring match. For example,
                        // "main" matches "Main Street Clinic".
                        if (location.EntityDisplayName.Contains(filterText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            toDisplay.Add(location);
                        }
                    }
                    DisplayItems.Reset(toDisplay);
                }
            }           
        }

        public VMCallEntity SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
                // The wizard is notified on every assignment, null included. Reset bypasses this
                // setter, so clearing through Reset does not notify the wizard.
                _wizard.LocationSelected();
            }
        }

        public string Title
        {
            get
            {
                // The title is built once and cached. With the default format "Select {0}" and the
                // default label "Location", the result is "Select Location".
                if (string.IsNullOrEmpty(_title))
                {
                    var rawTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT_FIELD, MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}");
                    var objectName = _metadataProvider.GetObjectControlLabel("call2__v", "business_account__v", "Location");
                    _title = string.Format(rawTitle, objectName);
                }
                return _title;
            }
        }

        public void InitializeLocations()
        {
            try
            {
                // The list is cleared first, so calling this again does not duplicate entries.
                InitialLocations.Clear();

                // When the "none" option is disabled, a blank entry with an empty id is added only
                // if there are no locations, so the list is never empty. Otherwise a "None" entry
                // with an empty id always leads the list.
                if (_wizard.VMCallReport.DisableCallLocationNone)
                {
                    if (_wizard.VMCallReport.Locations.Count == 0)
                    {
                        InitialLocations.Add(new VMCallEntity(_wizard.VMCallReport, new SeltaVo.Model.SObject { id = string.Empty }) { DisplayName = string.Empty });
                    }
                }
                else
                {
                    InitialLocations.Add(new VMCallEntity(_wizard.VMCallReport, new SeltaVo.Model.SObject { id = string.Empty }) { DisplayName = MessageManager.StringNone });
                }


                foreach (VMCallEntity location in _wizard.VMCallReport.Locations)
                {
                    InitialLocations.Add(location);
                }

                // Starts the view unfiltered.
                DisplayItems.Reset(InitialLocations);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the list may be left partly filled.
                Logger.Error("VMCallBusinessLocation.InitializeLocations", $"VMCallBusinessLocation.InitializeLocations Exception {ex}");
            }
        }

        public void Reset()
        {
            DisplayItems.Reset(InitialLocations);
            // Assigning SearchText runs RunFilter with an empty filter, which resets DisplayItems
            // again.
            SearchText = string.Empty;
            // The field is written directly so the wizard's LocationSelected is not triggered. The
            // change notification is raised by hand on the next line.
            _selectedItem = null;
            RaisePropertyChanged("SelectedItem");
        }

        public override void Cleanup()
        {
            base.Cleanup();
            _wizard = null;
        }
    }
}
