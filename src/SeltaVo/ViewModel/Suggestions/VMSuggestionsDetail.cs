/*
 * Backs the detail page for a single suggestion. It loads the account suggestion for the given id,
 * then one stakeholder preference block for each updatable stakeholder preference record type that
 * has rows for that account. It keeps a reference to the owning section, which supplies
 * IsFromHomePage and is told to hide the detail when GoBack runs. Titles and priority labels are
 * read from metadata and the message catalog each time they are requested.
 */
using System.Text.Json.Serialization;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Model.Interfaces;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using Microsoft.UI.Xaml.Navigation;
using System.Linq;
using Tortenex.CrmDesktop.Common.Extensions;
using WinRT.Interop;
using Microsoft.UI.Text;
using SeltaVo.Repository;
using System.Collections.ObjectModel;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionsDetail : VMBase
    {
        private VMSuggestionSection _vmSuggestionSection;

        private VMAccountSuggestions _accountSuggestion;
        private double _stakeholderPreferencesListViewItemWidth = 300;

        private ObservableCollection<VMStakeHolderPreferences> _stakeholderPreferenceBlocks = new ObservableCollection<VMStakeHolderPreferences>();

        /// <summary>
        /// Sets only the object name and has no owning section, so IsFromHomePage is false.
        /// </summary>
        public VMSuggestionsDetail()
        {
            SObjectName = "suggestion__v";
        }

        public VMSuggestionsDetail(String suggestionId, VMSuggestionSection vmSection)
        {
            _vmSuggestionSection = vmSection;
            Init(suggestionId);
        }

        /// <summary>
        /// Runs from the constructor without being awaited, so the page can bind before the
        /// suggestion and blocks are filled. IsFromHomePage is copied only after the suggestion has
        /// loaded.
        /// </summary>
        private async void Init(String suggestionId)
        {
            AccountSuggestion = new VMAccountSuggestions();
            await AccountSuggestion.InitVMBySuggestionId(suggestionId);
            AccountSuggestion.IsFromHomePage = IsFromHomePage;
            var stakeholderPreferenceObjectTypes = MetadataProvider.GetObjectTypes("stakeholder_preference__v", Tortenex.CrmDesktop.Common.Interfaces.Core.ObjectTypeFilter.Updatable);
            if(stakeholderPreferenceObjectTypes != null)
            {
                // Blocks are added in label order, and a record type with no rows for this account
                // is skipped.
                foreach (var objectType in stakeholderPreferenceObjectTypes.OrderBy(x => x.Label))
                {
                    VMStakeHolderPreferences vmStakeHolders = new VMStakeHolderPreferences(AccountSuggestion.Account.id, objectType.Id);
                    if (vmStakeHolders.RowData.Count > 0)
                    {
                        StakeholderPreferenceBlocks.Add(vmStakeHolders);
                    }
                }
            }

        }

        public Double StakeholderPreferencesListViewItemWidth
        {
            get { return _stakeholderPreferencesListViewItemWidth; }
            set { SetProperty(ref _stakeholderPreferencesListViewItemWidth, value); }
        }


        /// <summary>
        /// False when there is no owning section.
        /// </summary>
        public bool IsFromHomePage => _vmSuggestionSection?.IsFromHomePage == true;

        public String BackBtnLabel
        {
            get
            {
                // Read from metadata on each get, and empty when the suggestion object has no
                // describe result.
                var describeSuggestionResult = MetadataProvider.GetDescribeObjectResult("suggestion__v");

                if (describeSuggestionResult == null)
                    return string.Empty;

                return describeSuggestionResult.LabelPlural;
            }

        }

        /// <summary>
        /// A new command is created on each read; running it only hides the detail on the owning
        /// section.
        /// </summary>
        public CommunityToolkit.Mvvm.Input.RelayCommand GoBack => new CommunityToolkit.Mvvm.Input.RelayCommand(() => 
                                                                                                {
                                                                                                    _vmSuggestionSection.ShowSuggestionDetail = false;
                                                                                                }
                                                                                            );

        public VMAccountSuggestions AccountSuggestion
        {
            get { return _accountSuggestion; }
            set
            {
                _accountSuggestion = value;
                RaisePropertyChanged("AccountSuggestion");
            }
        }

       

        public ObservableCollection<VMStakeHolderPreferences> StakeholderPreferenceBlocks
        {
            get { return _stakeholderPreferenceBlocks; }
            set
            {
                _stakeholderPreferenceBlocks = value;
                RaisePropertyChanged("StakeholderPreferenceBlocks");
            }
        }

        /// <summary>
        /// Localized labels, with English fallbacks when the catalog has no entry.
        /// </summary>
        public string NormalText => MessageManager.getMessageCatalogWithDefault("SUGGESTION_NORMAL", MessageCatalogConstants.MSG_CAT_COMMON, "Normal");
        public string UrgentText => MessageManager.getMessageCatalogWithDefault("SUGGESTION_URGENT", MessageCatalogConstants.MSG_CAT_COMMON, "Urgent");

        /// <summary>
        /// Gives the same plural label as BackBtnLabel, and is also empty when there is no describe
        /// result.
        /// </summary>
        public string PageTitle
        {
            get {
                var pageTitle = string.Empty;
                var describeObject = MetadataProvider.GetDescribeObjectResult("suggestion__v");
                if(describeObject != null)
                {
                    pageTitle = describeObject.LabelPlural; 
                }
                return pageTitle;
            }

        }

    }
}
