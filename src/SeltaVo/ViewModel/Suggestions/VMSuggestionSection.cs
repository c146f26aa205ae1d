/*
 * Loads and holds the suggestions shown in one panel, grouped by account, for the home page or for
 * one of the account overview panels. The constructor records the record type, account and page
 * type, subscribes to refresh, launch and busy messages, and starts Init. Init reads feedback
 * metadata into shared static flags before the first load. GetSuggestionsData picks the repository
 * call by page type, groups the results per account and sorts them, and refresh messages run it
 * again. Launch messages open a detail view model that points back here, and Cleanup must be
 * called to drop the three subscriptions.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using SeltaVo;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.View.Suggestions;
using SeltaVo.ViewModel;
using Windows.Foundation;
using Windows.UI;
using Microsoft.UI.Xaml;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Extensions;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionSection : TortenexObservableObject
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        private String _recordTypeId;
        private String _accountId;
        private SuggestionPageType _pageType;

        private bool _showSuggestionDetail;

        public bool ShowSuggestionDetail
        {
            get { return _showSuggestionDetail; }
            set { SetProperty(ref _showSuggestionDetail, value); }
        }

        /// <summary>
        /// These are static, so every section shares them. Each Init overwrites them from metadata,
        /// and a flag whose record type is absent keeps its previous value.
        /// </summary>
        public static bool IsDismissDefined { get; private set; }
        public static bool IsMarkAsCompleteDefined { get; private set; }
        public static bool IsActivityExecutionDefined { get; private set; }
        public static bool IsDisplayScoreDefined { get; private set; }


        private ObservableCollection<VMAccountSuggestions> _accountSuggestionItems;

        public ObservableCollection<VMAccountSuggestions> AccountSuggestionItems
        {
            get { return _accountSuggestionItems; }
            set
            {
                _accountSuggestionItems = value;
                RaisePropertyChanged("AccountSuggestionItems");
            }
        }

        private bool _isFromHomePage;

        public bool IsFromHomePage
        {
            get { return _isFromHomePage; }
            set { SetProperty(ref _isFromHomePage, value); }
        }

        /// <summary>
        /// Only the home page turns this on while loading, but every load turns it off; busy
        /// messages from the detail can also set it.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        private VMSuggestionsDetail _suggestionDetail;

        public VMSuggestionsDetail SuggestionDetail
        {
            get { return _suggestionDetail; }
            set { SetProperty(ref _suggestionDetail, value); }
        }

        public static bool IsSuggestionListViewScrolling { get; internal set; }

        private async void OnRefreshSuggestionMessage(SuggestionPageType type)
        {
            // Any failure during the reload is swallowed inside this handler.
            try
            {
                // Filters refreshes by page. Homepage messages reach only the home section,
                // account overview messages reach only non-home sections, and detail messages
                // reach every section and also close any open detail.
                if ((type == SuggestionPageType.Homepage && _isFromHomePage) ||
                    ((type == SuggestionPageType.AccountOverviewSuggestionPanel || type == SuggestionPageType.AccountOverviewInsightPanel) && !_isFromHomePage) ||
                    (type == SuggestionPageType.SuggestionDetail))
                {
                    if (type == SuggestionPageType.SuggestionDetail)
                    {
                        ShowSuggestionDetail = false;
                    }
                    await GetSuggestionsData();
                }
            }
            catch
            { }
        }

        public VMSuggestionSection()
        {

        }

        public VMSuggestionSection(String recordTypeId, String accountId, SuggestionPageType pagetype)
        {
            _recordTypeId = recordTypeId;
            _accountId = accountId;
            _pageType = pagetype;
            // Homepage is the only page type treated as the home page; every other type loads by
            // account id.
            if (pagetype == SuggestionPageType.Homepage)
            {
                _isFromHomePage = true;
            }
            else
            {
                _isFromHomePage = false;
            }

            // Registered with this section as the owner; the same three handlers are unregistered
            // in Cleanup, and stay registered until it runs.
            AppMessage.RefreshSuggestionsMessage.Register(this, OnRefreshSuggestionMessage);
            AppMessage.LaunchSuggestionMessage.Register(this, OnLaunchSuggestionMessage);
            AppMessage.SuggestionDetailSetBusyMessage.Register(this, OnSuggestionDetailSetBusy);

            Init();

        }

        public override void Cleanup()
        {
            base.Cleanup();
            AppMessage.RefreshSuggestionsMessage.UnRegister(this, OnRefreshSuggestionMessage);
            AppMessage.LaunchSuggestionMessage.UnRegister(this, OnLaunchSuggestionMessage);
            AppMessage.SuggestionDetailSetBusyMessage.UnRegister(this, OnSuggestionDetailSetBusy);
        }

        private void OnSuggestionDetailSetBusy(bool isBusy)
        {
            try
            {
                IsBusy = isBusy;
            }catch { }
        }

        private void OnLaunchSuggestionMessage(LauchSuggestionInfo info)
        {
            try
            {
                // Each section reacts only to launches aimed at its own page type, so several open
                // panels do not all open the detail.
                if (info.SuggestionPageType != _pageType)
                {
                    return;
                }

                // The detail receives this section so its back command can hide the detail again
                // and it can read IsFromHomePage.
                SuggestionDetail = new VMSuggestionsDetail(info.SuggestionId, this);
                ShowSuggestionDetail = true;
            }
            catch { }
        }

        private async void Init()
        {
            try
            {
                var suggestionFeedbackDescribeObject = _metadataProvider.GetDescribeObjectResult("suggestion_feedback__v");

                // Flags are read only when the feedback object can be created and has at least one
                // record type.
                if (suggestionFeedbackDescribeObject != null &&
                    suggestionFeedbackDescribeObject.Creatable &&
                    suggestionFeedbackDescribeObject.ObjectTypes != null &&
                    suggestionFeedbackDescribeObject.ObjectTypes.Count() > 0)
                {
                    foreach (var objectType in suggestionFeedbackDescribeObject.ObjectTypes)
                    {
                        // Each record type is matched by developer name, and the flag takes that
                        // type's availability, so a type that is defined but unavailable still
                        // gives false.
                        var recordTypeDeveloperName = RepoSuggestions.GetRecordTypeDeveloperNameByRecordTypeID(objectType.Id);

                        switch (recordTypeDeveloperName)
                        {
                            case "activity_execution__v":
                                IsActivityExecutionDefined = objectType.Available;                            
                                break;
                            case "dismiss__v":
                                IsDismissDefined = objectType.Available;                            
                                break;
                            case "mark_as_complete__v":
                                IsMarkAsCompleteDefined = objectType.Available;
                                continue;
                        }

                   

                    }
                }

                // Score display counts as defined whenever the field lookup returns anything.
                IsDisplayScoreDefined = _metadataProvider.GetObjectField("display_score__v", "suggestion__v", true) != null;

                // Loading waits until the flags are set, and an exception from either step is
                // swallowed.
                await GetSuggestionsData();
            }
            catch
            { }
        }

        private async Task GetSuggestionsData()
        {
            if (_isFromHomePage)
            {
                IsBusy = true;
            }

            IList<MSuggestion> SuggestionDataList = null;
            // Without a model type for suggestion__v no query is made and the current list is left
            // as it is.
            if (SObjectBuilder.GetModelType("suggestion__v") == null)
                return;

            // The home page needs a record type id; account pages need an account id and one of
            // the two account page types. Any other combination leaves the list null, which clears
            // the display below.
            if (!String.IsNullOrEmpty(_recordTypeId) && _isFromHomePage == true)
            {
                SuggestionDataList = await RepoSuggestions.GetSuggestionsForHomePageRightPanel(_recordTypeId);

            }
            else if (_isFromHomePage == false && !String.IsNullOrEmpty(_accountId))
            {
                if (_pageType == SuggestionPageType.AccountOverviewSuggestionPanel)
                {
                    SuggestionDataList = await RepoSuggestions.GetSuggestionsForAccountOverviewPageSuggestionPanel(_accountId);
                }
                else if (_pageType == SuggestionPageType.AccountOverviewInsightPanel)
                {
                    SuggestionDataList = await RepoSuggestions.GetSuggestionsForAccountOverviewPageInsightPanel(_accountId);
                }
            }

           
            // Clearing the old collection first empties any view still bound to it before the
            // property is replaced.
            if(AccountSuggestionItems != null && AccountSuggestionItems.Count > 0)
            {
                AccountSuggestionItems.Clear();
            }

            if (SuggestionDataList != null && SuggestionDataList.Count > 0)
            {
                var group = SuggestionDataList.GroupBy(s => s.account__v);

                if (group != null)
                {
                    var grp = new ObservableCollection<VMAccountSuggestions>();

                    foreach (var item in group)
                    {
                        var vmAccSuggestion = new VMAccountSuggestions();

                        vmAccSuggestion.SuggestionsList = item.ToList();
                        vmAccSuggestion.SuggestionsCount = item.Count();
                        vmAccSuggestion.IsFromHomePage = _isFromHomePage;
                        // The account comes from the first suggestion's references, since every
                        // suggestion in the group shares the same account__v key.
                        vmAccSuggestion.Account = ((vmAccSuggestion.SuggestionsList[0].References)["account__vr"] as MAccount);
                        vmAccSuggestion.InitData();
                        grp.Add(vmAccSuggestion);
                    }

                    // Accounts are ordered by Score from highest to lowest, and ties are broken by
                    // formatted name.
                    AccountSuggestionItems = new ObservableCollection<VMAccountSuggestions>
                                    (grp.OrderByDescending(x => x.Score)
                                    .ThenBy(x => x.Account.formatted_name__v)
                                    .ToList());
                }
            }
            else
            {
                // An empty result sets null rather than an empty collection, so bindings must
                // handle null.
                AccountSuggestionItems = null;
            }

            IsBusy = false;
        }
    }
}
