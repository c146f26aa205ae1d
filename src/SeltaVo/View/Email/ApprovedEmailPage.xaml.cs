/*
 * Hosts the approved-email compose screen: it reads the navigation parameters into fields, builds
 * the recipient panel and the template search tab, and opens preview tabs for templates picked up
 * front or later. OnNavigatedTo drives setup. It stores the parameters, switches to edit mode when
 * the view model is in Edit state, then calls PrepareRecipientPanel and PrepareSearchTemplatePanel
 * in that order. An EmailPageMediator links the page, the recipient panel and every tab the tab
 * control adds, so recipient and template-list changes come back through the IEmailMediatorClient
 * callbacks here. Closing goes through CancelButton_Click, which picks a confirmation dialog (with
 * optional draft saving) or returns at once. The page registers itself in
 * ApprovedEmailUtils.ApprovedEmailPageObject while alive and clears that reference when it
 * navigates back or unloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.Controls.TabCtrl;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Email;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.View.Email;

/// <summary>
/// An empty page that can be used on its own or navigated to within a Frame.
/// </summary>
public sealed partial class ApprovedEmailPage : Page, IEmailMediatorClient
{
    #region Fields
    /// <summary>
    /// Email recipients, which is initialized from navigation background, and the default is an empty list.
    /// </summary>
    private List<AccountEmailInfo> _emailRecipients = [];

    /// <summary>
    /// Mediator is to help pass data between controls
    /// </summary>
    private EmailPageMediator _mediator = new();

    /// <summary>
    /// Metadata provider
    /// </summary>
    private readonly IMetadataProvider _metadataProvider =
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    /// <summary>
    /// Navigation service
    /// </summary>
    private INavigationService _navigationService;

    /// <summary>
    /// saving the back state
    /// </summary>
    private TortenexNavigationState _backState;

    /// <summary>
    /// CLM presentation links
    /// </summary>
    private List<ShortLinkResult> _clmPresentationShortLinks = new();

    /// <summary>
    /// Search template tab
    /// </summary>
    private SearchTemplateEmailTab _searchTemplateTab;

    /// <summary>
    /// Selected account
    /// </summary>
    private AccountEmailInfo _selectedAccount = null;

    /// <summary>
    /// Selected template
    /// </summary>
    private string _selectedTemplate = null;

    /// <summary>
    /// Selected fragment
    /// </summary>
    private List<string> _selectedFragments = null;

    /// <summary>
    /// Product pre-selected
    /// </summary>
    private List<string> _preSelectedProducts = null;

    /// <summary>
    /// Multiple templates
    /// </summary>
    private List<Tuple<string, List<string>>> _multiTemplates = null;

    /// <summary>
    /// Email entry point module
    /// </summary>
    private ApprovedEmailEntryModule _entryPointModule = null;

    /// <summary>
    /// Saved email for edit mode
    /// </summary>
    private MSentEmail _savedEmail = null;

    /// <summary>
    /// Saved email summary row view model for edit mode
    /// </summary>
    private MSentEmailRowViewModel _savedEmailSummary;

    //added for DataBinding of PageTitle
    public string PageTitle
    {
        // Backed by PageTitleProperty so that bindings refresh when PrepareEditEmailMode resets
        // the title after navigation.
        get => (string)GetValue(PageTitleProperty);
        set => SetValue(PageTitleProperty, value);
    }

    /// <summary>
    /// Registered with an empty default, so the title reads empty until the constructor first sets
    /// it.
    /// </summary>
    public static readonly DependencyProperty PageTitleProperty =
        DependencyProperty.Register(nameof(PageTitle), typeof(string), typeof(ApprovedEmailPage),
            new PropertyMetadata(string.Empty));

    /// <summary>
    /// Cancellation Token Source
    /// </summary>
    private CancellationTokenSource _cts;
    #endregion

    #region Properties
    public string CloseLabel =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE,
            MessageCatalogConstants.MSG_CAT_COMMON, "Close");

    // Subtitle text for the email page title
    public string ApprovedEmailPageSubtitle =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_PAGE_SUBTITLE,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Approved Email");

    // Page title text for the email page title
    public string ApprovedEmailPageTitle =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_PAGE_TITLE,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Send Email");

    // Edit Scheduled Email Page Title text for the email page title
    public string EditScheduledEmailPageTitle =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EDIT_SCHEDULED_PAGE_TITLE,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Scheduled Email");

    // Edit Draft Email Page Title text for the email page title
    public string EditDraftEmailPageTitle =>
        MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_EDIT_DRAFT__V,
            MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V, "Edit Draft");

    // Get the Email page title
    public string GetEmailPageTitle()
    {
        // With no saved email this is the compose title. Otherwise the saved status picks the
        // title: "scheduled__v" gives the scheduled-edit title, "draft__v" the draft-edit title,
        // and any other status an empty title.
        if (_savedEmail == null)
        {
            return ApprovedEmailPageTitle;
        }
        else
        {
            switch (_savedEmail.sent_email_status__v)
            {
                case "scheduled__v":
                    return EditScheduledEmailPageTitle;

                case "draft__v":
                    return EditDraftEmailPageTitle;

                default:
                    return string.Empty;
            };
        }
    }

    /// <summary>
    /// Same catalog lookup pattern as the other labels, with "Cancel" as the fallback.
    /// </summary>
    public string CancelLabel =>
                    MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");

    /// <summary>
    /// Get all template ids in tab control.
    /// </summary>
    /// <returns>All template ids in the tab control.</returns>
    private IEnumerable<string> templateIdsInTabControl()
        => EmailTemplateTabs == null ?
        new List<string>() :
        EmailTemplateTabs.TabItems
        .Where(x => x is IContainEmailTemplateId)
        .ToList()
        .Select(y => (y as IContainEmailTemplateId).EmailTemplateId)
        .ToList();

    /// <summary>
    /// Email entry point
    /// </summary>
    public ApprovedEmailEntryModule EntryPointModule => _entryPointModule;
    #endregion

    /// <summary>
    /// Holds the state read from the EmailBackState parameter, or null when none was passed;
    /// NavigateBackToPreviousPage branches on it.
    /// </summary>
    public TortenexNavigationState BackState => _backState;

    #region Constructors
    /// <summary>
    /// The order matters: EmailTemplateTabs exists only after InitializeComponent, and the tab
    /// events must be hooked before any tab is added.
    /// </summary>
    public ApprovedEmailPage()
    {
        // Resolved here and used only when leaving the page.
        _navigationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>();

        // Publishes this instance globally; NavigateBackToPreviousPage and OnUnLoaded set it back
        // to null.
        ApprovedEmailUtils.ApprovedEmailPageObject = this;

        InitializeComponent();

        // DataContext binded to ApprovedEmailPage to be reused by Locals
        DataContext = this;

        // Hooked before OnNavigatedTo adds tabs, so the search tab and every preview tab pass
        // through EmailTemplateTabs_TabItemAdded and join the mediator.
        SetupTabCtrlEvents();

        // The page and the recipient panel are the first mediator clients; tabs join later through
        // ItemAdded.
        _mediator.AddClient(this);
        _mediator.AddClient(EmailTemplateTabs.RecipientPanelCtrl);

        // _savedEmail is still null here, so this always yields the compose title; edit mode
        // recomputes it once the saved email is known.
        PageTitle = GetEmailPageTitle();
    }
    #endregion

    /// <summary>
    /// Shows the info bar on the UI thread for three seconds. When title is empty the message
    /// becomes the bar title with an empty body, e.g. ("Saved", null) shows title "Saved";
    /// ("Saved", "Info") shows title "Info" and message "Saved".
    /// </summary>
    public async Task NotifyUser(string message, string title)
    {
        await DispatcherHelper.CheckBeginInvokeOnUiAsync(async () =>
        {
            // Cancel previous notification task to prevent UI glitch
            _cts?.Cancel();
            // Cancelling the previous source makes that call's pending delay throw, so an older
            // notification cannot hide the bar that a newer call has just opened.
            _cts = new CancellationTokenSource();

            try
            {
                userInfoBar.Title = string.IsNullOrEmpty(title) ? message : title;
                userInfoBar.Message = string.IsNullOrEmpty(title) ? string.Empty : message;
                userInfoBar.IsOpen = true;
                // If a later call cancels this delay, the reset lines below are skipped and the
                // newer text stays visible.
                await Task.Delay(3000, _cts.Token);
                userInfoBar.Title = string.Empty;
                userInfoBar.Message = string.Empty;
                userInfoBar.IsOpen = false;
            }
            catch (TaskCanceledException)
            {
                // Notification is interrupted
            }
        });
    }

    /// <summary>
    /// PrepareRsf must run first, because PrepareAccountEntryPoint builds each recipient's field
    /// view model from RSFMappings and RSFRequiredFields.
    /// </summary>
    private void PrepareRecipientPanel()
    {
        PrepareRsf();
        EmailTemplateTabs.RecipientPanelCtrl.AssignParent(this);
        // Attaches the field view models before the same list instance is handed to the recipient
        // panel.
        PrepareAccountEntryPoint(_emailRecipients);
        EmailTemplateTabs.RecipientPanelCtrl.AssignRecipients(_emailRecipients);
        EmailTemplateTabs.RecipientPanelCtrl.AssignMediator(_mediator);
        EmailTemplateTabs.RecipientPanelCtrl.UpdateUI();
    }

    /// <summary>
    /// Gives every recipient a new VMRecipientSpecificField, replacing any it already had; an empty
    /// list does nothing.
    /// </summary>
    private void PrepareAccountEntryPoint(List<AccountEmailInfo> emailRecipients)
    {
        foreach (AccountEmailInfo accountEmail in emailRecipients)
        {
            accountEmail.RSFvm = new VMRecipientSpecificField(accountEmail.Account, RSFMappings, RSFRequiredFields);
        }
    }

    /// <summary>
    /// Parses the recipient-specific field setting into key/value pairs and then prunes them
    /// against metadata. Entries are split on ";;" and each entry on "::", so "a.b::c.d;;e.f"
    /// yields ("a.b","c.d") and ("e.f",""), while an entry with three or more parts is dropped. An
    /// empty setting leaves RSFMappings empty.
    /// </summary>
    private void PrepareRsf()
    {
        string rsf_settings = TortenexSettings.GetText("recipient_specific_fields__v", "approved_email_settings__v");
        // The record type comes from the entry point of the module passed at navigation and scopes
        // both the layout lookup and ValidateRsfField.
        string recordTypeName = ApprovedEmailUtils.GetSendEmailRecordType(EntryPointModule.EntryPoint);
        List<KeyValuePair<string, string>> Source = new List<KeyValuePair<string, string>>();
        if (!string.IsNullOrEmpty(rsf_settings))
        {
            // RemoveEmptyEntries means separators with nothing between them produce no entries.
            string[] array = rsf_settings.Split(new string[] { ";;" }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string text in array)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    string[] array2 = text.Split(new string[] { "::" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (array2.Length == 2)
                    {
                        Source.Add(new KeyValuePair<string, string>(array2[0], array2[1]));
                    }
                    else if (array2.Length == 1)
                    {
                        Source.Add(new KeyValuePair<string, string>(array2[0], ""));
                    }
                }
            }
            // Pairs are removed by value, which works because KeyValuePair is a struct compared
            // field by field. A pair listed twice (both key and value unresolved) triggers two
            // removals, which would also take out a duplicate entry with the same text.
            foreach (KeyValuePair<string, string> keyValuePair in CheckFieldSecurity(Source))
            {
                Source.Remove(new KeyValuePair<string, string>(keyValuePair.Key, keyValuePair.Value));
            }
            // When the layout describe is null, RSFRequiredFields keeps its previous contents,
            // initially an empty list.
            DescribeLayout fieldonPage = _metadataProvider.GetDescribeLayout("sent_email__v", recordTypeName);
            if (fieldonPage != null)
            {
                RSFRequiredFields = getRequiredFields(fieldonPage);
            }

            // The loop walks backwards, so removing the current index never shifts entries that
            // are still to be visited.
            for (var index = Source.Count() - 1; index >= 0; index--)
            {
                var keyValuePair = Source.ElementAt(index);
                // Key-only entries parsed with an empty value are discarded here, e.g. ("e.f","")
                // from the example above.
                if (string.IsNullOrEmpty(keyValuePair.Key) || string.IsNullOrEmpty(keyValuePair.Value))
                {
                    Source.Remove(keyValuePair);
                    continue;
                }
                var splitKey = keyValuePair.Key.Split('.');
                var splitValue = keyValuePair.Value.Split('.');

                // ValidateRsfField returns true for a sent_email__v field that exists unless it is
                // an Object-type field on the layout, and true always leads to removal. A call2__v
                // key is dropped when its value has no dot, or when its field name validates on
                // sent_email__v.
                if (splitKey.Count() == 2 && splitKey[0].Equals("call2__v"))
                {
                    if (splitValue.Count() == 1)
                    {
                        Source.Remove(Source[index]);
                        continue;
                    }
                    else
                    {
                        if (ValidateRsfField(splitKey[1], recordTypeName))
                        {
                            Source.Remove(Source[index]);
                            continue;
                        }
                    }
                }
                else if (splitKey.Count() == 2 && splitKey[0].Equals("sent_email__v") && ValidateRsfField(splitKey[1], recordTypeName))
                {
                    Source.Remove(Source[index]);
                    continue;
                }
                // The value side is checked as well. A pair survives only if no branch matched,
                // e.g. ("call2__v.x", "account__v.name") stays when "x" is not a sent_email__v
                // field.
                if (splitValue.Count() == 2 && splitValue[0].Equals("sent_email__v") && ValidateRsfField(splitValue[1], recordTypeName))
                {
                    Source.Remove(Source[index]);
                    continue;
                }
            }

        }
        // Always assigns a new list, so RSFMappings is empty rather than stale when the setting is
        // empty.
        RSFMappings = Source.ToList();
    }

    /// <summary>
    /// Returns false when the field is not found on sent_email__v, or when it is on the layout for
    /// this record type and has Object type. In every other case, including an existing field that
    /// is not on the layout, it returns true.
    /// </summary>
    private bool ValidateRsfField(string fieldName, string objectTypeId)
    {
        global::Metadata.SeltaVo.Metadata.VaultObject.Field field = _metadataProvider.GetObjectField(fieldName, "sent_email__v", true);
        if (field == null)
        {
            return false;
        }

        if (_metadataProvider.IsFieldOnLayout("sent_email__v", objectTypeId, field.Name, false))
        {
            //Removes invalid field types
            if (field.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Object)
            {
                return false; // Exit the function if the condition is met
            }
        }

        return true;
    }

    /// <summary>
    /// Collects the pairs whose key is not exactly "object.field" resolving to a known field, and
    /// the pairs whose non-empty value fails the same test. A pair failing both tests is added
    /// twice. The input list is not modified.
    /// </summary>
    private List<KeyValuePair<string, string>> CheckFieldSecurity(List<KeyValuePair<string, string>> mappings)
    {
        List<KeyValuePair<string, string>> remove = new();

        foreach (var pair in mappings)
        {
            var keySplit = pair.Key.Split('.');
            var valueSplit = pair.Value.Split('.');
            global::Metadata.SeltaVo.Metadata.VaultObject.Field keyfield = null;
            global::Metadata.SeltaVo.Metadata.VaultObject.Field valuefield = null;

            // A key with no dot or more than one dot leaves keyfield null, so the pair is marked
            // for removal.
            if (keySplit.Count() == 2)
            {
                keyfield = _metadataProvider.GetObjectField(keySplit[1], keySplit[0], true);
            }

            if (keyfield == null)
            {
                remove.Add(pair);
            }

            // An empty value, as produced for key-only entries, skips this check; PrepareRsf
            // removes such pairs later. A non-empty value without a dot leaves valuefield null and
            // is marked.
            if (!string.IsNullOrEmpty(valueSplit[0]))
            {
                if (valueSplit.Count() == 2)
                {
                    valuefield = _metadataProvider.GetObjectField(valueSplit[1], valueSplit[0], true);
                }

                if (valuefield == null)
                {
                    remove.Add(pair);
                }
            }
        }

        return remove;
    }

    /// <summary>
    /// Get the required fields on the DescribeLayout page
    /// </summary>
    /// <param name="fieldonPage"></param>
    /// <returns></returns>
    public List<string> getRequiredFields(DescribeLayout fieldonPage)
    {
        List<string> field = new List<string>();

        foreach (DescribeLayoutDetailSection factor in fieldonPage.DetailSections)
        {
            foreach (DescribeLayoutItem item in factor.Items)
            {
                if (item.Required)
                {
                    field.Add(item.Field);
                }
            }
        }

        return field;
    }

    /// <summary>
    /// RSF fields being defined in local property
    /// </summary>
    public List<KeyValuePair<string, string>> RSFMappings = [];
    /// <summary>
    /// Filled only when the setting is non-empty and a layout describe is returned; every
    /// recipient's field view model receives this same list.
    /// </summary>
    public List<string> RSFRequiredFields = [];
    /// <summary>
    /// Prepare the search template tab
    /// </summary>
    private void PrepareSearchTemplatePanel()
    {
        // The method group is passed rather than a list, so each call the tab makes reads the
        // template ids currently open in the tab control.
        _searchTemplateTab = new SearchTemplateEmailTab(_mediator, templateIdsInTabControl,
            _selectedTemplate, _preSelectedProducts, _clmPresentationShortLinks, _entryPointModule);

        // Retreive templates
        _searchTemplateTab.AssignAccounts(_emailRecipients);
        // The search tab is added first and therefore sits at index 0; OnLoaded treats index 1 as
        // the first preview tab.
        EmailTemplateTabs.AddTabItem(_searchTemplateTab);

        // Chooses the template to preview immediately: the requested one if it is among all
        // templates, otherwise the only template when exactly one exists, otherwise none. E.g.
        // three templates with "T2" requested opens T2; a missing request with a single template
        // opens that template.
        List<EmailTemplateSummary> templates = ApprovedEmailUtils.GetAllEmailTemplates(_entryPointModule);
        string templateId = string.Empty;
        if (!string.IsNullOrEmpty(_selectedTemplate) && templates != null && templates.Any(t => t.TemplateId == _selectedTemplate))
        {
            templateId = _selectedTemplate;
        }
        else if (templates != null && templates.Count == 1)
        {
            templateId = templates[0].TemplateId;
        }

        if (!string.IsNullOrEmpty(templateId))
        {
            // Only this initial preview gets the edit context, with a null saved email outside
            // edit mode, and it gets an empty fragment list when none were passed.
            var emailTabItem = new PreviewEmailTabItem(_selectedAccount, _emailRecipients, templateId, _mediator,
                EmailTemplateTabs, _selectedFragments == null ? [] : _selectedFragments, _entryPointModule, new EditEmailContext(_savedEmail, _savedEmailSummary));

            EmailTemplateTabs.AddTabItem(emailTabItem);

            // In edit mode the preview template is drawn with a one-pixel outer border.
            if (_savedEmail != null)
            {
                if (emailTabItem.ItemCtrl is PreviewEmailTemplate emailTemplate)
                {
                    emailTemplate.OuterBorderThickness = new Thickness(1);
                }
            }

            // Count tabs start at 1 here; after that, only EntryCountChanged from the search tab
            // updates them.
            IEnumerable<TortenexTabItem> tabItems = EmailTemplateTabs.Items;
            if (tabItems != null)
            {
                tabItems.Where(t => t.IsCountTabItem).ToList().ForEach(item => item.ContentItemCount = 1);
            }
        }

        // Each extra template opens a tab when it is not already open. When the entry module is
        // null or the entry point is Suggestions, a tab opens even for a template already shown.
        // These tabs carry no edit context.
        if (_multiTemplates != null)
        {
            foreach (Tuple<string, List<string>> template in _multiTemplates)
            {
                // Draft does not open unsent template in the Draft/Scheduled edit mode
                if (GetTabContainsTemplateId(template.Item1) == null ||
                    _entryPointModule == null ||
                    _entryPointModule.EntryPoint == ApprovedEmailEntryPoint.Suggestions)
                {
                    var emailTabItem = new PreviewEmailTabItem(_selectedAccount, _emailRecipients, template.Item1,
                        _mediator, EmailTemplateTabs, template.Item2, _entryPointModule, null);
                    EmailTemplateTabs.AddTabItem(emailTabItem);
                }
            }
        }

        // Subscribed only after the initial tabs exist; OnUnLoaded unsubscribes.
        _searchTemplateTab.EntryCountChanged += OnEntryCountChanged;
    }

    /// <summary>
    /// Update preview tab titles when entries count of search template tab changes.
    /// </summary>
    private void OnEntryCountChanged(object sender, int newCount)
    {
        // Copies the search tab's new count to every count tab, e.g. a count of 5 sets each such
        // tab to show 5.
        IEnumerable<TortenexTabItem> tabItems = EmailTemplateTabs.Items;
        if (tabItems == null)
        {
            return;
        }

        tabItems.Where(t => t.IsCountTabItem).ToList().ForEach(item => item.ContentItemCount = newCount);
    }

    /// <summary>
    /// Navigation event handler
    /// </summary>
    /// <param name="e">Navigation event argument</param>
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        // Any exception during setup is logged and swallowed, which can leave the panels only
        // partly built.
        try
        {
            // Cleared first so a back state from an earlier navigation is never reused.
            _backState = null;
            if (e == null)
            {
                return;
            }

            // Only a VMBase parameter drives setup; any other parameter, or null Parameters,
            // returns before either panel is prepared.
            if (e.Parameter is VMBase)
            {
                var param = e.Parameter as VMBase;

                var parameters = param.Parameters;
                if (parameters == null)
                {
                    return;
                }

                // Each parameter is read only when its key exists and the value has the expected
                // type; otherwise the field keeps its default. Recipients are appended to the
                // existing list rather than replacing it.
                if (parameters.ContainsKey(ApprovedEmailUtils.EmailRecipientsParam) &&
                    parameters[ApprovedEmailUtils.EmailRecipientsParam] is IEnumerable<AccountEmailInfo>)
                {
                    var list = (parameters[ApprovedEmailUtils.EmailRecipientsParam] as IEnumerable<AccountEmailInfo>)
                        .ToList();
                    _emailRecipients.AddRange(list);
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailBackState) &&
                    parameters[ApprovedEmailUtils.EmailBackState] is TortenexNavigationState)
                {
                    _backState = parameters[ApprovedEmailUtils.EmailBackState] as TortenexNavigationState;
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailSelectedTemplateParam) &&
                    parameters[ApprovedEmailUtils.EmailSelectedTemplateParam] is string)
                {
                    _selectedTemplate = parameters[ApprovedEmailUtils.EmailSelectedTemplateParam] as string;
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailSelectedFragmentParam) &&
                    parameters[ApprovedEmailUtils.EmailSelectedFragmentParam] is List<string>)
                {
                    _selectedFragments = parameters[ApprovedEmailUtils.EmailSelectedFragmentParam] as List<string>;
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailEntryModule) &&
                    parameters[ApprovedEmailUtils.EmailEntryModule] is ApprovedEmailEntryModule)
                {
                    _entryPointModule = parameters[ApprovedEmailUtils.EmailEntryModule] as ApprovedEmailEntryModule;
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailPreSelectedProductsParam) &&
                    parameters[ApprovedEmailUtils.EmailPreSelectedProductsParam] is List<string>)
                {
                    _preSelectedProducts =
                        parameters[ApprovedEmailUtils.EmailPreSelectedProductsParam] as List<string>;
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.EmailMultTemplateParam) &&
                    parameters[ApprovedEmailUtils.EmailMultTemplateParam] is List<Tuple<string, List<string>>>)
                {
                    // The type test above guarantees this cast succeeds.
                    _multiTemplates =
                        (List<Tuple<string, List<string>>>)parameters[ApprovedEmailUtils
                            .EmailMultTemplateParam];
                }

                if (parameters.ContainsKey(ApprovedEmailUtils.SavedEmailSummaryParam) &&
                    parameters[ApprovedEmailUtils.SavedEmailSummaryParam] is MSentEmailRowViewModel)
                {
                    _savedEmailSummary = parameters[ApprovedEmailUtils.SavedEmailSummaryParam] as MSentEmailRowViewModel;
                }

                // Accepts any IList of short links and stores a new list built from it.
                if (parameters.TryGetValue(ApprovedEmailUtils.EmailClmPresentationsParam,
                        out object clmShortlinksObj))
                {
                    if (clmShortlinksObj is IList<ShortLinkResult> clmShortlinks)
                    {
                        _clmPresentationShortLinks = clmShortlinks.ToList();
                    }
                }

                //Chcek if the email is saved
                if (param.VMState == SeltaVo.Metadata.eObjectState.Edit)
                {
                    //Check if page is to open a saved email
                    _savedEmail = param.Model as MSentEmail;
                    // Runs before the panels are built, so PrepareSearchTemplatePanel sees
                    // _savedEmail when it creates the edit context. If Model is not an MSentEmail,
                    // _savedEmail stays null and the compose title is used.
                    PrepareEditEmailMode();
                }
                // The recipient panel comes first, so the search tab receives a recipient list
                // whose field view models are already attached.
                PrepareRecipientPanel();
                PrepareSearchTemplatePanel();
            }
        }
        catch (System.Exception ex)
        {
            // The logger is resolved only when an exception occurs.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogWrapper>().WriteException(ex);
        }
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
    }

    /// <summary>
    /// Nothing happens on leaving; the global page reference is cleared in
    /// NavigateBackToPreviousPage and OnUnLoaded.
    /// </summary>
    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
    }

    /// <summary>
    /// When saving drafts is available, shows a Save as Draft / Discard dialog. Otherwise it shows
    /// a yes/no confirmation in which yes navigates back and no keeps the page open.
    /// </summary>
    private void PopupToConfirmExit()
    {
        if (ApprovedEmailUtils.CheckSaveAsDraftAvailability())
        {
            //Check if the preview page is opened
            bool isPreview = EmailTemplateTabs.TabItems.Count(x => x is PreviewEmailTabItem) > 1;

            string catalog = MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL_V;

            string title = isPreview
                ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAILS_CONFIRM_TITLE,
                    catalog, "Unsent Emails")
                : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CONFIRM_TITLE,
                    catalog, "Unsent Email");

            string message = isPreview
                ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CLOSE_MULTIPLE,
                    catalog, "There are unsent emails. How would you like to proceed?")
                : MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CLOSE,
                    catalog, "There is an unsent email. How would you like to proceed?");

            var warning = new TortenexWarning(title, message,
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD,
                    MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard"),
                async (obj, arg) => await ConfirmAndSaveDraftsOnExitAsync(),
                (obj, arg) => { NavigateBackToPreviousPage(); },
                showCommandsSeparator: true);
            // The early return keeps the yes/no confirmation below from also appearing.
            warning.Show();
            return;
        }

        var confirm = new TortenexWarningYesNo(
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_UNSENT_EMAIL_CONFIRM,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "There are unsent emails. Are you sure you want to close the window?"),
            (obj, arg) => { NavigateBackToPreviousPage(); },
            null);
        // The confirmation is shown anchored to the cancel button.
        confirm.Show(CancelButton);
    }

    /// <summary>
    /// If any preview has a scheduled time, the user is warned that a draft drops it: Save as Draft
    /// saves with true, and Go Back does nothing. Without scheduled previews it saves at once with
    /// false.
    /// </summary>
    private async Task ConfirmAndSaveDraftsOnExitAsync()
    {
        bool hasScheduled = EmailTemplateTabs.TabItems
            .OfType<PreviewEmailTabItem>()
            .Select(x => x.ItemCtrl.DataContext)
            .OfType<VMPreviewEmail>()
            .Any(x => x.ScheduledTime.HasValue);

        if (hasScheduled)
        {
            string title = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft");
            string message = MessageManager.getMessageCatalogWithDefault(
                MessageCatalogConstants.MSG_APPROVEDEMAIL_DRAFT_REMOVE_SCHEDULED_DATETIME__V,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL,
                "Saving this email as a draft will remove the scheduled send date and time.");
            string btnSave = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAVE_AS_DRAFT,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Save as Draft");
            string btnBack = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back");
            var warning = new TortenexWarning(title, message, btnSave, btnBack,
                async (obj, arg) => await SaveDraftsAndCloseAsync(true),
                (obj, arg) => { },
                showCommandsSeparator: true);
            warning.Show();
        }
        else
        {
            await SaveDraftsAndCloseAsync(false);
        }
    }

    /// <summary>
    /// Saves all drafts, waits 50 ms, then leaves the page, so navigation happens only after the
    /// save tasks complete.
    /// </summary>
    private async Task SaveDraftsAndCloseAsync(bool skipScheduledWarning)
    {
        await SaveAllAsDraftAsync(skipScheduledWarning);
        await Task.Delay(TimeSpan.FromMilliseconds(50));
        NavigateBackToPreviousPage();
    }

    /// <summary>
    /// Brackets the concurrent saves with BeginBatchSave and EndBatchSave on the shared
    /// coordinator; EndBatchSave follows the completion of every save task. Only preview tabs whose
    /// control DataContext is a VMPreviewEmail are saved.
    /// </summary>
    private async Task SaveAllAsDraftAsync(bool skipScheduledWarning)
    {
        var coordinator = CommonServiceLocator.ServiceLocator.Current.GetInstance<EmailSaveNotificationCoordinator>();
        coordinator.BeginBatchSave();

        await Task.WhenAll(EmailTemplateTabs.TabItems
            .OfType<PreviewEmailTabItem>()
            .Select(x => x.ItemCtrl.DataContext)
            .OfType<VMPreviewEmail>()
            .Select(async vm => await vm.SaveAsDraftAsync(skipScheduledWarning)));

        coordinator.EndBatchSave();
    }

    /// <summary>
    /// Any open preview tab counts as pending, whether or not it was edited.
    /// </summary>
    private bool PendingEmails()
    {
        return EmailTemplateTabs.TabItems.Any(x => x is PreviewEmailTabItem);
    }

    /// <summary>
    /// Leaves the page. With no back state and a sent_email__v entry from Peek, it calls GoBack.
    /// Otherwise it pops and then goes to the peeked state (no back state), the media library, or a
    /// freshly built view model for PageType. A back state with neither of those set only pops.
    /// </summary>
    private void NavigateBackToPreviousPage()
    {
        //Destroy the Email Page object in ApprovedEmailUtils
        ApprovedEmailUtils.ApprovedEmailPageObject = null;

        // Get the state of the next page after current.
        TortenexNavigationState nextState = _navigationService.Peek();
        if (_backState == null && "sent_email__v" == nextState.SObject)
        {
            _navigationService.GoBack();
        }
        else
        {
            _navigationService.Pop();
            if (_backState == null)
            {
                _navigationService.NavigateTo(nextState);
            }
            else if (_backState.NavigateToMediaLibrary)
            {
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>()
                    .NavigateToMediaLibrary(false);
            }
            else if (_backState.PageType != null)
            {
                var builder = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
                var vm = builder.CreateInstance(_backState.ModelId, _backState.SObject, _backState.RecordType,
                    _backState.State, null);
                _navigationService.Navigate(_backState.PageType, vm);
            }
        }
    }

    /// <summary>
    /// The edit-mode exit dialog: Discard Changes navigates back, and Go Back has no handler, so
    /// the page stays open.
    /// </summary>
    private void PopupToConfirmExitOnEdit()
    {
        var warning = new TortenexWarning(
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CONFIRM_TITLE,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Unsent Email"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNSENT_EMAIL_CLOSE,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "There is an unsent email. How would you like to proceed?"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_APPROVEDEMAIL_DISCARD_CHANGES,
                MessageCatalogConstants.MSG_CAT_APPROVED_EMAIL, "Discard Changes"),
            MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_GO_BACK,
                MessageCatalogConstants.MSG_CAT_COMMON, "Go Back"),
            (obj, arg) => { NavigateBackToPreviousPage(); },
            null,
            showCommandsSeparator: true);

        warning.Show();
    }

    /// <summary>
    /// True when any preview view model reports IsEditSaved; CancelButton_Click checks this first.
    /// </summary>
    private bool IsEditSavedMode()
    {
        return EmailTemplateTabs.TabItems.OfType<PreviewEmailTabItem>().Select(x => x.ItemCtrl.DataContext).OfType<VMPreviewEmail>().Any(x => x.IsEditSaved);
    }

    /// <summary>
    /// Recomputes the title now that _savedEmail is set and hides the tab headers, so the user
    /// cannot switch tabs in edit mode.
    /// </summary>
    private void PrepareEditEmailMode()
    {
        PageTitle = GetEmailPageTitle();
        EmailTemplateTabs.IsTabViewHeaderVisible = false;
    }

    /// <summary>
    /// Activates the first preview when more than one tab exists, otherwise the search tab if it is
    /// present, otherwise whatever single tab there is. E.g. search plus two previews activates the
    /// first preview.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        List<TortenexTabItem> tabItems = EmailTemplateTabs.Items.ToList();
        if (tabItems != null && tabItems.Count > 1)
        {
            EmailTemplateTabs.SetActive(tabItems[1]);
        }
        else if (tabItems.Contains(_searchTemplateTab))
        {
            EmailTemplateTabs.SetActive(_searchTemplateTab);
        }
        else if (tabItems.Count > 0)
        {
            EmailTemplateTabs.SetActive(tabItems[0]);
        }
    }

    /// <summary>
    /// Clears the global reference and detaches from the search tab, which would otherwise keep a
    /// reference to this page through its event.
    /// </summary>
    private void OnUnLoaded(object sender, RoutedEventArgs e)
    {
        //Destroy the Email Page object in ApprovedEmailUtils
        ApprovedEmailUtils.ApprovedEmailPageObject = null;
        // Unhook from EntryCountChanged to avoid holding the page alive.
        if (_searchTemplateTab != null)
        {
            _searchTemplateTab.EntryCountChanged -= OnEntryCountChanged;
        }
    }

    /// <summary>
    /// Returns null for an empty id; otherwise the recipient panel builds the refresh action for
    /// that account.
    /// </summary>
    public ActionWithParameters EmailRecipientPanelRefresh(string acctId)
    {
        if (string.IsNullOrEmpty(acctId))
        {
            return null;
        }

        return EmailTemplateTabs.RecipientPanelCtrl.ActionWithParameters_RefreshActionAfterResolve(acctId);
    }

    /// <summary>
    /// These handlers stay attached until the tab control raises TabCtrlUnloaded.
    /// </summary>
    private void SetupTabCtrlEvents()
    {
        EmailTemplateTabs.ItemAdded += EmailTemplateTabs_TabItemAdded;
        EmailTemplateTabs.ItemRemoved += EmailTemplateTabs_TabItemRemoved;
        EmailTemplateTabs.TabCtrlUnloaded += EmailTemplateTabs_TabCtrlUnloaded;
    }

    private void EmailTemplateTabs_TabCtrlUnloaded(object sender, System.EventArgs e)
    {
        EmailTemplateTabs.ItemAdded -= EmailTemplateTabs_TabItemAdded;
        EmailTemplateTabs.ItemRemoved -= EmailTemplateTabs_TabItemRemoved;
        EmailTemplateTabs.TabCtrlUnloaded -= EmailTemplateTabs_TabCtrlUnloaded;
    }

    /// <summary>
    /// Unregisters the removed tab from the mediator and, for a template tab, clears its highlight
    /// in the search tab. When only one tab remains, the search tab is activated.
    /// </summary>
    private void EmailTemplateTabs_TabItemRemoved(object sender, TortenexTabCtrlEventArgs e)
    {
        // Remove tab items from client list
        _mediator.RemoveClient(e.Item as IEmailMediatorClient);
        if (e.Item is IContainEmailTemplateId)
        {
            // Reset the background colors for Template Names in the Search Template tab.
            var templateId = (e.Item as IContainEmailTemplateId).EmailTemplateId;
            _searchTemplateTab.UnselectTemplate(templateId);
        }

        if (EmailTemplateTabs.Items.Count() == 1 && _searchTemplateTab != null)
        {
            // For test scenarios where the page is unloaded / in between loaded states when this event fires.

            // Switch to search template tab user removed last preview tab.
            EmailTemplateTabs.SetActive(_searchTemplateTab);
        }
    }

    /// <summary>
    /// Every added tab, the search tab included, becomes a mediator client and gets the default
    /// delete button.
    /// </summary>
    private void EmailTemplateTabs_TabItemAdded(object sender, TortenexTabCtrlEventArgs e)
    {
        _mediator.AddClient(e.Item as IEmailMediatorClient);

        // Assign delete buttons to all new tabs.
        e.Item.DeleteButton = EmailTemplateTabs.DefaultDeleteButton();
    }

    /// <summary>
    /// Mediator callback: stores a copy of the recipients and the selection; preview tabs opened
    /// afterwards receive these values.
    /// </summary>
    public void RecipientChanged(IEnumerable<AccountEmailInfo> accounts, AccountEmailInfo selected)
    {
        _emailRecipients = accounts.ToList();
        _selectedAccount = selected;
    }

    /// <summary>
    /// Alerts from the mediator are ignored by the page.
    /// </summary>
    public void AlertOccurs(IEnumerable<EmailPageAlert> alerts)
    {
    }

    /// <summary>
    /// Refreshes the first recipient whose account id matches and returns the page's own list
    /// instance. The out value is null when no recipient matches.
    /// </summary>
    public List<AccountEmailInfo> UpdateEmailRecipients(string acctId, out AccountEmailInfo upDated)
    {
        upDated = _emailRecipients.FirstOrDefault(x => x.Account.id == acctId);
        if (upDated != null)
        {
            upDated.RefreshAccountInfo();
        }

        return _emailRecipients;
    }

    /// <summary>
    /// Adding opens at most one preview per template. The stored fragments go only to the first tab
    /// added this way and are cleared afterwards. The new tab is activated when it is the template
    /// requested at navigation. Removing deletes every tab showing that template.
    /// </summary>
    public void EmailTemplateListChanged(string templateId, bool add)
    {
        if (add)
        {
            if (GetTabContainsTemplateId(templateId) != null)
            {
                // Don't open multiple preview tabs with the same template.
                return;
            }

            // This path also passes the CLM short links to the preview; the initial tabs opened in
            // PrepareSearchTemplatePanel do not get them.
            var emailTabItem = new PreviewEmailTabItem(_selectedAccount, _emailRecipients, templateId,
                _mediator, EmailTemplateTabs, _selectedFragments, _entryPointModule, null, _clmPresentationShortLinks);

            _selectedFragments = null;
            EmailTemplateTabs.AddTabItem(emailTabItem);

            if (!string.IsNullOrEmpty(_selectedTemplate) && _selectedTemplate.Equals(templateId))
            {
                EmailTemplateTabs.SetActive(emailTabItem);
            }
        }
        else
        {
            var tabs = GetTabsContainsTemplateId(templateId);
            if (tabs != null && tabs.Count > 0)
            {
                foreach (var item in tabs)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        EmailTemplateTabs.DeleteTabItem(item);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Return the id of the first tab containing the specified template id.
    /// </summary>
    /// <param name="templateId"></param>
    /// <returns></returns>
    private string GetTabContainsTemplateId(string templateId)
    {
        // Matches template ids by string equality and returns the first match's tab id, or null
        // when no tab shows the template.
        var tab = EmailTemplateTabs.TabItems.Where(x => x is IContainEmailTemplateId)
            .FirstOrDefault(y => (y as IContainEmailTemplateId).EmailTemplateId == templateId);

        return tab == null ? null : tab.Id;
    }

    /// <summary>
    /// Return all tabs contaning the specified template id.
    /// </summary>
    /// <param name="templateId">The specified email template id.</param>
    /// <returns>The list of tab ids.</returns>
    private List<string> GetTabsContainsTemplateId(string templateId)
    {
        // Never returns null; matching tabs with a null or empty id are left out.
        var result = new List<string>();
        var tabs = EmailTemplateTabs.TabItems
            .Where(x => x is IContainEmailTemplateId && (x as IContainEmailTemplateId).EmailTemplateId == templateId)
            .ToList();
        if (tabs != null && tabs.Count > 0)
        {
            foreach (var tab in tabs)
            {
                if (tab != null && !string.IsNullOrEmpty(tab.Id))
                {
                    result.Add(tab.Id);
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Template selection changes need no action from the page.
    /// </summary>
    public void SelectedTemplateChanged(string templateId)
    {
    }

    /// <summary>
    /// Any edit notification, saved or discarded, closes the page; the arguments are not used.
    /// </summary>
    public void EmailEdited(string emailId, bool isDiscarded)
    {
        NavigateBackToPreviousPage();
    }

    /// <summary>
    /// Edit mode takes precedence over pending previews, and with neither the page closes without
    /// asking.
    /// </summary>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // If saved email,
        if (IsEditSavedMode())
        {
            //Check unsent email if current email is saved email, and is edited
            PopupToConfirmExitOnEdit();
        }
        //if exisits any unsended emails, popup a confirm dialog
        else if (PendingEmails())
        {
            PopupToConfirmExit();
        }
        else
        {
            NavigateBackToPreviousPage();
        }
    }
}
