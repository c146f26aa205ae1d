/*
 * Lists sample inventory records and lets the user open the selected one for viewing or editing.
 * Field initializers run before the constructor body, so the metadata provider and navigation
 * service are resolved from ServiceLocator before the constructor reads the user info and calls
 * Initialize. Initialize sets whether the New button shows, based on create permission, and
 * refills the inherited SourceColl from RepoSampleLots. Setting SelectedSampleInv decides whether
 * editing is offered. The view and edit commands build a record view model through
 * IViewModelBuilder and navigate to it.
 */
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.MySample
{
    public class VMMySampleList : VMTopLevelPLBasedList
    {
        private string userId;
        /// <summary>
        /// Set only in Initialize from the create permission for sample_inventory__v; the
        /// ShowNewButton getter reads it.
        /// </summary>
        private bool _showNewButton = false;
        private MSampleInventory _selectedItem;
        private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
        private readonly INavigationService _navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
        private bool _showBottomBar = false;
        private bool _showEditSampleInv = false;
        private RelayCommand _viewSampleInvCommand;
        private RelayCommand _editSampleInvCommand;
        private VMSunrisebar _vmSunrisebar = new VMSunrisebar();
        private ObservableCollection<VMSunrisebarItem> _sunrisebarHeaders = new ObservableCollection<VMSunrisebarItem>();

        public VMMySampleList()
        {
            // Runs after the field initializers, so _metadataProvider is already resolved here.
            userId = _metadataProvider.GetUserInfo().userId;
            Initialize();
        }

       
        public string NewLabel
        {
            get
            {
                return CommonMessageManager.GetNewMessage();
            }
        }

       
        public bool ShowNewButton
        {
            get
            {
                return _showNewButton;
            }
        }

        public MSampleInventory SelectedSampleInv
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Work happens only when a different item is assigned. A null item, or one whose
                // status is "submitted__v", hides editing, and any other status shows it. For
                // example, a record in "submitted__v" gives ShowEditSampleInv = false, while a
                // record with a null status gives true.
                if (_selectedItem != value)
                {
                    _selectedItem = value;

                    if (_selectedItem != null)
                    {
                        if (_selectedItem.sample_inventory_status__v == "submitted__v")
                            ShowEditSampleInv = false;
                        else
                            ShowEditSampleInv = true;
                    }
                    else
                        ShowEditSampleInv = false;
                }
            }
        }

        public bool ShowBottomBar
        {
            get
            {
                return _showBottomBar;
            }
            set
            {
                // Change notification is raised only when the value actually changes, so assigning
                // the same value is a no-op.
                if (_showBottomBar != value)
                {
                    _showBottomBar = value;
                    RaisePropertyChanged("ShowBottomBar");
                }
            }
        }

        public bool ShowEditSampleInv
        {
            get
            {
                return _showEditSampleInv;
            }
            set
            {
                if (_showEditSampleInv != value)
                {
                    _showEditSampleInv = value;
                    RaisePropertyChanged("ShowEditSampleInv");
                }
            }
        }

        /// <summary>
        /// Falls back to an empty string when the describe result or its plural label is null.
        /// </summary>
        public string PageTitle
        {
            get
            {
                // Return sample inventory tab name
                return _metadataProvider.GetDescribeObjectResult("sample_inventory__v")?.LabelPlural ?? string.Empty;
            }
        }

        /// <summary>
        /// Not assigned anywhere in this class, so it stays null unless another class sets it.
        /// </summary>
        public RelayCommand GoBack
        {
            get; set;
        }

        public RelayCommand ViewSampleInvCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding receives the
                // same instance.
                if (_viewSampleInvCommand == null)
                {
                    _viewSampleInvCommand = new RelayCommand(() =>
                    {
                        // An empty selection makes the command do nothing.
                        if(SelectedSampleInv == null)
                            return;
                        
                        var selectedItem = SelectedSampleInv;
                        // Builds a view model for the record's id, object name and object type in
                        // eObjectState.View, then navigates under the sample_inventory__v key.
                        if(selectedItem != null)
                            _navigationService.Navigate("sample_inventory__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedItem.id, "sample_inventory__v", selectedItem.object_type__v, eObjectState.View));

                    });
                }

                return _viewSampleInvCommand;
            }
        }

        public RelayCommand EditSampleInvCommand
        {
            get
            {
                if (_editSampleInvCommand == null)
                {
                    // This command checks only that something is selected; ShowEditSampleInv plays
                    // no part in it.
                    _editSampleInvCommand = new RelayCommand(() =>
                    {
                        if (SelectedSampleInv == null)
                            return;

                        var selectedItem = SelectedSampleInv;
                        if (selectedItem != null)
                            _navigationService.Navigate("sample_inventory__v", ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selectedItem.id, "sample_inventory__v", selectedItem.object_type__v, eObjectState.eEdit));

                    });
                }

                return _editSampleInvCommand;
            }
        }


        internal override void Initialize()
        {
            // This value is computed once per Initialize call; ShowNewButton raises no change
            // notification.
            _showNewButton = _metadataProvider.CanCreate("sample_inventory__v", true);

            // Clearing before refilling means repeated Initialize calls replace the list instead
            // of appending duplicates.
            SourceColl.Clear();
            foreach (var sampleInv in RepoSampleLots.GetSampleInv())
            {
                SourceColl.Add(sampleInv);
            }
        }

        public VMSunrisebar VMSunrisebar
        {
            get
            {
                return _vmSunrisebar;
            }
        }

        public ObservableCollection<VMSunrisebarItem> SunrisebarHeaders
        {
            get { return _sunrisebarHeaders; }
        }
    }
}
