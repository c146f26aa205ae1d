/*
 * Shows medical insights as a searchable list with view, edit, open-account and new actions.
 * Initialize loads the records once, with fields taken from the default object type's page
 * configuration, into both SourceColl, which the list displays, and _allMedicalInsights, the
 * master copy. Every SearchText change rebuilds SourceColl from the master copy, so a filter never
 * drops records for good. MedicalInsightCount is announced again after each load or filter.
 * Changing the selection recomputes which actions are enabled, and the command handlers navigate
 * to the record or its account, or start record-type selection for a new one.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View;
using SeltaVo.View.Controls;
using SeltaVo.View.MedicalInsights;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Interfaces;
using System;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Metadata;

namespace SeltaVo.ViewModel.MedicalInsights
{
    public class VMMedicalInsightsConfigurableList : VMTopLevelPLBasedList
    {
        private readonly INavigationService _navigationService
            = ServiceLocator.Current.GetInstance<INavigationService>();

        private readonly IMetadataProvider _metadataProvider
            = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Backing field for SelectedMedicalInsight; its setter compares and assigns it without
        /// raising a change notification.
        /// </summary>
        private MMedicalInsight _selectedItem;

        /// <summary>
        /// All Medical Insights loaded from database (unfiltered).
        /// </summary>
        private IList<MMedicalInsight> _allMedicalInsights = new List<MMedicalInsight>();

        /// <summary>
        /// Counts the items currently shown after filtering, not all loaded ones. It raises no
        /// notification itself, so Initialize and FilterMedicalInsights announce it.
        /// </summary>
        public int MedicalInsightCount { 
            get
            {
                return SourceColl.Count;
            }
        }

        public MMedicalInsight SelectedMedicalInsight
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Only a real change recalculates the action flags.
                if(_selectedItem != value)
                {
                    _selectedItem = value;
                    UpdateButtonVisibility();
                }
            }
        }

        public string NewLabel
        {
            get { return CommonMessageManager.GetNewMessage(); }
        }

        public string SearchWaterMark
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SEARCH, MessageCatalogConstants.MSG_CAT_COMMON, "Search");
            }
        }

        private string _searchText;

        /// <summary>
        /// Search text for filtering Medical Insights
        /// When the text changes, we filter the loaded list
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Filtering runs on every assignment, even when SetProperty finds the text
                // unchanged.
                SetProperty(ref _searchText, value);
                OnFilterTextChanged();
            }
        }

        /// <summary>
        /// Called when filter text changes
        /// Applies the filter to the source collection
        /// </summary>
        void OnFilterTextChanged()
        {
            // Trimming means surrounding spaces do not count. For example, "  a " becomes "a",
            // which is too short, so the previous filter stays in place; "  ab " filters on "ab".
            // A null or all-space value becomes null or empty and restores the full list.
            string searchString = _searchText?.Trim();
            
            // Only filter if search string is empty or has at least 2 characters
            if (!string.IsNullOrEmpty(searchString) && searchString.Length < 2)
            {
                return;
            }
            
            FilterMedicalInsights(searchString);
        }

        public string PageTitle
        {
            get
            {
                // Uses the object's plural label from metadata, or an empty title when the object
                // has no description.
                DescribeObjectResult medicalInsightsDescribe = _metadataProvider.GetDescribeObjectResult(MMedicalInsight.sObjectName);
                if (medicalInsightsDescribe == null)
                {
                    return string.Empty;
                }
                return medicalInsightsDescribe.LabelPlural;
            }
        }

        private bool _newMedicalInsightEnabled;
        /// <summary>
        /// Read-only to bindings; UpdateButtonVisibility writes the backing field directly, without
        /// raising a change notification.
        /// </summary>
        public bool NewMedicalInsightEnabled
        {
            get
            {
                return _newMedicalInsightEnabled;
            }
        }

        private bool _viewMedicalInsightEnabled;
        public bool ViewMedicalInsightEnabled
        {
            get
            {
                return _viewMedicalInsightEnabled;
            }
            set
            {
                if (_viewMedicalInsightEnabled != value)
                {
                    _viewMedicalInsightEnabled = value;
                    RaisePropertyChanged("ViewMedicalInsightEnabled");
                }
            }
        }

        private bool _editMedicalInsightEnabled;
        public bool EditMedicalInsightEnabled
        {
            get
            {
                return _editMedicalInsightEnabled;
            }
            set
            {
                if (_editMedicalInsightEnabled != value)
                {
                    _editMedicalInsightEnabled = value;
                    RaisePropertyChanged("EditMedicalInsightEnabled");
                }
            }
        }

        private bool _openMedInsAccountEnabled;
        public bool OpenMedInsAccountEnabled
        {
            get
            {
                return _openMedInsAccountEnabled;
            }
            set
            {
                if (_openMedInsAccountEnabled != value)
                {
                    _openMedInsAccountEnabled = value;
                    RaisePropertyChanged("OpenMedInsAccountEnabled");
                }
            }
        }

        public VMMedicalInsightsConfigurableList() : base()
        {
            // Sets the initial flags; with nothing selected, only the create permission can enable
            // an action.
            UpdateButtonVisibility();
        }

        /// <summary>
        /// Create permission is checked whatever the selection. With a selection, View is always
        /// on. Open Account needs a non-empty account id that RepoAccounts reports as existing.
        /// Edit needs update permission and a status other than submitted__v; for example, a
        /// submitted record with update permission gets View on and Edit off. With no selection,
        /// these three are all off.
        /// </summary>
        private void UpdateButtonVisibility()
        {
            _newMedicalInsightEnabled = _metadataProvider.CanCreate(MMedicalInsight.sObjectName);

            if (SelectedMedicalInsight != null)
            {
                OpenMedInsAccountEnabled = !string.IsNullOrEmpty (SelectedMedicalInsight.account__v) &&
                    RepoAccounts.AccountExists(SelectedMedicalInsight.account__v);

                ViewMedicalInsightEnabled = true;

                bool isSubmitted = SelectedMedicalInsight.medical_insight_status__v == "submitted__v";
                EditMedicalInsightEnabled = _metadataProvider.CanUpdate(MMedicalInsight.sObjectName) && !isSubmitted;
            }
            else
            {
                OpenMedInsAccountEnabled = false;
                ViewMedicalInsightEnabled = false;
                EditMedicalInsightEnabled = false;
            }
        }

        internal override void Initialize()
        {
            // The page configuration for the default object type in Edit state determines the
            // control's PageFields, which are passed to the repository query.
            string defMedInsObTypeId = _metadataProvider.GetDefaultObjectTypeId(MMedicalInsight.sObjectName);
            DescribePageConfigBase config = DescribePageBuilder.CreatePageConfig(MMedicalInsight.sObjectName, defMedInsObTypeId, eObjectState.Edit);
            DescribeMedicalInsightsRelatedListControl control = new DescribeMedicalInsightsRelatedListControl(config);
            control.InitializeRelatedlistFromMetadata(null);
            List<MMedicalInsight> medicalInsights = RepoMedicalInsights.GetMedicalInsights(control.PageFields);

            // A null or empty result leaves both lists empty, and the count notification is raised
            // either way. Each record goes into both the displayed collection and the master copy
            // used by filtering.
            if (medicalInsights != null && medicalInsights.Count > 0)
            {
                foreach (MMedicalInsight medInsightItem in medicalInsights)
                {
                    SourceColl.Add(medInsightItem);
                    _allMedicalInsights.Add(medInsightItem);
                }
            }

            RaisePropertyChanged("MedicalInsightCount");
        }

        private RelayCommand<Button> _newMedicalInsightCommand;
        public RelayCommand<Button> NewMedicalInsightCommand
        {
            get
            {
                // Created on first use and reused afterwards.
                return _newMedicalInsightCommand ?? (_newMedicalInsightCommand = new RelayCommand<Button>(OnNewKeyMedicalInsightClicked));
            }
        }

        private void OnNewKeyMedicalInsightClicked(Button btn)
        {
            // Defaults for the new record: the object name, and today's date for date__v.
            Dictionary<string, Object> parentObjects = new Dictionary<string, object>();
            parentObjects.Add("SObjName", MMedicalInsight.sObjectName);
            parentObjects.Add("date__v", DateTime.Today.Date);

            // The flyout is built closed and anchored on the clicked button, then given to a
            // RecordTypeSelector along with the defaults and the default object type filter.
            TortenexFlyout flyout = new TortenexFlyout { IsOpen = false, PlacementTarget = btn };
            flyout.Content = new RecordTypeSelector(flyout, parentObjects, ObjectTypeFilter.Default);
        }

        private RelayCommand _viewMedicalInsightCommand;
        public RelayCommand ViewMedicalInsightCommand
        {
            get
            {
                return _viewMedicalInsightCommand ?? (_viewMedicalInsightCommand = new RelayCommand(OnViewMedicalInsightClicked));
            }
        }

        private void OnViewMedicalInsightClicked()
        {
            if (SelectedMedicalInsight == null)
            {
                return;
            }

            MMedicalInsight medInsToView = SelectedMedicalInsight;
            // Opens the selected record in Review state through a view model built by
            // IViewModelBuilder.
            _navigationService.Navigate(MMedicalInsight.sObjectName,
                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(medInsToView.id, MMedicalInsight.sObjectName, medInsToView.object_type__v, eObjectState.Review));
        }

        private RelayCommand _editMedicalInsightCommand;
        public RelayCommand EditMedicalInsightCommand
        {
            get
            {
                return _editMedicalInsightCommand ?? new RelayCommand(OnEditMedicalInsightClicked);
            }
        }

        private void OnEditMedicalInsightClicked()
        {
            if (SelectedMedicalInsight == null)
            {
                return;
            }
           
            MMedicalInsight medInsToView = SelectedMedicalInsight;
            // Same navigation as viewing, but in Edit state; this handler does not consult
            // EditMedicalInsightEnabled itself.
            _navigationService.Navigate(MMedicalInsight.sObjectName,
                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(medInsToView.id, MMedicalInsight.sObjectName, medInsToView.object_type__v, eObjectState.Edit));
        }

        private RelayCommand _openMedInsAccountCommand;
        public RelayCommand OpenMedInsAccountCommand
        {
            get
            {
                return _openMedInsAccountCommand ?? (_openMedInsAccountCommand = new RelayCommand(OnOpenMedInsAccountClicked));
            }
        }

        private void OnOpenMedInsAccountClicked()
        {
            if (SelectedMedicalInsight == null)
            {
                return;
            }

            // A missing selection or an empty account id ends the command without navigating; the
            // account opens in View state, with no object type passed.
            string accountId = SelectedMedicalInsight.account__v;
            if (string.IsNullOrEmpty(accountId))
            {
                return;
            }

            _navigationService.Navigate(MAccount.sObjectName,
                ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(accountId, MAccount.sObjectName, null, eObjectState.View));
        }

        private void FilterMedicalInsights(string searchString)
        {
            // Rebuilt from scratch on each call, so the shown order always follows the load order
            // in _allMedicalInsights.
            SourceColl.Clear();

            if (string.IsNullOrEmpty(searchString))
            {
                // When search text is cleared, show all medical insights
                foreach (MMedicalInsight medInsight in _allMedicalInsights)
                {
                    SourceColl.Add(medInsight);
                }
            }
            else
            {
                // Filter medical insights by account name, summary or description (case-insensitive)
                foreach (MMedicalInsight medInsight in _allMedicalInsights)
                {
                    // Get account name from References
                    SObject accountRef = null;
                    string accountName = string.Empty;

                    // The account name comes from the account__vr reference record when the
                    // insight carries one; otherwise only summary and description can match.
                    if (medInsight.References != null && medInsight.References.TryGetValue("account__vr", out accountRef))
                    {
                        accountName = accountRef.name__v;
                    }

                    // Check if account name, summary or description contains search string (case-insensitive)
                    if (!string.IsNullOrEmpty(accountName) && accountName.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        !string.IsNullOrEmpty(medInsight.summary__v) && medInsight.summary__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0 ||
                        !string.IsNullOrEmpty(medInsight.description__v) && medInsight.description__v.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // An insight is added when any one of the three fields contains the text,
                        // ignoring case. For example, "card" matches a summary of "Cardiology
                        // follow-up". Because && binds tighter than ||, each field's emptiness
                        // check pairs only with its own search.
                        SourceColl.Add(medInsight);
                    }
                }
            }

            // Notify UI that MedicalInsightCount has changed
            RaisePropertyChanged("MedicalInsightCount");
        }
    }
}
