/*
 * Represents one suggestion card and carries out what it offers. The constructor sorts the
 * suggestion's child tags into visible tags and email-fragment tags. Getters supply icons,
 * brushes, reason layout and a "posted" date text. Action, mark-complete and dismiss commands
 * first check metadata permissions. They then confirm with the user and write call objectives,
 * planned calls, email items, surveys or suggestion feedback records. Writes run with auto-sync
 * merging turned off, and merging is restored from the current navigation afterwards. An optional
 * smart-link callback is given the success or failure of each finished flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.Utils;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.Utils.JavaScriptHandler;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.Suggestions;
using SeltaVo.View.Converter;
using SeltaVo.View.MySchedule;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Email;
using static SeltaVo.ViewModel.Email.SuggestionsSendEmail;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.MySchedule;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using FieldDefn = Metadata.SeltaVo.Metadata.VaultObject.Field;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMSuggestionBlock : TortenexObservableObject
    {
        /// <summary>
        /// Resolved once for each instance from the service locator. Every permission check
        /// (Creatable or Queryable on a describe result), object type lookup and field label in
        /// this class goes through it. A missing describe result is treated as "not allowed"
        /// throughout.
        /// </summary>
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        /// <summary>
        /// Set only by the constructors that take an account; the parameterless constructor leaves
        /// it null. ScheduleCall reads its id and SendEmail hands it to SuggestionsSendEmail.
        /// </summary>
        private MAccount _account;

        /// <summary>
        /// Created by DismissSuggestion when at least one feedback question field is editable. It
        /// is kept here so that HidePopup can close it after Save or Cancel.
        /// </summary>
        private SuggestionDismissQuestions _suggestionDismissQuestions;
        /// <summary>
        /// Null unless the three-argument constructor supplied it. RunSuggestionCallback invokes it
        /// at each point where an action, dismissal or completion finishes.
        /// </summary>
        private Action<SmartLinkCallbackResult> _smartLinkSuggestionCallback;
        /// <summary>
        /// Built next to DismissQuestions for each dismissal popup, keyed "Q1" to "Q4" by question
        /// number, and passed to CreateSuggestionFeedbackRecord when Save is pressed.
        /// </summary>
        private Dictionary<string, SuggestionFeedback> _dismissQuestionAnswers;

        private MSuggestion _suggestionModel;
        /// <summary>
        /// Raises change notification only for itself. Getters that derive from the model, such as
        /// IsUrgent, SugguestionName and PostDaysText, are not re-announced when the model is
        /// replaced.
        /// </summary>
        public MSuggestion SuggestionModel
        {
            get 
            { 
                return _suggestionModel; 
            }
            set
            {
                this._suggestionModel = value;
                this.RaisePropertyChanged(nameof(SuggestionModel));
            }
        }

        /// <summary>
        /// Leaves SuggestionModel null. Most getters dereference the model, so SuggestionModel must
        /// be set before this instance is bound or used.
        /// </summary>
        public VMSuggestionBlock()
        {

        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="suggestion"></param>
        /// <param name="account"></param>
        public VMSuggestionBlock(MSuggestion suggestion, MAccount account)
        {
            // The model is stored first because the tag sorting below and every getter read it.
            this.SuggestionModel = suggestion;
            _account = account;

            // Only the "suggestion_tags__vr" child list is used. If it is absent or empty, Tags
            // and _emailFragmentTags both stay null, and their consumers check for null before
            // use.
            if (suggestion.Children != null
                && suggestion.Children.Count > 0
                && suggestion.Children.Keys.Contains("suggestion_tags__vr"))
            {
                // get children suggestion tags
                List<SObject> tags = suggestion.Children["suggestion_tags__vr"];

                if (tags != null
                    && tags.Count > 0)
                {
                    this.Tags = new ObservableCollection<VMSuggestionTag>();
                    this._emailFragmentTags = new List<VMSuggestionTag>();

                    foreach (var tag in tags)
                    {
                        // Each child is cast with "as", so a child that is not an MSuggestionTag
                        // reaches the VMSuggestionTag constructor as null.
                        VMSuggestionTag suggestionTag = new VMSuggestionTag(tag as MSuggestionTag);

                        // Email-fragment tags are kept out of the visible Tags list. They are read
                        // only by PopulateSentEmailFromSugesstion when the email item is built.
                        if(suggestionTag.SuggestionTagType == SuggestionTagRecordType.EmailFragement)
                        {
                            this._emailFragmentTags.Add(suggestionTag);
                        }
                        else
                        {
                            this.Tags.Add(suggestionTag);
                        }
                    }

                    // Replaces Tags with a sorted copy through the setter, so bindings receive the
                    // new collection. Tags are ordered by their object type label from metadata,
                    // descending, and then by TagText, ascending. For example, tags labelled "B"
                    // come before those labelled "A", and two tags labelled "B" are ordered
                    // alphabetically by text.
                    this.Tags = new ObservableCollection<VMSuggestionTag>(this.Tags.OrderByDescending(x => _metadataProvider.GetObjectTypeLabelById(x.SuggestionTagModel.object_type__v, "suggestion_tag__v")).
                        ThenBy(x => x.TagText).ToList());
                }
            }
        }

        /// <summary>
        /// The chained constructor runs first, so tags are already built when the callback is
        /// stored.
        /// </summary>
        public VMSuggestionBlock(MSuggestion suggestion, MAccount account, Action<SmartLinkCallbackResult> smartLinkSuggestionCallback)
            :this(suggestion, account)
        {
            this._smartLinkSuggestionCallback = smartLinkSuggestionCallback;
        }

        /// <summary>
        /// A plain auto-property with no change notification. It affects the launch page type,
        /// ShowSuggestionDetaillAccess, ReasonMaxLines, ShowReasonField and Refresh, so it must be
        /// set before binding.
        /// </summary>
        public bool IsOnSuggestionDetail { get; set; }

        private SuggestionRecordType _suggestionType;

        public SuggestionRecordType SuggestionType
        {
            get
            {
                return this._suggestionType;
            }
            set
            {
                // IsInsight is a plain auto-property, so this setter derives it here and raises
                // both property names itself to keep bindings in step.
                this._suggestionType = value;

                if(this._suggestionType == SuggestionRecordType.Insight)
                {
                    this.IsInsight = true;
                }
                else
                {
                    this.IsInsight = false;
                }

                this.RaisePropertyChanged("SuggestionType");
                this.RaisePropertyChanged("IsInsight");
            }
        }

        /// <summary>
        /// Holds the child blocks when several suggestions are shown as one card. SendEmail
        /// iterates it whenever IsSingleItem is false. CreateCallObjectives treats it as a group
        /// only when it holds more than one item.
        /// </summary>
        private ObservableCollection<VMSuggestionBlock> _groupedSuggestionItems;

        /// <summary>
        /// Grouped suggestion items becuase of tagging
        /// </summary>
        public ObservableCollection<VMSuggestionBlock> GroupedSuggestionItems
        {
            get
            {
                return this._groupedSuggestionItems;
            }
            set
            {
                this._groupedSuggestionItems = value;
                this.RaisePropertyChanged("GroupedSuggestionItems");
            }
        }

        public bool IsUrgent
        {
            get
            {
                // An exact string match; any other priority value, or null, counts as not urgent.
                // This choice drives both SuggestionIconSource and ActionBorderBrush.
                return this.SuggestionModel.priority__v == "urgent__v";
            }
        }

        public SvgImageSource SuggestionIconSource
        {
            get
            {
                if (this.IsUrgent)
                {
                    return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-suggestion-panel-alert.svg");
                }
                else
                {
                    return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-icon-suggestion-panel-normal.svg");
                }
            }
        }

        /// <summary>
        /// Filled by ScheduleCall after the planned call is created. This instance is then passed
        /// to MyScheduleView.OpenMySchedule.
        /// </summary>
        public string CallIdToLaunchOnScheduler { set; get; }

        public string SugguestionName
        {
            get
            {
                return this.SuggestionModel.title__v;
            }
        }

        /// <summary>
        /// The command is created on first read and reused afterwards. The other command properties
        /// in this class follow the same pattern.
        /// </summary>
        private RelayCommand _launchSuggestionDetailCommand;
        public RelayCommand LaunchSuggestionDetailCommand
        {
            get
            {
                if (_launchSuggestionDetailCommand == null)
                {
                    _launchSuggestionDetailCommand = new RelayCommand(OnLaunchSuggestionDetail);
                }
                return _launchSuggestionDetailCommand;
            }
        }

        private void OnLaunchSuggestionDetail()
        {
            // Taps that arrive while the shared suggestion list is scrolling are ignored. The
            // action, mark-complete and dismiss handlers use the same check.
            if (VMSuggestionSection.IsSuggestionListViewScrolling)
            {
                return;
            }

            // Navigation happens only when suggestion__v is queryable and this card is not already
            // on the detail page. Otherwise the tap does nothing.
            if (this.ShowSuggestionDetaillAccess)
            {
                LauchSuggestionInfo suggestionInfo = new LauchSuggestionInfo();
                suggestionInfo.SuggestionId = this.SuggestionModel.id;

                // The page type is chosen by precedence: detail, then home page, then record type.
                // For example, an Insight card on the home page gets HomeToDetail, because
                // IsFromHomePage is checked before SuggestionType.
                if(IsOnSuggestionDetail)
                {
                    suggestionInfo.SuggestionPageType = SuggestionPageType.DetailToDetail;
                }
                else
                {
                    if(IsFromHomePage)
                    {
                        suggestionInfo.SuggestionPageType = SuggestionPageType.HomeToDetail;
                    }
                    else
                    {
                        if(this.SuggestionType == SuggestionRecordType.Insight)
                        {
                            suggestionInfo.SuggestionPageType = SuggestionPageType.InsightToDetail;
                        }
                        else
                        {
                            suggestionInfo.SuggestionPageType = SuggestionPageType.ListToDetail;
                        }
                    }
                }

                LaunchSuggestionMessage.Send(suggestionInfo);
            }
        }

        /// <summary>
        /// Re-reads the suggestion__v describe result on every get and returns false when it is
        /// missing.
        /// </summary>
        public bool IsDetailAccessible
        {
            get
            {
                bool accessible = false;
                DescribeObjectResult currentObj = this._metadataProvider.GetDescribeObjectResult("suggestion__v");

                if (currentObj != null)
                {
                    accessible = currentObj.Queryable;
                }
                return accessible;
            }
        }

        public bool ShowSuggestionDetaillAccess
        {
            get
            {
                return this.IsDetailAccessible && !IsOnSuggestionDetail;
            }
        }

        public SvgImageSource ActionImageSource
        {
            get 
            {
                // Only CallObjective, Call and Email have an icon. Insight and any other type
                // return null, so no action image is shown.
                switch (SuggestionType)
                {
                    case SuggestionRecordType.CallObjective:
                        return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-record-call.svg");

                    case SuggestionRecordType.Call:
                        return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm_win_icon_suggestion_panel_calendar.svg");

                    case SuggestionRecordType.Email:
                        return SvgImageSourceCache.GetSvgImageSource("ms-appx:///CRMDesktopResources/Assets/crm-win-glyph-send-email.svg");
                }

                return null;
            }
        }

        public SolidColorBrush ActionBorderBrush
        {
            get
            {
                if (this.IsUrgent)
                {
                    // Both brushes are looked up in the application resources with "as", so a
                    // missing key or a resource of another type gives null.
                    return Application.Current.Resources["SugguestionUrgentBorderBrush"] as SolidColorBrush;
                }
                else
                {
                    return Application.Current.Resources["ColorX"] as SolidColorBrush;
                }
            }
        }

        private RelayCommand<Button> _actionButtionClickedCommand;
        /// <summary>
        /// The button that was tapped becomes the anchor for the confirmation and error dialogs
        /// opened by ExecuteAction.
        /// </summary>
        public RelayCommand<Button> ActionButtonClickedCommand
        {
            get
            {
                if (_actionButtionClickedCommand == null)
                {
                    _actionButtionClickedCommand = new RelayCommand<Button>(OnActionButtonClicked);
                }
                return _actionButtionClickedCommand;
            }
        }

        private bool _isFromHomePage;
        public bool IsFromHomePage
        {
            get 
            {
                return this._isFromHomePage;
            }
            set 
            {
                this._isFromHomePage = value;
                this.RaisePropertyChanged("IsFromHomePage");
            }
        }

        private string _emailTemplateId = null;
        public string EmailTemplateId
        {
            get
            {
                // The backing field is null until the first read. After that, string.Empty means
                // "looked up, none found", so the template search runs at most once for each
                // instance.
                if (_emailTemplateId != null)
                {
                    return _emailTemplateId;
                }
                _emailTemplateId = string.Empty;
                if (SuggestionModel.email_template__v)
                {
                    // A template matches only when both its vault instance and its document id
                    // equal the suggestion's values. The list comes from the static cache that
                    // every block shares.
                    EmailTemplateSummary template = GetEmailTemplates().FirstOrDefault(x =>
                        x.ValutInstance == SuggestionModel.email_template_vault_id__v &&
                        x.VaultDocumentID == SuggestionModel.email_template_id__v);
                    if (template != null)
                    {
                        _emailTemplateId = template.TemplateId;
                    }
                }

                return _emailTemplateId;
            }
        }

        private void OnActionButtonClicked(Button sender)
        {
            if (VMSuggestionSection.IsSuggestionListViewScrolling)
            {
                return;
            }

            // Scrolling taps are filtered here. ExecuteAction itself is public, so callers that
            // invoke it directly skip the scroll check.
            ExecuteAction(sender);
        }

        public void ExecuteAction(FrameworkElement sender)
        {
            // Every action first needs suggestion_feedback__v to be creatable. Without that, an
            // error is shown and the callback reports false before any action-specific check runs.
            bool creatable = false;
            DescribeObjectResult currentObj = this._metadataProvider.GetDescribeObjectResult("suggestion_feedback__v");

            if (currentObj != null)
            {
                creatable = currentObj.Creatable;
            }

            if (!creatable)
            {
                this.DisplayNoPermissionErrorMessage(sender, this.SuggestionType);
                this.RunSuggestionCallback(false);
            }
            else
            {
                switch(this.SuggestionType)
                {
                    // Insight has no action. No dialog is shown and the callback is not invoked.
                    case SuggestionRecordType.Insight:
                        break;
                    case SuggestionRecordType.CallObjective:
                        this.CreateCallObjectives(sender);
                        break;
                    case SuggestionRecordType.Call:
                        this.ScheduleCall(sender);
                        break;
                    case SuggestionRecordType.Email:
                        this.SendEmail(sender);
                        break;
                }
            }
        }

        private void SendEmail(FrameworkElement sender)
        {
            // Sending requires a creatable sent_email__v. If it is not creatable, the Email
            // no-permission message is shown instead.
            bool allowSavingSentEmail = false;
            DescribeObjectResult sentEmailDescribe = _metadataProvider.GetDescribeObjectResult("sent_email__v");

            if (sentEmailDescribe != null)
            {
                allowSavingSentEmail = sentEmailDescribe.Creatable;
            }

            if(allowSavingSentEmail)
            {
                List<SuggestionsEmailItem> items = new List<SuggestionsEmailItem>();

                // A single card yields one email item. A grouped card yields one item for each
                // child block, so GroupedSuggestionItems must be non-null whenever IsSingleItem is
                // false.
                if(this.IsSingleItem)
                {
                    items.Add(this.PopulateSentEmailFromSugesstion(this));
                }
                else
                {
                    foreach(var suggestionBlock in this.GroupedSuggestionItems)
                    {
                        items.Add(this.PopulateSentEmailFromSugesstion(suggestionBlock));
                    }
                }

                SuggestionsSendEmail suggSendEmail = new SuggestionsSendEmail(_account, items);
                suggSendEmail.ToApprovedEmailPage();
                // Success is reported as soon as the approved email page is opened, not when an
                // email is actually sent.
                this.RunSuggestionCallback(true);
            }
            else
            {
                this.DisplayNoPermissionErrorMessage(sender, SuggestionRecordType.Email);
                this.RunSuggestionCallback(false);
            }
        }

        #region email methods

        /// <summary>
        /// A static cache shared by every block. It is filled by the first GetEmailTemplates call
        /// and reset by Clear.
        /// </summary>
        private static List<EmailTemplateSummary> _Templates;
        
        private List<EmailTemplateSummary> GetEmailTemplates()
        {
            if (_Templates != null) { return _Templates; }
            _Templates = ApprovedEmailUtils.GetAllEmailTemplates(new ApprovedEmailEntryModule(ApprovedEmailEntryPoint.Suggestions, null, null, true));
            return _Templates;
        }

        /// <summary>
        /// Clearing the cache makes the next template lookup reload all templates. EmailTemplateId
        /// values already computed on existing blocks are kept.
        /// </summary>
        public static void Clear()
        {
            _Templates = null;
        }

        /// <summary>
        /// Builds one email item from a block: the suggestion id, the template and ordered
        /// fragments when a matching template exists, and product keys from the block's Product
        /// tags.
        /// </summary>
        private SuggestionsEmailItem PopulateSentEmailFromSugesstion(VMSuggestionBlock block)
        {
            SuggestionsEmailItem emailItem = new SuggestionsEmailItem();
            emailItem.SuggestionId = block.SuggestionModel.id;

            // Fragments are attached only together with a template. A block without a matching
            // template contributes just its id and products.
            if (!String.IsNullOrEmpty(block.EmailTemplateId))
            {
                emailItem.Template = block.EmailTemplateId;

                if (block.EmailFragmentTags != null
                    && block.EmailFragmentTags.Count > 0)
                {
                    // Fragments are sorted by their numeric order field. A missing or non-numeric
                    // order becomes 9999, which places it after normal values, and ties are broken
                    // by name__v. For example, orders "2", "10" and "" sort as 2, 10, then the
                    // blank one. A plain string sort would have put "10" before "2".
                    IEnumerable<string> fragments = block.EmailFragmentTags.Where(x => x.SuggestionTagType == SuggestionTagRecordType.EmailFragement)
                        .OrderBy(
                            x =>
                            {
                                int order;
                                if (int.TryParse(x.SuggestionTagModel.email_fragment_order__v, out order))
                                {
                                    return order;
                                }

                                return 9999;
                            })
                        .ThenBy(x => x.SuggestionTagModel.name__v)
                        .Select(x => x.SuggestionTagModel.email_fragment__v);

                    emailItem.Fragments.AddRange(fragments);
                }
            }
            
            if (block.Tags != null
                && block.Tags.Count > 0)
            {
                // Only Product tags contribute product keys; other visible tag types are ignored
                // here.
                IEnumerable<VMSuggestionTag> tags = block.Tags.Where(x => x.SuggestionTagType == SuggestionTagRecordType.Product);

                foreach (var tag in tags)
                {
                    string productKey = string.Empty;
                    // The key is the product id alone, or the detail group and the product joined
                    // with MProduct.KeySeparator. For example, group "G" with product "P" gives
                    // "G", the separator, then "P". A key that comes out empty is skipped below.
                    if (string.IsNullOrEmpty(tag.SuggestionTagModel.detail_group__v))
                    {
                        productKey = tag.SuggestionTagModel.product__v;
                    }
                    else
                    {
                        productKey = tag.SuggestionTagModel.detail_group__v + MProduct.KeySeparator + tag.SuggestionTagModel.product__v;
                    }

                    if (!string.IsNullOrEmpty(productKey))
                    {
                        emailItem.Products.Add(productKey);
                    }
                }
            }

            return emailItem;
        }

        #endregion

        /// <summary>
        /// Requires a creatable call_objective__v. The user then confirms, and Yes creates the
        /// objectives; No reports false through the callback.
        /// </summary>
        private void CreateCallObjectives(FrameworkElement sender)
        {            
            bool allowSavingCallObjective = false;
            DescribeObjectResult callObjectiveDescribe = _metadataProvider.GetDescribeObjectResult("call_objective__v");

            if (callObjectiveDescribe != null)
            {
                allowSavingCallObjective = callObjectiveDescribe.Creatable;
            }

            if (allowSavingCallObjective)
            {
                string message = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_SUGGESTION_CONFIRM_CALL_OBJECTIVE_COMPLETE,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "Are you sure you want to create Call Objective/s?");

                // The Yes handler runs later, when the dialog button is clicked. It captures
                // sender so that the result message is anchored to the same element.
                TortenexWarningYesNo objectiveMessage = new TortenexWarningYesNo(message,
                    new RoutedEventHandler((obj, args) => {
                        // create call objective            
                        if (this.GroupedSuggestionItems != null && this.GroupedSuggestionItems.Count > 1)
                        {
                            // Grouped suggestions - create all call objectives, display results
                            int countSuccess = 0;
                            int countFail = 0;
                            // Each grouped item is created independently, so one failure does not
                            // stop the others; each outcome is counted as a success or a failure.
                            foreach (var suggestionBlock in this.GroupedSuggestionItems)
                            {
                                bool objCreated = this.CreateCallObjective(suggestionBlock.SuggestionModel, sender);
                                if (objCreated)
                                {
                                    countSuccess++;
                                }
                                else
                                {
                                    countFail++;
                                }
                            }

                            if (countSuccess + countFail == this.GroupedSuggestionItems.Count)
                            {
                                // The combined counts go into a single result message rather than
                                // one message for each item.
                                ConfirmCallObjectiveMessage(sender, countSuccess, countFail);
                            }
                        }
                        else
                        {
                            // Single suggestion - create objective, display result
                            bool objCreated = this.CreateCallObjective(this.SuggestionModel, sender);
                            // A single suggestion is reported as 1 success or 1 failure so that it
                            // uses the same message path as a group.
                            if (objCreated)
                            {
                                ConfirmCallObjectiveMessage(sender, 1, 0);
                            }
                            else
                            {
                                ConfirmCallObjectiveMessage(sender, 0, 1);
                            }
                        }
                    }),
                    new RoutedEventHandler((obj, args) => {
                        // cancel create call objective
                        RunSuggestionCallback(false);
                    })
                );
                objectiveMessage.Show(sender);
            }
            else
            {
                DisplayNoPermissionErrorMessage(sender, SuggestionRecordType.CallObjective);
                RunSuggestionCallback(false);
            }
        }

        /// <summary>
        /// Builds the result text and reports the outcome. Any success sends true through the
        /// callback, and only an all-failure result sends false. For example, 3 created and 1
        /// failed gives the success text, a blank line, then the failure text with the
        /// no-permission note, and the callback gets true. 0 created and 2 failed gives only the
        /// failure text, and the callback gets false.
        /// </summary>
        private void ConfirmCallObjectiveMessage(FrameworkElement sender, int countSuccess, int countFail)
        {
            string successMsg = string.Empty;
            string failMsg = string.Empty;
            string message = string.Empty;

            if (countSuccess > 0)
            {
                successMsg = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_SUGGESTION_CONFIRM_CALL_OBJECTIVE,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "{0} Call Objective/s were created successfully.",
                            new string[] { Convert.ToString(countSuccess) });
                RunSuggestionCallback(true);
            }

            if (countFail > 0)
            {
                failMsg = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                        MessageCatalogConstants.MSG_SUGGESTION_CALL_OBJECTIVE_FAIL,
                        MessageCatalogConstants.MSG_CAT_COMMON,
                        "{0} Call Objective/s failed to create.",
                            new string[] { Convert.ToString(countFail) });
                failMsg += Environment.NewLine + Environment.NewLine;
                // The failure text ends with the no-permission message, using the
                // call_objective__v label, or "Call Objective" when the describe result is
                // missing.
                failMsg += ApiMessageManager.FormatNoPermissionErrorMessage(this._metadataProvider.GetDescribeObjectResult("call_objective__v")?.Label ?? "Call Objective");
            }

            if (countSuccess > 0 && countFail > 0)
            {
                message = successMsg + Environment.NewLine + Environment.NewLine + failMsg;
            }
            else if (countSuccess > 0 && countFail == 0)
            {
                message = successMsg;
            }
            else if (countSuccess == 0 && countFail > 0)
            {
                message = failMsg;
                RunSuggestionCallback(false);
            }

            // The message is empty only when both counts are zero, and in that case nothing is
            // shown.
            if (!string.IsNullOrEmpty(message))
            {
                if (countSuccess > 0)
                {
                    // RefreshEventHandler is passed to the message box only when something was
                    // created, so the suggestion list reloads only after a real change.
                    new SeltaVo.View.Controls.TortenexMessageOK(message, this.RefreshEventHandler, this.RefreshEventHandler).Show(sender);
                }
                else
                {
                    new SeltaVo.View.Controls.TortenexMessageOK(message).Show(sender);
                }
            }
        }

        private void RefreshEventHandler(object sender, RoutedEventArgs args)
        {
            this.Refresh();
        }

        /// <summary>
        /// Sends a refresh request tagged with the current page. Detail takes precedence over home
        /// page, and everything else, including Insight lists, is sent as ListToDetail.
        /// </summary>
        private void Refresh()
        {
            if (IsOnSuggestionDetail)
            {
                RefreshSuggestionsMessage.Send(new SuggestionPageTypeMessage(SuggestionPageType.DetailToDetail));
            }
            else if (IsFromHomePage)
            {
                RefreshSuggestionsMessage.Send(new SuggestionPageTypeMessage(SuggestionPageType.HomeToDetail));
            }
            else
            {
                RefreshSuggestionsMessage.Send(new SuggestionPageTypeMessage(SuggestionPageType.ListToDetail));
            }
        }

        /// <summary>
        /// The label comes from the describe result for the record type, with a fixed fallback.
        /// Insight and other types leave the label empty, so no message appears; this includes
        /// ExecuteAction's check when SuggestionType is Insight.
        /// </summary>
        private void DisplayNoPermissionErrorMessage(FrameworkElement sender, SuggestionRecordType recordType)
        {
            string label = string.Empty;
            switch(recordType)
            {
                case SuggestionRecordType.Call:
                    DescribeObjectResult callDescribe = this._metadataProvider.GetDescribeObjectResult("call2__v");
                    label = callDescribe == null ? "Call" : callDescribe.Label;
                    break;

                case SuggestionRecordType.CallObjective:
                    DescribeObjectResult callObjectiveDescribe = this._metadataProvider.GetDescribeObjectResult("call_objective__v");
                    label = callObjectiveDescribe == null ? "Call Objective" : callObjectiveDescribe.Label;
                    break;

                case SuggestionRecordType.Email:
                    DescribeObjectResult sendEmailDescribe = this._metadataProvider.GetDescribeObjectResult("sent_email__v");
                    label = sendEmailDescribe == null ? "Sent Email" : sendEmailDescribe.Label;
                    break;

            }

            if (!String.IsNullOrEmpty(label))
            {
                string message = ApiMessageManager.FormatNoPermissionErrorMessage(label);
                new SeltaVo.View.Controls.TortenexMessageOK(message).Show(sender);
            }
        }
        private bool CreateCallObjective(MSuggestion suggestion, FrameworkElement sender)
        {
            // Auto-sync merging is turned off while the call objective and its feedback record are
            // written. At the end it is set back to whatever the current navigation reports, and
            // each early return below sets it back the same way.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // Returns true only when the call objective is saved and its feedback record is also
            // created.
            bool successSave = false;

            DescribeObjectResult callObjDescribe = null;
            string recordTypeName = string.Empty;
            string recordTypeId = string.Empty;

            // Only the suggestion__v and clm__v record types are handled. Any other value,
            // including null, returns false and is counted as a failure by the caller.
            switch(suggestion.call_objective_record_type__v)
            {
                case "suggestion__v":
                case "clm__v":
                    recordTypeName = suggestion.call_objective_record_type__v;
                    break;
                default:
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    return false;
            }

            callObjDescribe = _metadataProvider.GetDescribeObjectResult("call_objective__v");

            // If the describe result or its object types are missing, successSave stays false and
            // control falls through to restore merging and return false.
            if(callObjDescribe != null
                && callObjDescribe.ObjectTypes != null)
            {
                    recordTypeId = _metadataProvider.GetObjectTypeIdByApi(recordTypeName, "call_objective__v");

                    if (!string.IsNullOrEmpty(recordTypeId))
                    {
                        // Make backend record
                        var viewModelBuilder = ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                        // A new call objective view model is built for the resolved object type.
                        // Its model must be an MCallObjective, and otherwise nothing is saved.
                        VMBase viewModel = viewModelBuilder.CreateInstance(null, "call_objective__v", recordTypeId, Metadata.eObjectState.New);
                        if (viewModel != null
                            && viewModel.Model != null
                            && viewModel.Model is MCallObjective)
                        {
                            MCallObjective obj = viewModel.Model as MCallObjective;
                            GetUserInfoResult user = this._metadataProvider.GetUserInfo();

                            // The owner is set only when user info is available; otherwise the
                            // field keeps whatever the builder gave it.
                            if (user != null)
                            {
                                obj.ownerid__v = user.userId;
                            }
                            
                            obj.account__v = suggestion.account__v;
                            obj.title__v = suggestion.title__v;
                            obj.suggestion_reason__v = suggestion.reason__v;
                            obj.suggestion__v = suggestion.id;

                            // Date rules, case 1: no from date, and a to date that is today or
                            // later. The range runs from today to that date; for example, a to
                            // date ten days ahead gives today through ten days ahead. A to date in
                            // the past falls through to the default range at the end.
                            if (!suggestion.call_objective_from_date__v.HasValue
                                && suggestion.call_objective_to_date__v.HasValue
                                && suggestion.call_objective_to_date__v.Value >= DateTime.Now.Date)
                            {
                                obj.from_date__v = DateTime.Now.Date;
                                obj.to_date__v = suggestion.call_objective_to_date__v.Value.Date;
                            }
                            else if (suggestion.call_objective_from_date__v.HasValue
                                && !suggestion.call_objective_to_date__v.HasValue)
                            {
                                // Case 2: only a from date. The range lasts three months from it,
                                // and AddMonths clamps the day, so a from date of 31 January ends
                                // on 30 April (29 April in a leap year).
                                obj.from_date__v = suggestion.call_objective_from_date__v.Value.Date;
                                obj.to_date__v = suggestion.call_objective_from_date__v.Value.Date.AddMonths(3);
                            }
                            else if (suggestion.call_objective_from_date__v.HasValue
                                && suggestion.call_objective_to_date__v.HasValue
                                && suggestion.call_objective_to_date__v.Value >= suggestion.call_objective_from_date__v.Value)
                            {
                                // Case 3: both dates, with the to date not before the from date.
                                // The suggestion's own range is used, truncated to whole dates.
                                obj.from_date__v = suggestion.call_objective_from_date__v.Value.Date;
                                obj.to_date__v = suggestion.call_objective_to_date__v.Value.Date;
                            }
                            else
                            {
                                // Default case: no dates, a reversed range, or a past to date
                                // without a from date. The range runs from today to three months
                                // from today.
                                obj.from_date__v = DateTime.Now.Date;
                                obj.to_date__v = DateTime.Now.Date.AddMonths(3);
                            }

                            // A CLM objective needs a presentation. When the CLM id is empty, no
                            // presentation is set and the save still goes ahead. When the lookup
                            // finds no presentation, the method returns false.
                            if (suggestion.call_objective_record_type__v == "clm__v"
                                && !string.IsNullOrEmpty(suggestion.call_objective_clm_id__v))
                            {
                                string presentationClmInstanceId = this.GetClmPresentationId(suggestion);
                                if (!string.IsNullOrEmpty(presentationClmInstanceId))
                                {
                                    obj.clm_presentation__v = presentationClmInstanceId;
                                }
                                else
                                {
                                    // invalid clm instance ID can't save vod object
                                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                                    return false;
                                }
                            }

                            obj.on_by_default__v = suggestion.call_objective_on_by_default__v;

                            HashSet<String> selectFields = new HashSet<string>() { "ownerid__v", "account__v", "name__v",
                            "suggestion_reason__v", "suggestion__v", "from_date__v", "to_date__v", "clm_presentation__v",
                            "on_by_default__v"};

                            // These field names are added to the data service's select fields
                            // before Save is called with the new objective.
                            viewModel.DataSvc.SelectFields.UnionWith(selectFields);
                            
                            successSave = viewModel.DataSvc.Save(obj);

                            if (successSave)
                            {
                                // The feedback record is written only after a successful save. If
                                // the feedback write fails, the result is false even though the
                                // objective itself was saved.
                                successSave = SuggestionUtils.CreateSuggestionFeedbackRecord(SuggestionRecordType.CallObjective, suggestion, null, null, obj.id);
                            }
                        }
                    }
            }
            if(successSave)
            {
                // Auto-send is triggered only when both the objective and its feedback were
                // written.
                RealTimeSyncUtils.TriggerAutoSend();
            }
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            return successSave;

        }

        /// <summary>
        /// Looks up the CLM presentation whose presentation_id__v equals the suggestion's CLM id
        /// and returns the id of the first record, or string.Empty when none is found.
        /// </summary>
        private string GetClmPresentationId(MSuggestion suggestion)
        {
            string uuid = string.Empty;
            // Single quotes are doubled so the value stays inside the quoted literal of the where
            // clause; for example, a'b becomes a''b. A null id becomes null here and is written
            // into the clause as an empty string.
            string clmId = suggestion.call_objective_clm_id__v?.Replace("'", "''");
            FieldDefn presentationStatusField = _metadataProvider.GetFieldDefn("clm_presentation__v", "clm_presentation_status__v", true);
            if(presentationStatusField != null)
            {
                // When the status field exists, only presentations whose status is approved__v,
                // null or empty are accepted. The other branch matches on the presentation id
                // alone.
                string where = $"(clm_presentation_status__v = 'approved__v' or clm_presentation_status__v is null or length(clm_presentation_status__v) = 0) and presentation_id__v = '{clmId}'";

                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "clm_presentation__v";
                dataService.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                dataService.WhereClause = where;
                dataService.ResultType = SObjectBuilder.GetModelType("clm_presentation__v");
                dataService.Execute(true);

                IList<SObject> records = dataService.GetSObjects();
                if( records != null && records.Count > 0)
                {
                    // When several presentations match, the first record returned is used.
                    uuid = records.First().id;
                }
            }
            else
            {
                string where = "presentation_id__v = '" + clmId + "'";

                var dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "clm_presentation__v";
                dataService.SelectFields = new HashSet<String>() { "id", "name__v", "api_name__v" };
                dataService.WhereClause = where;
                dataService.ResultType = SObjectBuilder.GetModelType("clm_presentation__v");
                dataService.Execute(true);

                IList<SObject> records = dataService.GetSObjects();
                if (records != null && records.Count > 0)
                {
                    uuid = records.First().id;
                }
            }
            
            return uuid;
        }

        /// <summary>
        /// Scheduling needs a creatable call2__v and at least one calendar view setting enabled. If
        /// either is missing, the Call no-permission message is shown and the callback reports
        /// false.
        /// </summary>
        private void ScheduleCall(FrameworkElement sender)
        {
            bool allowSavingCall = false;

            DescribeObjectResult call2Describe = this._metadataProvider.GetDescribeObjectResult("call2__v");

            if (call2Describe != null)
            {
                allowSavingCall = call2Describe.Creatable;
            }

            if (allowSavingCall)
            {
                // Each setting counts only when it equals the exact string "true"; any other
                // value, or null, counts as disabled.
                bool allowCallPlanning = TortenexSettings.GetSetting("enable_calendar_agenda_view__v") == "true" 
                                        || TortenexSettings.GetSetting("enable_calendar_month_view__v") == "true";

                if (allowCallPlanning)
                {
                    string message = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_SUGGESTION_CONFIRM_SCHEDULE_OBJECTIVE,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Are you sure you want to create a planned call and go to My Schedule?");

                    TortenexWarningYesNo objectiveMessage = new TortenexWarningYesNo(message,
                        new RoutedEventHandler((obj, args) => {
                            // create planned call
                            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
                            // The start time is taken from planned_call_datetime__v, then
                            // planned_call_date__v, then today. Without an explicit datetime, the
                            // time is set to 08:00; for example, a planned date alone gives 08:00
                            // on that date, and no date at all gives 08:00 today.
                            DateTime date = this.SuggestionModel.planned_call_datetime__v ?? this.SuggestionModel.planned_call_date__v ?? DateTime.Today;
                            var callPlanDate = this.SuggestionModel.planned_call_datetime__v;
                            if(!callPlanDate.HasValue)
                            {
                                date = new DateTime(date.Year, date.Month, date.Day, 8, 0, 0);
                            }

                            // A call is scheduled for this card's account alone. The returned end
                            // date becomes the date the week view opens on.
                            DateTime endDate = MCallPlanning.scheduleCalls(new List<string> { this._account.id },
                                date,
                                8,
                                CallScheduleCallerType.PlanCallFromMyScheduleDialog,
                                null,
                                30,
                                this.SuggestionModel.id,
                                this.SuggestionModel.planned_call_channel__v);

                            Task.Delay(200);
                            // The new call's id is looked up by suggestion id. It is used both by
                            // the schedule view and as the reference on the feedback record.
                            this.CallIdToLaunchOnScheduler = RepoSuggestions.GetCallId(this.SuggestionModel.id);

                            MyScheduleView.OpenMySchedule(CalendarViewType.Week, endDate, this);

                            // The feedback result is not checked. Merging is restored afterwards,
                            // and the callback reports true whatever that result was.
                            SuggestionUtils.CreateSuggestionFeedbackRecord(SuggestionRecordType.Call, this.SuggestionModel, null, null, this.CallIdToLaunchOnScheduler);
                            RealTimeSyncUtils.TriggerAutoSend();
                            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                            RunSuggestionCallback(true);
                        }),
                        new RoutedEventHandler((obj, args) => {
                            // cancel create call objective
                            RunSuggestionCallback(false);
                        })
                    );
                    objectiveMessage.Show(sender);
                }
                else
                {
                    this.DisplayNoPermissionErrorMessage(sender, SuggestionRecordType.Call);
                    this.RunSuggestionCallback(false);
                }
            }
            else
            {
                this.DisplayNoPermissionErrorMessage(sender, SuggestionRecordType.Call);
                this.RunSuggestionCallback(false);
            }
        }

        /// <summary>
        /// Null when the suggestion has no tag children. Otherwise it holds the non-fragment tags
        /// in the order set by the constructor.
        /// </summary>
        private ObservableCollection<VMSuggestionTag> _tags;
        public ObservableCollection<VMSuggestionTag> Tags
        {
            get
            {
                return this._tags;
            }
            set
            {
                this._tags = value;
                this.RaisePropertyChanged("Tags");
            }
        }

        /// <summary>
        /// Read-only. It is filled only by the constructor and is null when the suggestion has no
        /// tags.
        /// </summary>
        private List<VMSuggestionTag> _emailFragmentTags;
        public List<VMSuggestionTag> EmailFragmentTags
        {
            get
            {
                return this._emailFragmentTags; 
            }
        }

        /// <summary>
        /// Returns empty when there is no posted date or the date is in the future. Otherwise it
        /// gives today, yesterday, "N days ago" for 2 to 7 days, or a short date after 7 days,
        /// wrapped in the "Posted" catalog message.
        /// </summary>
        public string PostDaysText
        {
            get
            {
                string postDays = string.Empty;

                if(this.SuggestionModel.posted_date__v != null
                    && this.SuggestionModel.posted_date__v.HasValue)
                {
                    DateTime postedDate = this.SuggestionModel.posted_date__v.Value;

                    if(postedDate <= DateTime.Now)
                    {
                        // Days counts whole elapsed days, not calendar days. For example, a post
                        // from 23:00 yesterday read at 10:00 today is 11 hours old, gives 0, and
                        // shows as today.
                        int postAge = (DateTime.Now - postedDate).Days;

                        if (postAge == 0)
                        {
                            // For today and yesterday, the fallback text is the number itself ("0"
                            // or "1") when the catalog has no entry.
                            postDays = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_COMMON_TODAY_LOWERCASE,
                                MessageCatalogConstants.MSG_CAT_COMMON,
                                postAge.ToString());
                        }
                        else if (postAge == 1)
                        {
                            postDays = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_COMMON_YESTERDAY_LOWERCASE,
                                MessageCatalogConstants.MSG_CAT_COMMON,
                                postAge.ToString());
                        }
                        else if (postAge >= 2 && postAge <= 7)
                        {
                            postDays = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                MessageCatalogConstants.MSG_COMMON_AGE_DAYS_AGO,
                                MessageCatalogConstants.MSG_CAT_COMMON,
                                "{0} days ago",
                                new string[] { postAge.ToString() });
                        }
                        else if (postAge > 7)
                        {
                            // The "d" format gives the short date for the current locale.
                            postDays = LocalizationUtils.DateToString(this.SuggestionModel.posted_date__v.Value, "d");
                        }

                        if (!string.IsNullOrEmpty(postDays))
                        {
                            // Any non-empty age text is passed as the parameter of the posted
                            // message; an empty one is returned unchanged.
                            postDays = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                                    MessageCatalogConstants.MSG_SUGGESTION_POSTED,
                                    MessageCatalogConstants.MSG_CAT_COMMON,
                                    "Posted",
                                    new string[] { postDays });
                        }
                    }
                }

                return postDays;
            }
        }

        /// <summary>
        /// This and the following flags are plain auto-properties with no change notification, so
        /// they must be set before binding. IsInsight is kept in step by the SuggestionType setter.
        /// </summary>
        public bool IsSingleItem { set; get; }

        public bool IsFirstItem { set; get; }

        public bool IsLastItem { set; get; }

        public bool IsInsight { set; get; }

        public SolidColorBrush BorderBrush
        {
            get
            {
                // Only single cards get a border brush; cards inside a group get null.
                if (this.IsSingleItem)
                {
                    return Application.Current.Resources["SugguestionBlockBorderBrush"] as SolidColorBrush;
                }
                else
                {
                    return null;
                }
            }
        }

        public Thickness BorderThickness
        {
            get
            {
                // A single card that is last gets 10 on every side. A single card that is not last
                // gets 0 at the bottom. Cards in a group get no border.
                if (this.IsSingleItem && this.IsLastItem)
                {
                    return new Thickness(10, 10, 10, 10);
                }
                else if(this.IsSingleItem && !this.IsLastItem)
                {
                    return new Thickness(10, 10, 10, 0);
                }

                return new Thickness(0);
            }
        }

        public int ReasonMaxLines
        {
            get
            {
                // A value of 0 means no line limit, so the detail page shows the whole reason,
                // while other pages cap it at 4 lines.
                if(this.IsOnSuggestionDetail)
                {
                    return 0;
                }
                else
                {
                    return 4;
                }
            }
        }

        public bool ShowReasonField
        {
            get
            {
                bool showReason = true;
                
                // The reason is hidden only when the suggestion suppresses it and the card sits on
                // the home page outside the detail page. Detail and list pages always show it.
                if(this.SuggestionModel != null && this.SuggestionModel.suppress_reason__v)
                {
                    if(this.IsFromHomePage && !this.IsOnSuggestionDetail)
                    {
                        showReason = false;
                    }
                }

                return showReason;
            }
        }

        private RelayCommand _markCompleteCommand;
        public RelayCommand MarkCompleteCommand
        {
            get
            {
                if (_markCompleteCommand == null)
                {
                    _markCompleteCommand = new RelayCommand(OnMarkCompleteClicked);
                }
                return _markCompleteCommand;
            }
        }

        private void OnMarkCompleteClicked()
        {
            if (VMSuggestionSection.IsSuggestionListViewScrolling)
            {
                return;
            }

            this.MarkComplete();
        }
        
        public void MarkComplete()
        {
            // Both dialog buttons go through the public Yes and No commands, so the popup and
            // direct command use share one code path.
            TortenexWarningYesNo objectiveMessage = new TortenexWarningYesNo(MarkCompletePromptText,
                new RoutedEventHandler((obj, args) => {
                    // yes
                    this.MarkCompleteYesButtonCommand.Execute(null);
                }),
                new RoutedEventHandler((obj, args) => {
                    // no
                    this.MarkCompleteNoButtonCommand.Execute(null);
                })
            );
            objectiveMessage.Show();
        }

        private RelayCommand _dismissCommand;
        public RelayCommand DismissCommand
        {
            get
            {
                if (_dismissCommand == null)
                {
                    _dismissCommand = new RelayCommand(OnDismissClicked);
                }
                return _dismissCommand;
            }
        }

        private bool IsDismissQuestion1Defined
        {
            get
            {

                // True only when the field exists and is editable. Each read queries metadata
                // again, and DismissSuggestion reads each of these flags several times.
                FieldDefn dismissQ1 = this._metadataProvider.GetObjectField("dismissfeedback1__v", "suggestion_feedback__v", true);

                if (dismissQ1 != null
                    && dismissQ1.Editable)
                {
                    return true;
                }

                return false;
            }
        }

        private bool IsDismissQuestion2Defined
        {
            get
            {
                FieldDefn dismissQ2 = this._metadataProvider.GetObjectField("dismissfeedback2__v", "suggestion_feedback__v", true);

                if (dismissQ2 != null
                    && dismissQ2.Editable)
                {
                    return true;
                }

                return false;
            }
        }

        private bool IsDismissQuestion3Defined
        {
            get
            {
                FieldDefn dismissQ3 = this._metadataProvider.GetObjectField("dismissfeedback3__v", "suggestion_feedback__v", true);

                if (dismissQ3 != null
                    && dismissQ3.Editable)
                {
                    return true;
                }

                return false;
            }
        }

        private bool IsDismissQuestion4Defined
        {
            get
            {
                FieldDefn dismissQ4 = this._metadataProvider.GetObjectField("dismissfeedback4__v", "suggestion_feedback__v", true);

                if (dismissQ4 != null
                    && dismissQ4.Editable)
                {
                    return true;
                }

                return false;
            }
        }

        private string DismssQuestion1Text
        {
            get
            {
                // The label is read only for a defined question, so an undefined question yields
                // string.Empty.
                if (this.IsDismissQuestion1Defined)
                {
                    return this._metadataProvider.GetObjectFieldLabel("dismissfeedback1__v", "suggestion_feedback__v", "");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private string DismssQuestion2Text
        {
            get
            {
                if (this.IsDismissQuestion2Defined)
                {
                    return this._metadataProvider.GetObjectFieldLabel("dismissfeedback2__v", "suggestion_feedback__v", "");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private string DismssQuestion3Text
        {
            get
            {
                if (this.IsDismissQuestion3Defined)
                {
                    return this._metadataProvider.GetObjectFieldLabel("dismissfeedback3__v", "suggestion_feedback__v", "");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        private string DismssQuestion4Text
        {
            get
            {
                if (this.IsDismissQuestion4Defined)
                {
                    return this._metadataProvider.GetObjectFieldLabel("dismissfeedback4__v", "suggestion_feedback__v", "");
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        
        private void OnDismissClicked()
        {
            if (VMSuggestionSection.IsSuggestionListViewScrolling)
            {
                return;
            }

            this.DismissSuggestion();
        }

        public void DismissSuggestion()
        {
            // Dismissal paths in order of precedence: an active survey opens the survey page, any
            // editable feedback question opens the question popup, and otherwise a yes/no
            // confirmation is shown. The survey path writes no feedback here and does not invoke
            // the callback.
            if (DismissSuggestionWithSurvery(this.SuggestionModel))
            {
                // The survey target links the suggestion's survey to this suggestion's id.
                MSurveyTarget surveyTarget = SurveyUtils.CreateNewSurveyTarget(this.SuggestionModel.suggestion_survey__v, null, null, this.SuggestionModel.id);
                ServiceLocator.Current.GetInstance<INavigationService>().Navigate("SurveyTargetExecutionPage", surveyTarget);
            }
            else if (this.IsDismissQuestion1Defined
                || this.IsDismissQuestion2Defined
                || this.IsDismissQuestion3Defined
                || this.IsDismissQuestion4Defined)
            {
                // Both collections are recreated on each dismissal, so earlier answers are
                // discarded. Keys follow the question number rather than the position; for
                // example, if only questions 2 and 4 are defined, the keys are "Q2" and "Q4".
                this.DismissQuestions = new ObservableCollection<SuggestionFeedback>();
                this._dismissQuestionAnswers = new Dictionary<string, SuggestionFeedback>();

                if (this.IsDismissQuestion1Defined)
                {
                    // IsYes starts as null, which marks the question as not yet answered.
                    SuggestionFeedback q1 = new SuggestionFeedback()
                    {
                        Question = this.DismssQuestion1Text,
                        IsYes = null
                    };
                    this.DismissQuestions.Add(q1);
                    this._dismissQuestionAnswers.Add("Q1", q1);
                }

                if (this.IsDismissQuestion2Defined)
                {
                    SuggestionFeedback q2 = new SuggestionFeedback()
                    {
                        Question = this.DismssQuestion2Text,
                        IsYes = null
                    };
                    this.DismissQuestions.Add(q2);
                    this._dismissQuestionAnswers.Add("Q2", q2);
                }

                if (this.IsDismissQuestion3Defined)
                {
                    SuggestionFeedback q3 = new SuggestionFeedback()
                    {
                        Question = this.DismssQuestion3Text,
                        IsYes = null
                    };
                    this.DismissQuestions.Add(q3);
                    this._dismissQuestionAnswers.Add("Q3", q3);
                }

                if (this.IsDismissQuestion4Defined)
                {
                    SuggestionFeedback q4 = new SuggestionFeedback()
                    {
                        Question = this.DismssQuestion4Text,
                        IsYes = null
                    };
                    this.DismissQuestions.Add(q4);
                    this._dismissQuestionAnswers.Add("Q4", q4);
                }

                // A new popup is created each time. Its data context is this block, so it binds to
                // DismissQuestions, the dismissal texts and the Save and Cancel commands.
                this._suggestionDismissQuestions = new SuggestionDismissQuestions();
                this._suggestionDismissQuestions.DataContext = this;
                this._suggestionDismissQuestions.Show();
            }
            else
            {                
                // Used when no survey and no feedback questions apply; Yes writes a dismissal
                // feedback record with no answers.
                TortenexWarningYesNo objectiveMessage = new TortenexWarningYesNo(
                    this.DismissConfirmText,
                    new RoutedEventHandler((obj, args) => {
                        // yes
                        this.DismissConfirmYesButtonCommand.Execute(null);
                    }),
                    new RoutedEventHandler((obj, args) => {
                        // no
                        this.DismissConfirmNoButtonCommand.Execute(null);
                    })
                );
                objectiveMessage.Show();
            }
        }

        public string DismissText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_DISMISS,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Dismiss");
            }
        }

        public string MarkAsCompleteText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_MARK_COMPLETE,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, 
                    "Mark as Complete");
            }
        }

        public bool IsDismissConfigured
        {
            get
            {
                // The dismiss button appears only when the section-wide setting and this
                // suggestion's own flag are both set.
                return VMSuggestionSection.IsDismissDefined && this.SuggestionModel.display_dismiss__v;
            }
        }

        public bool IsMarkAsCompletedConfigured
        {
            get
            {
                // The same rule applies to mark-complete: the section-wide setting and the
                // suggestion's own flag must both be set.
                return VMSuggestionSection.IsMarkAsCompleteDefined && this.SuggestionModel.display_mark_as_complete__v;
            }
        }

        public bool ShowSplitline
        {
            get
            {
                // The divider is shown only when both buttons are visible.
                return IsDismissConfigured && IsMarkAsCompletedConfigured;
            }
        }

        public string MarkCompletePromptText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_CONFIRM_MARK_COMPLETE,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Are you sure you want to mark this suggestion as complete?");
            }
        }

        public string DismissConfirmText
        {
            get
            {

                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_CONFIRM_DISMISS,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Are you sure you want to dismiss this suggestion?");
            }
        }
        public string YesButtonText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_YES,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Yes");
            }
        }

        public string NoButtonText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_NO,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "No");
            }
        }

        private RelayCommand _markCompleteYesButtonCommand;
        public RelayCommand MarkCompleteYesButtonCommand
        {
            get
            {
                if (_markCompleteYesButtonCommand == null)
                {
                    _markCompleteYesButtonCommand = new RelayCommand(OnMarkCompleteYesButtonClicked);
                }
                return _markCompleteYesButtonCommand;
            }
        }

        private void OnMarkCompleteYesButtonClicked()
        {
            // Merging is turned off before the feedback write. This path passes false where the
            // dismiss paths pass true, and passes no question answers.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            bool isSuccess = SuggestionUtils.CreateSuggestionFeedbackRecord(this.SuggestionType, this.SuggestionModel, null, false, string.Empty);
            if (isSuccess)
            {
                // The list is refreshed and auto-send triggered only after a successful write; the
                // callback receives the result in either case.
                this.Refresh();
                RealTimeSyncUtils.TriggerAutoSend();
            }

            this.RunSuggestionCallback(isSuccess);
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());

        }

        private RelayCommand _markCompleteNoButtonCommand;
        public RelayCommand MarkCompleteNoButtonCommand
        {
            get
            {
                if (_markCompleteNoButtonCommand == null)
                {
                    _markCompleteNoButtonCommand = new RelayCommand(OnMarkCompleteNoButtonClicked);
                }
                return _markCompleteNoButtonCommand;
            }
        }

        private void OnMarkCompleteNoButtonClicked()
        {
            // Declining reports false without writing anything.
            this.RunSuggestionCallback(false);
        }

        #region Dismissal Feedback Question UI popup actions

        private RelayCommand _saveButtonCommand;

        public RelayCommand SaveButtonCommand
        {
            get
            {
                if (_saveButtonCommand == null)
                {
                    _saveButtonCommand = new RelayCommand(OnSaveButtonClicked);
                }
                return _saveButtonCommand;
            }
        }

        private void OnSaveButtonClicked()
        {
            // Merging is turned off before the answer check, and it is restored below on every
            // path, including the path where no answers exist.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // The popup is created only when at least one question exists, so an empty dictionary
            // here means nothing is saved and the callback is not invoked.
            if (this._dismissQuestionAnswers != null
                && this._dismissQuestionAnswers.Count > 0)
            {
                bool isSuccess = SuggestionUtils.CreateSuggestionFeedbackRecord(this.SuggestionType, this.SuggestionModel, this._dismissQuestionAnswers, true, string.Empty);

                if (isSuccess)
                {
                    RealTimeSyncUtils.TriggerAutoSend();
                    Refresh();
                }

                this.RunSuggestionCallback(isSuccess);
            }

            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            // The popup closes after both success and failure.
            this.HidePopup();
        }

        private RelayCommand _cancelButtonCommand;

        public RelayCommand CancelButtonCommand
        {
            get
            {
                if (_cancelButtonCommand == null)
                {
                    _cancelButtonCommand = new RelayCommand(OnCancelButtonClicked);
                }
                return _cancelButtonCommand;
            }
        }

        private void OnCancelButtonClicked()
        {
            // Cancel closes the popup and reports false without writing feedback.
            this.HidePopup();
            this.RunSuggestionCallback(false);
        }

        private void RunSuggestionCallback(bool isSuccess)
        {
            // Does nothing when no smart-link callback was supplied. Each call passes a new result
            // object that carries only the success flag.
            if(this._smartLinkSuggestionCallback != null)
            {
                this._smartLinkSuggestionCallback(new SmartLinkCallbackResult()
                {
                    IsSuccess = isSuccess
                });
            }
        }

        private RelayCommand _dismissConfrimYesButtonCommand;
        public RelayCommand DismissConfirmYesButtonCommand
        {
            get
            {
                if (_dismissConfrimYesButtonCommand == null)
                {
                    _dismissConfrimYesButtonCommand = new RelayCommand(OnDismissConfrimYesButtonClicked);
                }
                return _dismissConfrimYesButtonCommand;
            }
        }

        private void OnDismissConfrimYesButtonClicked()
        {
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            // A dismissal without questions: no answers are passed, and the flag is true, as in
            // the question popup's Save.
            bool isSuccess = SuggestionUtils.CreateSuggestionFeedbackRecord(this.SuggestionType, this.SuggestionModel, null, true, string.Empty);

            if (isSuccess)
            {
                RealTimeSyncUtils.TriggerAutoSend();
                this.Refresh();
            }

            this.RunSuggestionCallback(isSuccess);
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
        }

        private RelayCommand _dismissConfirmNoButtonCommand;
        public RelayCommand DismissConfirmNoButtonCommand
        {
            get
            {
                if (_dismissConfirmNoButtonCommand == null)
                {
                    _dismissConfirmNoButtonCommand = new RelayCommand(OnDismissConfirmNoButtonClicked);
                }
                return _dismissConfirmNoButtonCommand;
            }
        }

        private void OnDismissConfirmNoButtonClicked()
        {
            // Declining the dismissal reports false and writes nothing.
            this.RunSuggestionCallback(false);
        }

        public string DismissTitleText
        {
            get
            {
                // Uses the same catalog key and default as DismissText.
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_DISMISS,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, 
                    "Dismiss");
            }
        }

        public string DismissHelpText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_SUGGESTION_DISMISS_HELP,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Your feedback is import. Please tell us why you choose to dismiss this suggestion.");
            }
        }

        public string SaveButtonText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_SAVE,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Save");
            }
        }

        public string CancelButtonText
        {
            get
            {
                return SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
                    SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_CANCEL,
                    SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON,
                    "Cancel");
            }
        }

        private ObservableCollection<SuggestionFeedback> _dismissQuestions;
        public ObservableCollection<SuggestionFeedback> DismissQuestions
        {
            get
            {
                return this._dismissQuestions;
            }
            set
            {
                this._dismissQuestions = value;
                this.RaisePropertyChanged("DismissQuestions");
            }
        }

        /// <summary>
        /// True only when every survey object and field needed is present, the relevant object
        /// types are active, and the suggestion names a survey. The survey must also be loadable,
        /// list the suggestions__v channel, be published, and the current time must fall within its
        /// start and end dates.
        /// </summary>
        private bool DismissSuggestionWithSurvery(MSuggestion suggestion)
        {
            bool showSurvey = false;

            if(suggestion != null 
                && this._metadataProvider.GetDescribeObjectResult("survey__v") != null
                && this._metadataProvider.GetDescribeObjectResult("survey_target__v") != null
                && this._metadataProvider.GetDescribeObjectResult("question_response__v") != null
                && this._metadataProvider.DoesFieldExist("suggestion__v", "suggestion_survey__v")
                && this._metadataProvider.DoesFieldExist("survey_target__v", "suggestion__v")
                )
            {
                // A missing object type reads as null, and "?.Active == true" treats that as
                // inactive.
                if (this._metadataProvider.GetObjectTypeByApiName("suggestion_survey__v", "survey__v")?.Active == true
                    && this._metadataProvider.GetObjectTypeByApiName("suggestion_survey__v", "survey_target__v")?.Active == true
                    && this._metadataProvider.GetObjectTypeByApiName("suggestions__v", "question_response__v")?.Active == true
                    && !String.IsNullOrEmpty(suggestion.suggestion_survey__v)
                    && this._metadataProvider.DoesFieldExist("survey__v", "channels__v")
                    && this._metadataProvider.DoesFieldExist("survey__v", "survey_status__v"))
                {
                    MSurvey survey = DataServiceUtils.GetObjectFromId("survey__v", suggestion.suggestion_survey__v) as MSurvey;

                    if (survey != null
                        && !String.IsNullOrEmpty(survey.channels__v)
                        && survey.channels__v.Contains("suggestions__v")
                        && survey.survey_status__v == "published__v")
                    {
                        // Both dates must be present. A survey without a start or an end date
                        // never triggers the survey path, and both bounds are inclusive.
                        if (survey.start_date__v != null
                            && DateTime.Now >= survey.start_date__v.Value)
                        {
                            if (survey.end_date__v != null
                                && DateTime.Now <= survey.end_date__v.Value)
                            {
                                showSurvey = true;
                            }
                        }
                    }
                }
            }

            return showSurvey;
        }

        private void HidePopup()
        {
            // Does nothing when no question popup was ever created for this block.
            if(this._suggestionDismissQuestions != null)
            {
                this._suggestionDismissQuestions.Hide();
            }
        }

        #endregion
    }
}
