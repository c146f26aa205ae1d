/*
 * Lets the user pick a state distributor address for the call entity currently chosen in the
 * wizard. UpdateEntity must run first, because EntityAddresses reads straight from that entity's
 * address list. UpdateEntity also copies that list into DisplayAddresses, which the view shows.
 * Setting SearchText filters the entity's addresses into DisplayAddresses under an async lock.
 * Choosing a non-null address tells the wizard.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;
using SeltaVo.Settings;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.Model;

namespace SeltaVo.ViewModel.Call.TDDD
{
    public class VMCallStateDistribAddress : TortenexObservableObject
    {
        private VMCallTDDDWizard _wizard;
        private string _searchText;
        private MAddress _selectedItem;
        private string _title;
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// The entity whose addresses are listed. It is set only by UpdateEntity.
        /// </summary>
        private VMCallEntity _currentEntity;

        public BatchObservableCollection<MAddress> DisplayAddresses { get; } = new BatchObservableCollection<MAddress>();
        private readonly AsyncLock _asyncLock = new AsyncLock();

        public VMCallStateDistribAddress(VMCallTDDDWizard wizard)
        {
            _wizard = wizard;
        }

        public VMCallTDDDWizard Wizard => _wizard;

        public BatchObservableCollection<MAddress> EntityAddresses
        {
            // This is not a copy: it is the current entity's own collection.
            get => _currentEntity.StateDistributorAddresses;
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                RaisePropertyChanged("SearchText");
                // The filter task is not awaited; the lock orders successive runs.
                RunFilter(_searchText);
            }
        }

        public MAddress SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                RaisePropertyChanged("SelectedItem");
                // Clearing the selection, as Reset does, does not advance the wizard.
                if (_selectedItem != null)
                {
                    _wizard.AddressSelected();
                }
            }
        }

        public string Title
        {
            get
            {
                if (string.IsNullOrEmpty(_title))
                {
                    var rawTitle = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SELECT_FIELD, MessageCatalogConstants.MSG_CAT_COMMON, "Select {0}");
                    var objectName = _metadataProvider.GetObjectControlLabel("call2__v", "state_distributor_address__v", "State Distributor Address");
                    _title = string.Format(rawTitle, objectName);
                }
                return _title;
            }
        }

        public async Task RunFilter(string filterText)
        {
            using (await _asyncLock.LockAsync())
            {
                // A null or empty filter restores every address of the entity.
                if (string.IsNullOrEmpty(filterText))
                {
                    DisplayAddresses.Reset(EntityAddresses);
                }
                else
                {
                    List<MAddress> toDisplay = new List<MAddress>();
                    foreach (var address in EntityAddresses)
                    {
                        // Each address matches on its SearchText, using a case-insensitive,
                        // culture-aware substring test.
                        if (address.SearchText.Contains(filterText, StringComparison.CurrentCultureIgnoreCase))
                        {
                            toDisplay.Add(address);
                        }
                    }
                    DisplayAddresses.Reset(toDisplay);
                }
            }
        }

        public void UpdateEntity(VMCallEntity entity)
        {
            _currentEntity = entity;
            // Showing the new entity's full list here means a prior filter does not carry over to
            // a different entity.
            DisplayAddresses.Reset(EntityAddresses);
        }

        public void Reset()
        {
            // This goes through the setter, but a null value skips the wizard call.
            SelectedItem = null;
            // The field is set directly, so no filter runs. DisplayAddresses keeps whatever it
            // showed until UpdateEntity or a new search.
            _searchText = string.Empty;
            RaisePropertyChanged("SearchText");
        }
    }
}
