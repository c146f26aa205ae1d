/*
 * Builds the suggestion items shown for one account. A caller sets Account, SuggestionsList and
 * SuggestionsCount, or calls InitVMBySuggestionId to set them from one looked-up suggestion, and
 * then InitData does the work. InitData groups the raw MSuggestion records by object type, wraps
 * each in a VMSuggestionBlock, and adds the blocks to the observable Suggestions collection as
 * VMSuggestionItem entries. Call objective types with several records become one grouped entry;
 * call and insight records become single entries. Sent emails are handled last and split into a
 * templated group and plain single entries. Along the way InitData adds each record's account
 * priority score into Score, which ScoreText formats and ShowScore decides whether to display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Utils;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMAccountSuggestions : TortenexObservableObject
    {
        /// <summary>
        /// InitData sets these per record-type group and reads them while building that group's
        /// blocks. They keep their last values across groups, so a type the switch does not match
        /// reuses whatever the previous group set.
        /// </summary>
        private bool _isGroup;
        private SuggestionRecordType _suggestionType;

        private IList<MSuggestion> _suggestionsList;
        public IList<MSuggestion> SuggestionsList
        {
            get { return _suggestionsList; }
            set
            {
                _suggestionsList = value;
                RaisePropertyChanged(nameof(SuggestionsList));
            }
        }

        /// <summary>
        /// InitData uses this only as a gate: it must be above zero even when SuggestionsList has
        /// items, so callers set both.
        /// </summary>
        private int _suggestionsCount;
        public int SuggestionsCount
        {
            get { return _suggestionsCount; }
            set
            {
                _suggestionsCount = value;
                RaisePropertyChanged(nameof(SuggestionsCount));
            } 
        }

        private MAccount _account;
        public MAccount Account
        {
            get { return _account; }
            set
            {
                _account = value;
                RaisePropertyChanged(nameof(Account));
            }
        }
        
        private ImageSource _accountTypeImgSource;
        public ImageSource AccountTypeImgSource
        {
            get { return _accountTypeImgSource; }
            set
            {
                _accountTypeImgSource = value;
                RaisePropertyChanged(nameof(AccountTypeImgSource));
            }
        }
        
        private RelayCommand _launchAccountDetailCommand;
        /// <summary>
        /// Created on first read and cached, so every binding gets the same command instance.
        /// </summary>
        public RelayCommand LaunchAccountDetailCommand
        {
            get
            {
                if (_launchAccountDetailCommand == null)
                {
                    _launchAccountDetailCommand = new RelayCommand(OnLaunchAccountDetail);
                }
                return _launchAccountDetailCommand;
            }
        }
        /// <summary>
        /// Does nothing when Account is null. Otherwise it asks the view model builder for a
        /// view-mode view model of the account record and navigates to the account__v page with it.
        /// Both services are resolved from the service locator on each run.
        /// </summary>
        private void OnLaunchAccountDetail()
        {
            if (Account != null)
            {
                var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
                var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                var viewModel = viewModelBuilder.CreateInstance(Account.id, "account__v", null, SeltaVo.Metadata.eObjectState.View);
                navigationService.Navigate("account__v", viewModel);
            }
        }

        private ObservableCollection<VMSuggestionItem> _suggestions = new ObservableCollection<VMSuggestionItem>();
        /// <summary>
        /// Each entry holds either one block, or a group passed as the second constructor argument
        /// with null as the first; InitData clears and refills it.
        /// </summary>
        public ObservableCollection<VMSuggestionItem> Suggestions
        {
            get { return _suggestions; }
            set
            {
                SetProperty(ref _suggestions, value, "Suggestions");
            }
        }

        /// <summary>
        /// Sum of account_priority_score__v over every record InitData processes, emails included;
        /// InitData only adds to it and never resets it.
        /// </summary>
        public long Score { get; set; }

        /// <summary>
        /// The score is passed as a string argument into the common catalog message.
        /// </summary>
        public string ScoreText => MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_SUGGESTION_ACCOUNT_SCORE, MessageCatalogConstants.MSG_CAT_COMMON, Score.ToString());

        public VMAccountSuggestions() { }

        /// <summary>
        /// Does nothing unless SuggestionsList is non-null and SuggestionsCount is positive.
        /// </summary>
        public void InitData()
        {
            if (SuggestionsList != null && SuggestionsCount > 0)
            {
                // With a descending sort on a bool, true comes first, so urgent records lead, then
                // higher priority score, then newer posted date. GroupBy keeps groups in the order
                // of their first element, so the group holding the top-ranked record comes first.
                // Example: an urgent call and a non-urgent insight give the call group before the
                // insight group.
                var suggestionsGroupedByRecordType = SuggestionsList.OrderByDescending(x => x.priority__v == "urgent__v").ThenByDescending(x => x.account_priority_score__v).ThenByDescending(x => x.posted_date__v).GroupBy(x => x.object_type__v);
                if (suggestionsGroupedByRecordType != null)
                {
                    Suggestions.Clear();
                    // Holds the email object type id so that emails are built after all other
                    // groups instead of inside the loop.
                    string sentEmailRecordType = null;

                    foreach (var suggestions in suggestionsGroupedByRecordType)
                    {
                        var recordsOrderList = suggestions.ToList().OrderByDescending(x => x.priority__v == "urgent__v").ThenByDescending(x => x.account_priority_score__v).ThenByDescending(x => x.posted_date__v).ToList();
                        if (recordsOrderList != null && recordsOrderList.Count > 0)
                        {
                            // The type is taken from the first record's References entry. If that
                            // entry is missing or is not an MObjectType, the switch is skipped and
                            // the previous flags stay in effect.
                            if (recordsOrderList[0].References != null && recordsOrderList[0].References.Keys.Contains("object_type__v") && recordsOrderList[0].References["object_type__v"] is MObjectType objectType)
                            {
                                var rType = objectType;
                                switch (rType.Api_Name__v)
                                {
                                    case "call__v":
                                        _suggestionType = SuggestionRecordType.Call;
                                        _isGroup = false;
                                        break;
                                    case "insight__v":
                                        _suggestionType = SuggestionRecordType.Insight;
                                        _isGroup = false;
                                        break;
                                    case "email__v":
                                        // This continue applies to the foreach, so the email group
                                        // adds nothing here and is built in the sent-email pass
                                        // below.
                                        sentEmailRecordType = objectType.id;
                                        continue;
                                    case "call_objective__v":
                                        _suggestionType = SuggestionRecordType.CallObjective;
                                        // Call objectives form a group only when there are at
                                        // least two; a lone objective becomes a single item.
                                        if (recordsOrderList.Count > 1)
                                        {
                                            _isGroup = true;
                                        }
                                        else
                                        {
                                            _isGroup = false;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }

                            var initialRecord = new ObservableCollection<VMSuggestionBlock>();
                            for (int suggestionIndex = 0; suggestionIndex < recordsOrderList.Count; suggestionIndex++)
                            {
                                var suggestion = recordsOrderList[suggestionIndex];
                                if (suggestion != null)
                                {
                                    var suggestionModel = suggestion;
                                    var suggestionToShow = new VMSuggestionBlock(suggestionModel, Account)
                                    {
                                        SuggestionType = _suggestionType,
                                        IsFromHomePage = IsFromHomePage,
                                    };

                                    // Grouped blocks are collected first with every position flag
                                    // false; the first and last flags are set once the whole group
                                    // is known.
                                    if (_isGroup)
                                    {
                                        suggestionToShow.IsSingleItem = false;
                                        suggestionToShow.IsFirstItem = false;
                                        suggestionToShow.IsLastItem = false;
                                        initialRecord.Add(suggestionToShow);
                                    }
                                    else
                                    {
                                        suggestionToShow.IsSingleItem = true;
                                        suggestionToShow.IsOnSuggestionDetail = IsOnSuggestionDetail;
                                        // Only the last record of this type is marked; for
                                        // example, with three insights only the third gets
                                        // IsLastItem true.
                                        if (suggestionIndex == recordsOrderList.Count - 1)
                                        {
                                            suggestionToShow.IsLastItem = true;
                                        }
                                        else
                                        {
                                            suggestionToShow.IsLastItem = false;
                                        }
                                        Suggestions.Add(new VMSuggestionItem(suggestionToShow));
                                    }
                                    Score = Score + suggestionModel.account_priority_score__v;
                                }
                            }
                            if (_isGroup)
                            {
                                // Copies the blocks into a new collection. The first block then
                                // carries the whole collection as GroupedSuggestionItems and
                                // IsFirstItem, while the last carries IsLastItem, and one entry
                                // holding the group is added.
                                initialRecord = new ObservableCollection<VMSuggestionBlock>(initialRecord);
                                initialRecord.First().GroupedSuggestionItems = initialRecord;
                                initialRecord.First().IsFirstItem = true;
                                initialRecord.Last().IsLastItem = true;
                                Suggestions.Add(new VMSuggestionItem(null, initialRecord));
                            }
                        }
                    }

                    //Sent emails are handled separately: emails with a template are grouped together, the others are shown as single items.
                    if (!string.IsNullOrEmpty(sentEmailRecordType))
                    {
                        // Filters the unsorted SuggestionsList, so email blocks start in input
                        // order, not in the urgent, score and date order used above.
                        var sentEmailRecordList = SuggestionsList.Where(x => x.object_type__v == sentEmailRecordType);
                        var suggestions = new List<VMSuggestionBlock>();
                        foreach (var email in sentEmailRecordList)
                        {
                            var suggestion = new VMSuggestionBlock(email, Account)
                            {
                                SuggestionType = SuggestionRecordType.Email,
                                IsFromHomePage = IsFromHomePage,
                                IsOnSuggestionDetail = IsOnSuggestionDetail
                            };
                            suggestions.Add(suggestion);
                            Score = Score + email.account_priority_score__v;
                        }
                        // Emails without a template id are shown one by one; those with one are
                        // treated as outreach and grouped.
                        var basicEmails = suggestions.Where(x => string.IsNullOrEmpty(x.EmailTemplateId)).ToList();
                        var outreachEmails = suggestions.Except(basicEmails).ToList();

                        var groupedEmails = new ObservableCollection<VMSuggestionBlock>();
                        foreach (var outreach in outreachEmails)
                        {
                            outreach.IsSingleItem = false;
                            outreach.IsFirstItem = false;
                            outreach.IsLastItem = false;
                            groupedEmails.Add(outreach);
                        }

                        if (groupedEmails.Count > 0)
                        {
                            // Outreach emails are ordered urgent first, then higher score, then
                            // oldest posted date first because ThenBy is ascending. Example: two
                            // non-urgent emails with equal scores posted on different days put the
                            // earlier one first.
                            groupedEmails = new ObservableCollection<VMSuggestionBlock>(groupedEmails.OrderByDescending(x => x.IsUrgent).ThenByDescending(x => x.SuggestionModel.account_priority_score__v).ThenBy(x => x.SuggestionModel.posted_date__v));
                            groupedEmails.First().GroupedSuggestionItems = groupedEmails;
                            groupedEmails.First().IsFirstItem = true;
                            groupedEmails.Last().IsLastItem = true;
                            Suggestions.Add(new VMSuggestionItem(null, groupedEmails));
                        }

                        // Plain emails come after the outreach group, and only the final one gets
                        // IsLastItem true.
                        foreach (var email in basicEmails)
                        {
                            email.IsSingleItem = true;
                            email.IsOnSuggestionDetail = IsOnSuggestionDetail;
                            email.IsLastItem = email == basicEmails.Last();
                            Suggestions.Add(new VMSuggestionItem(email));
                        }

                    }
                }
            }
        }

        private bool _isFromHomePage;
        public bool IsFromHomePage
        {
            get { return _isFromHomePage; }
            set
            {
                _isFromHomePage = value;
                RaisePropertyChanged(nameof(IsFromHomePage));
            }
        }

        public bool IsOnSuggestionDetail { get; set; }

        /// <summary>
        /// The score shows only on the home page, outside the suggestion detail view, and when the
        /// list allows it.
        /// </summary>
        public bool ShowScore => !IsOnSuggestionDetail && IsFromHomePage && ShowScoreFromSuggestionsList();
        private bool ShowScoreFromSuggestionsList()
        {
            bool showScore = false;
            // Needs the static VMSuggestionSection.IsDisplayScoreDefined flag to be true; after
            // that, one record with display_score__v set is enough to show the score.
            if (SuggestionsList != null && SuggestionsList.Count > 0 && VMSuggestionSection.IsDisplayScoreDefined)
            {
                showScore = SuggestionsList.Where(x => x.display_score__v).FirstOrDefault() != null;
            }
            return showScore;
        }

        #region Init From Logs

        /// <summary>
        /// Loads one suggestion for the detail page. If none is found, nothing changes. Otherwise
        /// it takes Account from the account__vr reference when present and sets
        /// IsOnSuggestionDetail before InitData so single blocks receive it. It then runs InitData
        /// on a one-item list.
        /// </summary>
        public async Task InitVMBySuggestionId(string suggestionID)
        {
            var suggestion = await RepoSuggestions.GetSuggestionForSuggestionDetailPage(suggestionID);
            if (suggestion != null)
            {
                if (suggestion.References != null && suggestion.References.ContainsKey("account__vr"))
                {
                    Account = suggestion.References["account__vr"] as MAccount;
                }
                IsOnSuggestionDetail = true;

                SuggestionsList = new List<MSuggestion> { suggestion };
                SuggestionsCount = 1;

                InitData();
            }
            
        }
        #endregion
    }
}
