/*
 * Builds the in-memory page model and the pieces of UI for one record screen from a
 * DescribePageConfigBase. InitControls turns the describe data into sections, related lists and
 * control sections, and then resolves the page's layout rules against the fields and lists it just
 * created. The title bar, the sunrise bar, the app bar buttons and the action flyout are assembled
 * according to VMState, so a record in view mode gets back, more and flyout actions, while edit
 * and create get cancel and save. Validation errors reach the screen through a handler on
 * DataContext.RecordErrors that shows or hides an info bar or an overlay banner. SetDataContext
 * should run before InitControls and before the title bar is built, because those steps read
 * DataContext and VMState, and Cleanup undoes the wiring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Sync;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.View.Controls;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using RelativeSource = Microsoft.UI.Xaml.Data.RelativeSource;
using Tortenex.CrmDesktop.Views;
using SeltaVo.Utils;
using SeltaVo.Shared;

namespace SeltaVo.View
{
    /// <summary>
    /// Base page for a record. Subclasses change behaviour by overriding the virtual builders and
    /// the empty hooks, and the shared state is DataContext, VMState and the lists of built
    /// sections, related lists and buttons.
    /// </summary>
    public class TortenexPage
    {
        #region Members
        /// <summary>
        /// Objects named here get no layout rules at all. InitLayoutRules compares
        /// DescribePage.ObjectName against these entries by exact string match.
        /// </summary>
        readonly string[] LayoutRuleExcludedObjects =
        {
            "action_item__v", "call_clickstream__v", "call2_detail__v",
            "call2_discussion__v", "call2_expense__v", "call_followup_task__v",
            "call_followup_template__v", "call2_key_message__v", "call_objective__v",
            "call2_sample__v", "call2__v", "dcr_field_type__v", "expense__v",
            "inventory_monitoring__v", "inventory_monitoring_line__v", "medical_discussion__v",
            "medical_event__v", "medical_inquiry_fulfillment_response__v", "medical_inquiry_fulfillment__v",
            "medical_inquiry__v", "order_line__v", "order__v", "question_response__v",
            "survey_question__v", "survey__v", "survey_target__v", "sample_inventory__v"
        };

        /// <summary>
        /// Resolved through the service locator when the page is created, because field
        /// initializers run before the constructor body. DisplayButton uses it for the create and
        /// update permission checks on clone__v and submit__v.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Rebuilt by InitLayoutRules, which adds one entry for each valid describe rule. It is
        /// cleared first, so it stays empty for excluded objects.
        /// </summary>
        public List<LayoutRule> LayoutRules { get; } = new List<LayoutRule>();

        /// <summary>
        /// Cleanup empties this list and the custom button list below.
        /// </summary>
        IList<ButtonBase> _standardBtns = new List<ButtonBase>();

        internal IList<ButtonBase> StandardButtons
        {
            get { return _standardBtns; }
        }

        IList<ButtonBase> _customdBtns = new List<ButtonBase>();

        internal IList<ButtonBase> CustomButtons
        {
            get { return _customdBtns; }
        }

        /// <summary>
        /// Holds only sections that CreateTortenexSection actually returned, and each one has
        /// already run its own InitControls. InitControls clears and refills it.
        /// </summary>
        IList<TortenexSection> _vsections = new List<TortenexSection>();

        internal IList<TortenexSection> VSections
        {
            get { return _vsections; }
        }

        /// <summary>
        /// One entry per describe related list. Layout rules match these by section name, and
        /// RefreshRelatedLists matches them by child object name.
        /// </summary>
        IList<TortenexRelatedList> _vRelatedLists = new List<TortenexRelatedList>();

        public IList<TortenexRelatedList> VRelatedLists
        {
            get { return _vRelatedLists; }
        }

        /// <summary>
        /// Control sections built alongside the related lists. Cleanup tears down their page fields
        /// the same way it does for ordinary sections.
        /// </summary>
        public List<TortenexControlSection> VControls { get; } = new List<TortenexControlSection>();
        #endregion
        /// <summary>
        /// The record's view model. Most builders and handlers read it directly, so it should be
        /// set through SetDataContext before the UI is built.
        /// </summary>
        public VMBase DataContext { get; set; }
        private int _automationCounter;
        /// <summary>
        /// Maps a record id to a sequential index string handed out by GetAutomationIndex, so the
        /// same record always gets the same index on this page.
        /// </summary>
        private Dictionary<string, string> _automationIdMap = new Dictionary<string, string>();
        /// <summary>
        /// Banner container, used only in overlay mode. RecordErrors_CollectionChanged toggles its
        /// Visibility.
        /// </summary>
        private Microsoft.UI.Xaml.Controls.ListViewItem _validationErrorBannerContainer;
        /// <summary>
        /// Info bar, used only outside overlay mode. RecordErrors_CollectionChanged opens and
        /// closes it.
        /// </summary>
        private ValidationErrorInfoBar _validationErrorInfoBar;

        public double PageWidth { get; set; }

        /// <summary>
        /// Source of the sections, related lists, controls, buttons, layout rules and object name
        /// that this page works from.
        /// </summary>
        public DescribePageConfigBase DescribePage { get; set; }

        /// <summary>
        /// Only stores the describe config. Nothing is built until InitControls runs.
        /// </summary>
        public TortenexPage(DescribePageConfigBase descr)
        {
            IsCustomTortenexMenuBar = false;
            DescribePage = descr;
        }

        /// <summary>
        /// Builds the sections first, then, unless the caller asks otherwise, the related lists and
        /// control sections, and last of all the layout rules that refer to both.
        /// </summary>
        public virtual void InitControls(bool withoutRelatedLists)
        {
            _vsections.Clear();

            foreach (var descSection in DescribePage.VSections)
            {
                // CreateTortenexSection may return null, and those describe sections are skipped
                // without adding an entry.
                TortenexSection section = descSection.CreateTortenexSection(this);
                if (section != null)
                {
                    section.InitControls();
                    _vsections.Add(section);
                }
            }

            // With withoutRelatedLists true, the related lists and control sections from any
            // earlier call are kept as they are, and the layout rules are then matched against
            // those older lists.
            if (!withoutRelatedLists)
            {
                InitRelatedListsAndControls();
            }

            InitLayoutRules(); // Must be after Sections and RelatedLists have been init
        }

        /// <summary>
        /// For each describe rule, creates a LayoutRule and links its names to live objects: hidden
        /// section names to section objects, field names to VM fields for hiding, read-only and
        /// required, and section names to related lists. For example, a rule whose FieldsToHide
        /// contains "status__v" picks up the VM field of every page field whose describe name is
        /// "status__v".
        /// </summary>
        private void InitLayoutRules()
        {
            LayoutRules.Clear();
            // LayoutRules has already been cleared at this point, so an excluded object ends up
            // with no rules.
            if (LayoutRuleExcludedObjects.Contains(DescribePage.ObjectName))
            {
                // Do not support LayoutRule
                return;
            }
            foreach (var ruleItem in DescribePage.LayoutRules)
            {
                var rule = new LayoutRule(ruleItem, DescribePage.Layout);
                // Invalid rules are dropped entirely and never reach LayoutRules.
                if (!rule.IsValid)
                {
                    continue;
                }

                foreach (var section in _vsections)
                {
                    // A section is matched by the name of its describe section. A section that
                    // matches gets hidden as a whole.
                    if (rule.DescribeLayoutRule.SectionsToHide.Contains(section.DescribeSection.DescrSection.Name))
                        rule.SectionsToHide.Add(section);
                    foreach (var field in section.PageFields)
                    {
                        if (field == null) // Field could be null if its object does not exist, not accessible
                        {
                            continue;
                        }

                        // A missing describe gives a null name through the null-conditional
                        // operator. Rules are keyed by name but act on the VM field, so a field
                        // that fails the IsNothing check or has no VM field cannot be linked and
                        // is skipped.
                        var name = field.GetDescribe()?.GetFieldName();
                        if (name.IsNothing(true))
                        {
                            continue;
                        }
                        var vm = field.GetVMField();
                        if (vm == null)
                        {
                            continue;
                        }
                        // These three checks are independent, so one field can be hidden,
                        // read-only and required within the same rule.
                        if (rule.DescribeLayoutRule.FieldsToHide.Contains(name))
                            rule.FieldsToHide.Add(vm);
                        if (rule.DescribeLayoutRule.DisplayedAsReadOnlyFields.Contains(name))
                        {
                            rule.ReadOnlyFields.Add(vm);
                        }
                        if (rule.DescribeLayoutRule.DisplayedAsRequiredFields.Contains(name))
                        {
                            rule.RequiredFields.Add(vm);
                        }
                    }
                }

                foreach (var relatedList in _vRelatedLists)
                {
                    // A related list is hidden by the name of its describe control's section. The
                    // explicit cast assumes that section is a DescribeLayoutSection.
                    if (rule.DescribeLayoutRule.SectionsToHide.Contains(((DescribeLayoutSection)relatedList.DescribeControl.DescrSection)?.Name))
                    {
                        rule.RelatedListToHide.Add(relatedList);
                    }
                }
                // The rule is kept even when it matched nothing on this page.
                LayoutRules.Add(rule);
            }
        }

        /// <summary>
        /// Empty in the base class. Subclasses override it to react once the VM fields exist.
        /// </summary>
        public virtual void OnVMFieldsInitialized()
        {
        }

        /// <summary>
        /// Passes DataContext into every related list at creation time, so the view model must
        /// already be set. A null describe control, or one that does not produce a
        /// TortenexControlSection, is skipped.
        /// </summary>
        protected virtual void InitRelatedListsAndControls()
        {
            _vRelatedLists.Clear();
            foreach (var descRelatedList in DescribePage.VRelatedLists)
            {
                _vRelatedLists.Add(TortenexRelatedList.CreateInstance(descRelatedList, this.DataContext, this));
            }
            
            VControls.Clear();
            foreach (var descControl in DescribePage.VControls)
            {
                if (descControl != null && descControl.CreateTortenexSection(this) is TortenexControlSection section)
                {
                    section.InitControls();
                    VControls.Add(section);
                }
            }
        }

        /// <summary>
        /// Only in view mode, rebuilds the flyout items in this order: Go Online, Copy, Edit,
        /// Delete. The result is stored as DataContext.ActionFlyoutVM. In edit or create mode the
        /// existing ActionFlyoutVM is left untouched.
        /// </summary>
        internal virtual void InitVMActionFlyout()
        {
            if (ViewMode)
            {
                var items = new List<ActionItem>();

                // Go Online needs a model whose id is shorter than 20 characters and a page that
                // was not opened with a "ParentCallReport" parameter. For example, an 18-character
                // id qualifies, but a 36-character one does not.
                if (DataContext?.Model != null && DataContext.Model.id.Length < 20 && !this.DataContext.Parameters.ContainsKey("ParentCallReport"))
                {
                    // Setup the Go Online action item
                    var excludedObjectsList = new List<string>()
                    {
                        "call2__v",
                        "key_message__v"
                    };
                    // call2__v and key_message__v records never get Go Online, even when the id
                    // and parameter checks pass.
                    if (!excludedObjectsList.Contains(DataContext.SObjectName))
                    {
                        var goOnlineAction = new ActionItem()
                        {
                            Key = "GO_ONLINE",
                            DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"),
                            CommandPath = "GoOnlineCommand",
                            CommandParameter = "PlacementTargetButton",
                            DSButtonStyle = DSButtonStyle.Default,
                            DSButtonType = DSButtonType.Standard
                        };
                        items.Add(goOnlineAction);
                    }
                }

                // Setup the Copy (clone__v) action item
                var cloneButton = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "clone__v");
                // Copy needs the clone__v action, a command binding on it, and DisplayButton's
                // approval. Its label is the describe label, or the catalog "Copy" text when that
                // label is empty.
                if (cloneButton != null &&
                    cloneButton.CommandBinding != null &&
                    DisplayButton(cloneButton.DescribeLayoutAction))
                {
                    var cloneAction = new ActionItem()
                    {
                        Key = "Clone",
                        DisplayName = string.IsNullOrEmpty(cloneButton.DescribeLayoutAction.Label) ? MessageManager.getMessageCatalogWithDefault("copy__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Copy") : cloneButton.DescribeLayoutAction.Label,
                        CommandPath = cloneButton.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Standard
                    };
                    items.Add(cloneAction);
                }

                // Setup the Edit (edit__v) action item
                var editButton = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");
                // Edit always takes its label from the catalog and ignores the describe label. Its
                // command path comes from the action's binding.
                if (editButton != null &&
                    editButton.CommandBinding != null &&
                    DisplayButton(editButton.DescribeLayoutAction))
                {
                    var editAction = new ActionItem()
                    {
                        Key = "Edit",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "EDIT"),
                        CommandPath = editButton.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Standard
                    };
                    items.Add(editAction);
                }

                // Setup the Delete (delete__v) action item
                var deleteBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "delete__v");
                // Delete needs no command binding. It runs DeleteBtn_Click, which asks the view
                // model to confirm the delete, and it is shown in red.
                if (deleteBtn != null &&
                    DisplayButton(deleteBtn.DescribeLayoutAction))
                {
                    var deleteAction = new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, "Delete"),
                        ActionItemClick = this.DeleteBtn_Click,
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Default,
                        DSButtonType = DSButtonType.Standard
                    };
                    items.Add(deleteAction);
                }

                // Replaced on every call. ConstructTitlebar later counts these items to decide
                // whether to show the more button.
                DataContext.ActionFlyoutVM = new VMActionItems(DataContext, items);
            }
        }

        /// <summary>
        /// Appends the page's current flyout items to the caller's list, but only in view mode and
        /// only when the flyout view model and its items exist.
        /// </summary>
        internal void AddDefaultItemsForActionFlyout(ref List<ActionItem> items)
        {
            if (ViewMode && DataContext?.ActionFlyoutVM?.ActionItems != null)
            {
                foreach (ActionItem item in DataContext.ActionFlyoutVM.ActionItems)
                {
                    items.Add(item);
                }
            }
        }
        /// <summary>
        /// Appends the items that ConstructTitlebar stored for the right panel, under the same
        /// view-mode condition.
        /// </summary>
        internal void AddDefaultItemForTitlebarRightPanel(ref List<ActionItem> items)
        {
            if (ViewMode && DataContext?.TitleBarRightPanelActionsVM?.ActionItems != null)
            {
                foreach (ActionItem item in DataContext.TitleBarRightPanelActionsVM.ActionItems)
                {
                    items.Add(item);
                }
            }
        }

        #region Build Layout UI
        /// <summary>
        /// Returns null in the base class, meaning there are no extra elements. Overrides may
        /// return content.
        /// </summary>
        public virtual UIElement BuildExtraElements()
        {
            return null;
        }
        public virtual UIElement BuildExtraElementsForView()
        {
            return null;
        }
        #endregion

        #region Titlebar
        /// <summary>
        /// Gets the bar and then attaches a VMSunrisebar whose ParentVM is this page's view model.
        /// </summary>
        public TortenexSunrisebar BuildTortenexSunrisebar(CachedSunrisebarType type, string recordTypeId, string objId = null, bool? kol = null)
        {
            TortenexSunrisebar sunrisebar = BuildSunriseHeadersbar(type, recordTypeId, objId, kol);
            SetSunrisebarParentDataContext(sunrisebar, this.DataContext);
            return sunrisebar;
        }        
        
        /// <summary>
        /// InitVMActionFlyout has to run before ConstructTitlebar, because ConstructTitlebar only
        /// adds the more button when ActionFlyoutVM already has items.
        /// </summary>
        public TortenexTitlebar BuildTortenexTitlebar(CachedTitlebarType type)
        {
            InitVMActionFlyout();
            TortenexTitlebar titleBar = BuildTitlebar(type);
            TitlebarUtils.SetTitlebarParentDataContext(titleBar, this.DataContext);
            ConstructTitlebar(titleBar);
            return titleBar;
        }

        /// <summary>
        /// Same steps as the overload above, but for a bar the caller already has. It also stamps
        /// that bar with the current record id.
        /// </summary>
        public TortenexTitlebar BuildTortenexTitlebar(TortenexTitlebar bar)
        {
            InitVMActionFlyout();
            TitlebarUtils.SetTitlebarParentDataContext(bar, this.DataContext);
            ConstructTitlebar(bar);
            bar.SObjectId = this.DataContext?.Model?.id;
            return bar;
        }
        /// <summary>
        /// Asks TitlebarUtils for a bar keyed by the type and the current model id, which is null
        /// when there is no model.
        /// </summary>
        internal virtual TortenexTitlebar BuildTitlebar(CachedTitlebarType type)
        {
            return TitlebarUtils.GetTitlebar(type, this.DataContext?.Model?.id);
        }

        internal virtual TortenexSunrisebar BuildSunriseHeadersbar(CachedSunrisebarType type, string recordTypeId, string objId = null, bool? kol = null)
        {
            TortenexSunrisebar sunrisebar = SunrisebarUtils.GetSunrisebar(type, recordTypeId, objId, kol);
            // Edit and create modes hide the sunrise bar.
            if (IsEditMode)
                sunrisebar.IsSunrisebarVisible = false;
            return sunrisebar;
        }

        internal void SetSunrisebarParentDataContext(TortenexSunrisebar sunrisebar, TortenexObservableObject parentVM)
        {

            if (sunrisebar == null || parentVM == null)
                return;

            // An existing VMSunrisebar is reused. Any other context, or none, is replaced with a
            // new one before ParentVM is set.
            if (sunrisebar.DataContext == null || !(sunrisebar.DataContext is VMSunrisebar))
                sunrisebar.DataContext = new VMSunrisebar();
            (sunrisebar.DataContext as VMSunrisebar).ParentVM = parentVM;
        }

        /// <summary>
        /// The command is bound by path, so it resolves against whatever DataContext the button
        /// inherits from where it is placed.
        /// </summary>
        protected virtual Button buildTitleBackButton()
        {
            DSButton backButton = new DSButton()
            {
                DSButtonType = DSButtonType.StandardOutline,
                DSIconType = DSIconType.ArrowLeftBold,
                DSButtonStyle = DSButtonStyle.Tertiary,
            };
            Binding b = new Binding()
            {
                Path = new PropertyPath("GobackCommand"),
                Mode = BindingMode.OneWay
            };
            backButton.SetBinding(Button.CommandProperty, b);
            AutomationProperties.SetItemType(backButton, "TortenexBackButton");
            return backButton;
        }

        /// <summary>
        /// The Self binding makes the button its own command parameter. MoreButton_Tapped hangs the
        /// action flyout on the button that was clicked.
        /// </summary>
        protected virtual ActionItem buildTitleMoreButton()
        {
            return new ActionItem()
            {
                ActionItemClick = MoreButton_Tapped,
                CommandParameterBinding = new Binding()
                {
                    RelativeSource = new RelativeSource
                    {
                        Mode = RelativeSourceMode.Self
                    }
                },
                DSButtonStyle = DSButtonStyle.TertiaryHighEmphasis,
                DSButtonType = DSButtonType.StandardNoLabel,
                DisplayName = VaultCrmCommonMessageManager.ActionsMessage,
                FontIconGlyph = "\uE972",
                FontIconSize = 12
            };
        }

        protected virtual ActionItem buildSaveAndCreateActionItem(string label)
        {
            return new ActionItem()
            {
                ActionItemClick = SaveAndCreate_Tapped,
                DisplayName = label,
                DSButtonType = DSButtonType.Standard,
                DSButtonStyle = DSButtonStyle.Accent
            };
        }

        /// <summary>
        /// Used as the first right-panel item in edit mode. It runs Commandcancel__v by command
        /// path.
        /// </summary>
        protected virtual ActionItem buildTitleCancelItem()
        {
            return new ActionItem()
            {
                CommandPath = "Commandcancel__v",
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"),
                DSButtonType = DSButtonType.Standard,
                DSButtonStyle = DSButtonStyle.Accent
            };
        }

        /// <summary>
        /// Binds through ParentVM, so the DataContext it inherits needs to expose a ParentVM that
        /// has Commandcancel__v.
        /// </summary>
        protected virtual Button buildTitleCancelButton()
        {
            var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            Button cancelBtn = new Button()
            {
                Content = message,
                Margin = new Thickness(16, 0, 0, 0),
                Style = Application.Current.Resources["BorderlessButtonStyle"] as Style
            };
            Binding b = new Binding()
            {
                Path = new PropertyPath("ParentVM.Commandcancel__v"),
                Mode = BindingMode.OneWay
            };
            cancelBtn.SetBinding(Button.CommandProperty, b);
            AutomationProperties.SetName(cancelBtn, message);
            AutomationProperties.SetItemType(cancelBtn, "TortenexTextButton");
            return cancelBtn;
        }

        protected virtual ActionItem buildTitleOverlayDoneButton()
        {
            return new ActionItem()
            {
                CommandPath = "CloseOverlay",
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DONE, MessageCatalogConstants.MSG_CAT_COMMON, "Done"),
                DSButtonStyle = DSButtonStyle.Accent,
                DSButtonType = DSButtonType.Standard
            };
        }

        /// <summary>
        /// Binds CloseOverlay through ParentVM in the same way as the cancel button.
        /// </summary>
        protected virtual Button BuildTitleOverlayCloseButton()
        {
            var message = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CLOSE, MessageCatalogConstants.MSG_CAT_COMMON, "Close");
            Button closeBtn = new Button()
            {
                Content = message,
                Margin = new Thickness(16, 0, 0, 0),
                Style = Application.Current.Resources["BorderlessButtonStyle"] as Style
            };
            Binding b = new Binding()
            {
                Path = new PropertyPath("ParentVM.CloseOverlay"),
                Mode = BindingMode.OneWay
            };
            closeBtn.SetBinding(Button.CommandProperty, b);
            AutomationProperties.SetName(closeBtn, message);
            AutomationProperties.SetItemType(closeBtn, "TortenexTextButton");
            return closeBtn;
        }

        /// <summary>
        /// Uses the click handler instead of a command binding, so that saving goes through
        /// SaveBtnClick's validation and DCR note steps.
        /// </summary>
        protected virtual Button buildTitleSaveButton(string label)
        {
            Button saveButton = new Button()
            {
                Content = label,
                Margin = new Thickness(0, 0, 16, 0),
                Style = Application.Current.Resources["BorderlessButtonStyle"] as Style
            };
            AutomationProperties.SetName(saveButton, label);
            AutomationProperties.SetItemType(saveButton, "TortenexTextButton");
            saveButton.Click += SaveBtnClick;

            return saveButton;
        }

        protected virtual ActionItem buildSaveActionItem(string label)
        {
            return new ActionItem()
            {
                DisplayName = label,
                ActionItemClick = SaveBtnClick,
                DSButtonType = DSButtonType.Standard,
                DSButtonStyle = DSButtonStyle.TertiaryHighEmphasis
            };
        }

        /// <summary>
        /// The click handler reads the clicked button's CommandParameter as the button to anchor
        /// the attachment flyout to.
        /// </summary>
        protected virtual ActionItem buildTitleCameraAttachment(string label)
        {
            return new ActionItem()
            {
                DisplayName = label,
                ActionItemClick = AddAttachmentButton_Click,
                CommandParameter = "PlacementTargetButton",
                DSButtonType = DSButtonType.Standard,
                DSButtonStyle = DSButtonStyle.Default
            };
        }

        /// <summary>
        /// Builds a fresh flyout on every click, attaches it to the anchor button and shows it
        /// straight away.
        /// </summary>
        private void AddAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn.CommandParameter != null)
            {
                var placementTargetButton = btn.CommandParameter as Button;
                var flyout = new Flyout(){AreOpenCloseAnimationsEnabled = false};
                flyout.FlyoutPresenterStyle = Application.Current.Resources["MoreButtonFlyoutStyle"] as Microsoft.UI.Xaml.Style;
                {
                    // The list gets only the attachment sources that are available right now, so
                    // it may be empty.
                    var items = CreateAttachmentActionItems();
                    var actionItemList = new Controls.ActionItemListCtrl();
                    actionItemList.PlacementTargetButton = placementTargetButton;
                    actionItemList.DataContext = items;
                    flyout.Content = actionItemList;
                };

                FlyoutBase.SetAttachedFlyout(placementTargetButton, flyout);
                FlyoutBase.ShowAttachedFlyout(placementTargetButton);
            }
        }

        /// <summary>
        /// Adds Capture Photo only when the camera check passes, and Photo Library only when file
        /// photo attach is enabled. Either, both or neither may appear, and the page itself is set
        /// as ActionObject.
        /// </summary>
        private VMActionItems CreateAttachmentActionItems()
        {
            var items = new List<ActionItem>();
            if (Utils.PhotoAttachmentHelpers.IsWindowsCameraInstalled())
            {
                items.Add(new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("CAPTURE_PHOTO", MessageCatalogConstants.MSG_CAT_IPAD, "Capture Photo"),
                    CommandPath = "Commandattachfromcamera__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Standard
                });
            }

            if (Utils.PhotoAttachmentHelpers.IsFilePhotoAttachEnabled())
            {
                items.Add(new ActionItem
                {
                    DisplayName = MessageManager.getMessageCatalogWithDefault("PHOTO_LIBRARY", MessageCatalogConstants.MSG_CAT_IPAD, "Photo Library"),
                    CommandPath = "Commandattachfromphotolibrary__v",
                    DSButtonStyle = DSButtonStyle.Default,
                    DSButtonType = DSButtonType.Standard
                });
            }
            
            return new VMActionItems(this.DataContext, items)
            {
                ActionObject = this
            };
        }


        [Obsolete]
        protected virtual ActionItem buildTitleSign(string label, bool forFlyout)
        {
            // forFlyout picks the Default style for a flyout entry and the Accent style otherwise.
            return new ActionItem()
            {
                DisplayName = label,
                CommandPath = "Commandsign__v",
                DSButtonStyle = forFlyout ? DSButtonStyle.Default : DSButtonStyle.Accent,
                DSButtonType = DSButtonType.StandardNoBackground,
                DSIconType = DSIconType.Signature
            };
        }

        /// <summary>
        /// The title-bar variant uses an outlined Tertiary button, while the "More" variant below
        /// uses a no-background Default button. Both run the supplied command directly.
        /// </summary>
        protected virtual ActionItem BuildLaunchMediaActionItem(ICommand command, string label)
        {
            return new ActionItem
            {
                DisplayName = label,
                OverrideCommand = command,
                DSIconType = DSIconType.MediaIcon,
                DSButtonType = DSButtonType.StandardOutline,
                DSButtonStyle = DSButtonStyle.Tertiary
            };
        }

        protected virtual ActionItem BuildLaunchMediaMoreActionItem(ICommand command, string label)
        {
            return new ActionItem
            {
                DisplayName = label,
                OverrideCommand = command,
                DSIconType = DSIconType.MediaIcon,
                DSButtonType = DSButtonType.StandardNoBackground,
                DSButtonStyle = DSButtonStyle.Default
            };
        }
        /// <summary>
        /// Same split for signing: an outlined Tertiary button for the bar and a no-background
        /// Default button for the more list.
        /// </summary>
        protected virtual ActionItem BuildSignActionItem(ICommand command, string label)
        {
            return new ActionItem
            {
                DisplayName = label,
                OverrideCommand = command,
                DSIconType = DSIconType.Signature,
                DSButtonType = DSButtonType.StandardOutline,
                DSButtonStyle = DSButtonStyle.Tertiary
            };
        }
        protected virtual ActionItem BuildSignMoreActionItem(ICommand command, string label)
        {
            return new ActionItem
            {
                DisplayName = label,
                OverrideCommand = command,
                DSIconType = DSIconType.Signature,
                DSButtonType = DSButtonType.StandardNoBackground,
                DSButtonStyle = DSButtonStyle.Default
            };
        }

        /// <summary>
        /// Runs Commandsend_email__v by command path. It is meant as a more-list entry with no
        /// background.
        /// </summary>
        protected virtual ActionItem BuildSendEmailMoreActionItem(string label)
        {
            return new ActionItem
            {
                DisplayName = label,
                CommandPath = "Commandsend_email__v",
                DSIconType = DSIconType.Email,
                DSButtonType = DSButtonType.StandardNoBackground,
                DSButtonStyle = DSButtonStyle.Tertiary
            };
        }

        /// <summary>
        /// Throws if the titlebar's DataContext is not a VMTortenexTitlebar. The tooltip repeats the
        /// title because the text does not wrap and may be cut off.
        /// </summary>
        protected virtual TextBlock buildTitleForTitleBar(TortenexTitlebar titlebar)
        {
            // The title is null when ParentVM is not a VMBase, and then both the text and the
            // tooltip are empty.
            var title = ((titlebar.DataContext as VMTortenexTitlebar).ParentVM as VMBase)?.GetTitle();
            
            var titleElm = new TextBlock
            {
                Text = title,
                Style = ResourceLookup.GetTypographyStyle(TypographyThemeResourceKey.HeadlineLarge),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.NoWrap
            };
            ToolTipService.SetToolTip(titleElm, title);
            return titleElm;
        }

        /// <summary>
        /// Visible only when the RecordErrors count converts to visible, and the count is shown on
        /// the button. Each click builds a flyout listing RecordErrors through a 288-wide
        /// ItemsRepeater and assigns it to the clicked DSButton.
        /// </summary>
        protected virtual ActionItem buildTitleErrorButton()
        {
            ActionItem result = new ActionItem()
            {
                DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors"),
                ActionItemClick = (s, e) =>
                {
                    var vm = DataContext;
                    
                    ItemsRepeater items = new ItemsRepeater
                    {
                        Layout = new StackLayout { Orientation = Orientation.Vertical, Spacing = 16 },
                        ItemTemplate = Application.Current.Resources["BodyTextBlockDataTemplate"] as DataTemplate,
                        Width = 288,
                        DataContext = vm
                    };
                    
                    // The binding path is relative to the repeater's DataContext, which is set
                    // above to the page's view model.
                    items.SetBinding(ItemsRepeater.ItemsSourceProperty, new Binding { Path = new PropertyPath("RecordErrors") });

                    if (s is DSButton button)
                        button.Flyout = new Flyout
                        {
                            AreOpenCloseAnimationsEnabled = false,
                            Content = items,
                            ShouldConstrainToRootBounds = false,
                            Placement = FlyoutPlacementMode.BottomEdgeAlignedLeft
                        };
                },
             
                VisibilityPath = "RecordErrors.Count",
                VisibilityConverter = new CountToVisibility(),
                ExtraNumberBindingPath = "RecordErrors.Count",
                DSButtonStyle = DSButtonStyle.Tertiary,
                DSButtonType = DSButtonType.StandardOutline,
                DSIconType = DSIconType.AlertOutline,
                IsRedColor = true,
                ButtonPaddingOverride = new Thickness(8)
            };
            return result;
        }

        /// <summary>
        /// Does nothing unless the titlebar has a VMTortenexTitlebar context with a ParentVM, since
        /// the title text is read from that ParentVM.
        /// </summary>
        internal virtual void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            if (titlebar == null || titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar) || (titlebar.DataContext as VMTortenexTitlebar).ParentVM == null)
            {
                return;
            }

            // The bar is cleaned first so that rebuilding it does not duplicate children. The left
            // panel gets an auto-sized column for the back button and a star column for the title.
            titlebar.CleanTitlebar();
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            titlebar.LeftPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            List<ActionItem> items = new List<ActionItem>();

            // Edit mode lists Cancel, then Save and Create (only when creating and when the
            // describe has that action), then Save. View mode places a back button on the left and
            // adds the more button only if the flyout has items.
            if (IsEditMode)
            {
                items.Add(buildTitleCancelItem());

                if (VMState == eObjectState.Create)
                {
                    var saveAndCreateBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "save_and_create__v");

                    if (saveAndCreateBtn != null)
                    {
                        items.Add(buildSaveAndCreateActionItem(saveAndCreateBtn.DescribeLayoutAction.Label));
                    }
                }

                var saveBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "save__v");

                if (saveBtn != null)
                {
                    // The Save label comes from the describe action's label.
                    items.Add(buildSaveActionItem(saveBtn.DescribeLayoutAction.Label));
                }
            }
            else
            {
                var backButton = buildTitleBackButton();
                titlebar.LeftPanel.Children.Add(backButton);
                Grid.SetColumn(backButton, 0);

                if (DataContext?.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
                {
                    ActionItem moreButton = buildTitleMoreButton();
                    items.Add(moreButton);
                }
            }

            if (DataContext != null)
            {
                // Stores the items on the view model as TitleBarRightPanelActionsVM and shows them
                // in the right panel, so that AddDefaultItemForTitlebarRightPanel can read them
                // later.
                titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, items);
                titlebar.ClearButonsFromRightPlanel();
            }

            TextBlock title = buildTitleForTitleBar(titlebar);
            titlebar.LeftPanel.Children.Add(title);
            Grid.SetColumn(title, 1);
        }

        /// <summary>
        /// A right-aligned ListView with selection, clicks, swipe, taps and dragging all turned
        /// off, so it only lays out its items.
        /// </summary>
        protected virtual ListView buildSaveButtonListView()
        {
            var lv = new ListView()
            {
                SelectionMode = ListViewSelectionMode.None,
                IsItemClickEnabled = false,
                IsSwipeEnabled = false,
                IsDoubleTapEnabled = false,
                IsTapEnabled = false,
                IsRightTapEnabled = false,
                IsHoldingEnabled = false,
                CanDragItems = false,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                ItemContainerStyle = Application.Current.Resources["TitleRightPanelListItem"] as Style
            };
            return lv;
        }
        #endregion

        #region Page Edit/View Mode + Sort
        public eObjectState VMState { get; set; }

        public bool ViewMode
        {
            // True only for the two view states. For example, Create makes this false and
            // IsEditMode true. A state in neither list makes both properties false.
            get { return (VMState == eObjectState.ViewFromMyData || VMState == eObjectState.ViewFromDataSearch); }
        }

        public bool IsEditMode
        {
            get
            {
                return (VMState == eObjectState.EditFromMyData || VMState == eObjectState.Create ||
                                VMState == eObjectState.CreateFromResearch);
            }
        }
        #endregion
        #region Create Buttons

        /// <summary>
        /// Empty in the base class, so a page adds no buttons of its own unless it overrides this.
        /// </summary>
        internal virtual void AddPageSpecificButtons(UIElementCollection rightPanel, bool verticalPage)
        {
            // Please override this method
        }

        /// <summary>
        /// Checks in order: delete, save, create-new, then any bound command. Each early match
        /// returns its own button. A button that is none of the first three and has no command
        /// binding yields null.
        /// </summary>
        protected virtual ButtonBase BuildAppBarButton(TortenexButton tortenexBtn)
        {
            Button appBarButton = new Button();
            object style = null;
            if (tortenexBtn.DescribeLayoutAction.Name == "delete__v")
            {
                appBarButton.Click += DeleteBtn_Click;
                AutomationProperties.SetName(appBarButton, MessageManager.getMessageCatalogWithDefault("DELETE", "Common", "Delete"));
                // TryGetValue leaves the style null when the resource is missing, so no exception
                // is raised.
                Application.Current.Resources.TryGetValue("DeleteTortenexAppBarButtonStyle", out style);
                appBarButton.Style = style as Microsoft.UI.Xaml.Style;
                return appBarButton;
            }

            if (tortenexBtn.DescribeLayoutAction.Name == "save__v")
            {
                appBarButton = new Button();
                AutomationProperties.SetName(appBarButton, tortenexBtn.DescribeLayoutAction.Label);
                appBarButton.Style = Application.Current.Resources["SaveTortenexAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                appBarButton.Click += SaveBtnClick;
                return appBarButton;
            }

            // The style depends on the target object: order__v and inventory_monitoring__v have
            // their own styles, and every other object uses the generic "new" style.
            if (tortenexBtn.CreateNewObject)
            {
                switch (tortenexBtn.ObjectName)
                {
                    case "order__v":
                        appBarButton.Style = Application.Current.Resources["OrderOffAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                        break;
                    case "inventory_monitoring__v":
                        appBarButton.Style = Application.Current.Resources["InvMonAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                        break;
                    default:
                        appBarButton.Style = Application.Current.Resources["NewTortenexAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
                        break;
                }
                AutomationProperties.SetName(appBarButton, tortenexBtn.DescribeLayoutAction.Label);

                appBarButton.Tapped += (sender, args) =>
                {
                    var scm = DataContext.GetCommandNewParameters(tortenexBtn.ObjectName);

                    // When the parameters already name an object type, the record is created
                    // directly. Otherwise a RecordTypeSelector flyout lets the user choose the
                    // type first.
                    if (scm.ContainsKey("object_type__v"))
                    {
                        DataContext.CommandNew.Execute (scm);
                    }
                    else
                    {
                        var flyout = new TortenexFlyout()
                        {
                            PlacementTarget = sender as FrameworkElement,
                            Placement = PlacementMode.Bottom,
                        };
                        flyout.Content = new RecordTypeSelector(DataContext, flyout, scm);
                    }
                };
                return appBarButton;
            }

            if (tortenexBtn.CommandBinding == null)
            {
                return null;
            }

            // A style named after the action, "<name>TortenexAppBarButtonStyle", overrides the
            // generic one when it exists in application resources.
            if (Application.Current.Resources.TryGetValue(tortenexBtn.DescribeLayoutAction.Name + "TortenexAppBarButtonStyle", out style))
            {
                appBarButton.Style = style as Microsoft.UI.Xaml.Style;
            }
            else
            {
                appBarButton.Style = Application.Current.Resources["TortenexAppBarButtonStyle"] as Microsoft.UI.Xaml.Style;
            }
            // In edit mode the command path is prefixed with "ParentVM.", so "Commandsubmit__v"
            // becomes "ParentVM.Commandsubmit__v". An empty path leaves the button without a
            // command.
            if (IsEditMode)
            {
                if (tortenexBtn.CommandBinding.Path != null && !string.IsNullOrEmpty(tortenexBtn.CommandBinding.Path.Path))
                {
                    Binding b = new Binding() {Path = new PropertyPath("ParentVM." + tortenexBtn.CommandBinding.Path.Path)};
                    appBarButton.SetBinding(Button.CommandProperty, b);
                }
            }
            else
            {
                appBarButton.SetBinding(Button.CommandProperty, tortenexBtn.CommandBinding);
            }

            // edit__v takes its accessible name from the catalog, and other actions use their
            // describe label when they have one.
            if (tortenexBtn.DescribeLayoutAction.Name == "edit__v")
            {
                AutomationProperties.SetName(appBarButton, MessageManager.getMessageCatalogWithDefault("Edit", "Common", "EDIT"));
            }
            else if (tortenexBtn.DescribeLayoutAction.Label != null)
            {
                AutomationProperties.SetName(appBarButton, tortenexBtn.DescribeLayoutAction.Label);
            }
            return appBarButton;
        }

        /// <summary>
        /// Marks the command as Save and validates. When the view model is a DCR one with submit
        /// notes, those notes are shown in a modal, and saving goes ahead only on a positive
        /// result. Validation failure skips saving entirely.
        /// </summary>
        internal virtual async void SaveBtnClick(object sender, RoutedEventArgs e)
        {
            VMBase vm = DataContext;
            vm.CommandName = KnownCommand.Save;
            if (vm.Validate(false, true))
            {
                IVMBaseDCR vMBaseDCR= DataContext as IVMBaseDCR;
                if (vMBaseDCR != null && vMBaseDCR.DCRSubmitNotes != null)
                {
                    // Show the DCR Submit notes as popup
                    IModalHost _mediaLibraryViewRootVM = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
                    var result = await _mediaLibraryViewRootVM.ShowModal(vMBaseDCR.DCRSubmitNotes);
                    if (result == ExecResult.Positive)
                        vm.Save(false, true);
                }
                else
                    vm.Save(false, true);
            }
        }

        private void SaveAndCreate_Tapped(object sender, RoutedEventArgs e)
        {
            VMBase vmBase = DataContext;

            // A failed implicit save stops the flow before anything is sent or navigated.
            if (!vmBase.ImplicitSave())
                return;

            RealTimeSyncUtils.TriggerAutoSend();

            var param = vmBase.GetCommandNewParameters(vmBase.SObjectName);
            // The current history entry is popped before navigating, so the new create page takes
            // the place of the one that was just saved.
            vmBase.NavigationService.History.PopRaw();

            vmBase.NavigationService.NavigateToNewObject(param);
        }

        /// <summary>
        /// Only a Button sender is handled. It gets a flyout that lists the page's ActionFlyoutVM
        /// items, anchored to its bottom right edge.
        /// </summary>
        private void MoreButton_Tapped(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;

            var flyout = new Flyout()
            {
                FlyoutPresenterStyle = Application.Current.Resources["MoreButtonFlyoutStyle"] as Style,
                Placement = FlyoutPlacementMode.BottomEdgeAlignedRight,
                ShouldConstrainToRootBounds = false,
                AreOpenCloseAnimationsEnabled = false,
                Content = new Controls.ActionItemListCtrl()
                {
                    PlacementTargetButton = button,
                    DataContext = DataContext.ActionFlyoutVM
                }                
            };
            button.Flyout = flyout;            
        }

        [Obsolete]
        internal virtual void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {            
            DataContext?.ConfirmDelete();
        }

        [Obsolete]
        internal virtual bool DisplayButton(DescribeLayoutAction detail)
        {
            // delete__v, edit__v and clone__v are decided by the view model, and clone__v also
            // needs create permission. submit__v needs update permission on the object. Any other
            // action name is always displayed.
            if (detail.Name == "delete__v")
            {
                return DataContext != null && DataContext.IsDeleteable();
            }
            if (detail.Name == "edit__v")
            {
                return DataContext != null && DataContext.IsEditable();
            }
            if (detail.Name == "clone__v")
            {
                return DescribePage != null && _metadataProvider.CanCreate(DescribePage.ObjectName, true) && DataContext != null && DataContext.IsCloneable();
            }
            if (detail.Name == "submit__v")
            {
                return DescribePage != null && _metadataProvider.CanUpdate(DescribePage.ObjectName, true);
            }

            return true;
        }
        /// <summary>
        /// Returns an empty list in the base class.
        /// </summary>
        internal virtual IList<FrameworkElement> BuildNavButtons()
        {
            return new List<FrameworkElement>();
        }

        /// <summary>
        /// Constructs an DSButton that functions as an Edit button.
        /// </summary>
        /// <returns>The created DSButton.</returns>
        public virtual Button CreatePageHeaderButton()
        {
            // Returns null unless an edit__v action exists, has a command binding and passes
            // DisplayButton.
            DSButton btn = null;
            var editBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");
            if (editBtn != null && editBtn.CommandBinding != null && DisplayButton(editBtn.DescribeLayoutAction))
            {
                btn = new DSButton
                {
                    DSButtonStyle = DSButtonStyle.Tertiary,
                    DSButtonType = DSButtonType.StandardOutline,
                    DSIconType = DSIconType.Edit,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                                                      
                AutomationProperties.SetName(btn, MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "EDIT"));
                btn.SetBinding(Button.CommandProperty, editBtn.CommandBinding);
            }
            return btn;
        }
        #endregion
        #region Custom Tortenex Menu Bar

        /// <summary>
        /// When true, Cleanup calls CustomTortenexMenuBarCleanUp.
        /// </summary>
        protected internal bool IsCustomTortenexMenuBar { get; set; }
        internal virtual void BuildCustomTortenexMenuBar(Button backButton, Action ClearOriginalEventsInBackButton)
        {
            // Please Override this method
        }

        internal virtual void CustomTortenexMenuBarCleanUp()
        {
            // Please Override this method
        }
        #endregion

        #region Validation Error Panel

        [Obsolete]
        internal void Confirm_Delete_Click(object sender, RoutedEventArgs e)
        {
            DataContext.Delete(true);
        }

        /// <summary>
        /// False only in the two view states, so every other state gets the record error UI.
        /// </summary>
        internal virtual bool HasRecordErrorsButton()
        {
            if (VMState == eObjectState.ViewFromMyData || VMState == eObjectState.ViewFromDataSearch)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Returns null in view states or when there is no view model. Visibility follows
        /// RecordErrors.Count, and the flyout is kept in a field so that Cleanup can release it.
        /// </summary>
        internal virtual Button BuildRecordErrorsButton()
        {
            if (!HasRecordErrorsButton() || DataContext == null)
                return null;

            var errorMsgs = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors");
            var recordErrorsButton = new Button();
            AutomationProperties.SetName(recordErrorsButton, errorMsgs);
            recordErrorsButton.Style = Application.Current.Resources["RecordErrorsAppbarButtonStyle"] as Microsoft.UI.Xaml.Style;

            var countConverter = new CountToVisibility();
            Binding b = new Binding()
            {
                Path = new PropertyPath("RecordErrors.Count"),
                Converter = countConverter,
                Mode = BindingMode.OneWay,
            };
            recordErrorsButton.SetBinding(Button.VisibilityProperty, b);
            var errorList = new ListBox();
            // The list box is given the RecordErrors collection as it stands when the button is
            // built.
            errorList.ItemsSource = DataContext.RecordErrors;
            errorList.ItemTemplate = Application.Current.Resources["RecordErrorTemplate"] as DataTemplate;
            errorList.ItemContainerStyle = Application.Current.Resources["ListBoxItemStyleError"] as Microsoft.UI.Xaml.Style;
            errorList.Background = Application.Current.Resources["White"] as Microsoft.UI.Xaml.Media.Brush;
            errorList.BorderThickness = new Thickness(0);
            _recordErrorsFlyout = new TortenexFlyout { IsOpen = false };
            _recordErrorsFlyout.Content = errorList;
            recordErrorsButton.Click += (s, args) =>
            {
                _recordErrorsFlyout.PlacementTarget = s as FrameworkElement;
                _recordErrorsFlyout.IsOpen = true;
            };

            return recordErrorsButton;
        }

        internal TortenexFlyout _recordErrorsFlyout;

        internal virtual ValidationErrorInfoBar BuildValidationErrorsInfoBar()
        {
            // The info bar is used only outside overlay mode, while the banner below covers
            // overlay mode.
            if (!HasRecordErrorsButton() || DataContext == null || DataContext.IsInOverlayMode)
                return null;

            _validationErrorInfoBar = new ValidationErrorInfoBar()
            {
                DataContext = DataContext,
                IsOpen = false
            };

            // Unsubscribing before subscribing keeps this page to a single handler, even if the
            // bar or banner is built more than once.
            DataContext.RecordErrors.CollectionChanged -= RecordErrors_CollectionChanged;
            DataContext.RecordErrors.CollectionChanged += RecordErrors_CollectionChanged;

            return _validationErrorInfoBar;
        }

        /// <summary>
        /// Detaches the error handler. The info bar is closed and dropped only if it is currently
        /// open.
        /// </summary>
        internal void CleanupValidationErrorsPopup()
        {
            DataContext.RecordErrors.CollectionChanged -= RecordErrors_CollectionChanged;

            if (_validationErrorInfoBar != null && _validationErrorInfoBar.IsOpen)
            {
                _validationErrorInfoBar.IsOpen = false;
                _validationErrorInfoBar = null;
            }
        }

        internal virtual ListViewItem BuildValidationErrorBanner()
        {
            if (!HasRecordErrorsButton() || DataContext == null || !DataContext.IsInOverlayMode)
                return null;

            // The banner is wrapped in a list item so it can sit in a list, and it starts
            // collapsed until errors arrive.
            _validationErrorBannerContainer = new Microsoft.UI.Xaml.Controls.ListViewItem();

            ValidationErrorBanner errorBanner = new ValidationErrorBanner();
            errorBanner.DataContext = DataContext;

            _validationErrorBannerContainer.Content = errorBanner;
            _validationErrorBannerContainer.Visibility = Visibility.Collapsed;

            DataContext.RecordErrors.CollectionChanged -= RecordErrors_CollectionChanged;
            DataContext.RecordErrors.CollectionChanged += RecordErrors_CollectionChanged;

            return _validationErrorBannerContainer;
        }

        /// <summary>
        /// Reacts to any change in the collection by checking the count. For example, adding the
        /// first error makes it 1, which shows the banner in overlay mode or opens a closed info
        /// bar, and clearing the errors back to 0 reverses both.
        /// </summary>
        private void RecordErrors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (DataContext.RecordErrors.Count > 0)
            {
                if (DataContext.IsInOverlayMode)
                    _validationErrorBannerContainer.Visibility = Visibility.Visible;

                if (_validationErrorInfoBar?.IsOpen == false)
                    _validationErrorInfoBar.IsOpen = true;
            }
            else
            {
                if (DataContext.IsInOverlayMode)
                    _validationErrorBannerContainer.Visibility = Visibility.Collapsed;

                if (_validationErrorInfoBar?.IsOpen == true)
                    _validationErrorInfoBar.IsOpen = false;
            }
        }

        #endregion

        /// <summary>
        /// Copies VMState from the view model, so the mode checks follow it. A null view model
        /// clears DataContext but leaves VMState as it was.
        /// </summary>
        internal virtual void SetDataContext(VMBase viewModel)
        {
            DataContext = viewModel;
            if (viewModel != null)
            {
                VMState = viewModel.VMState;
            }
        }
        
        internal virtual FrameworkElement BuildUserInfoBar()
        {
            return null;
        }

        /// <summary>
        /// Do dependency cleanups here.
        /// Please override this method as the page item specific logic is required.
        /// Don't forget to call to the base class method
        /// </summary>
        public virtual void Cleanup()
        {
            if (IsCustomTortenexMenuBar)
            {
                CustomTortenexMenuBarCleanUp();
            }
            // Control sections and ordinary sections are torn down the same way: fields first,
            // then the section, then its field list. Related lists, the record errors flyout and
            // both button lists follow.
            foreach (var tortenexSection in VControls)
            {
                foreach (var pageField in tortenexSection.PageFields)
                {
                    pageField.Cleanup();
                }

                tortenexSection.CleanUp();
                tortenexSection.PageFields.Clear();
            }

            foreach (var tortenexSection in _vsections)
            {
                foreach (var pageField in tortenexSection.PageFields)
                {
                    pageField.Cleanup();
                }

                tortenexSection.CleanUp();
                tortenexSection.PageFields.Clear();
            }

            foreach(var tortenexRelatedList in _vRelatedLists)
            {
                tortenexRelatedList.Cleanup();
            }

            if (_recordErrorsFlyout != null)
            {
                _recordErrorsFlyout.Content = null;
                _recordErrorsFlyout = null;
            }
            StandardButtons.Clear();
            CustomButtons.Clear();
        }

        /// <summary>
        /// Gets the automation index for the given VM.
        /// </summary>
        internal string GetAutomationIndex(VMBase vm)
        {
            // Returns an empty string for a missing view model or model. Otherwise new ids get
            // "0", "1", "2" and so on in order of first request, and a repeated id gets its
            // earlier value.
            if (vm == null || vm.Model == null)
            {
                return String.Empty;
            }
            if (!_automationIdMap.ContainsKey(vm.Model.id))
            {
                _automationIdMap[vm.Model.id] = _automationCounter++.ToString();
            }
            return _automationIdMap[vm.Model.id];
        }
        /// <summary>
        /// Returns an empty list in the base class, and so does the view variant below.
        /// </summary>
        internal virtual IList<IObjectView> GetAdditionalViews()
        {
            return new List<IObjectView>();
        }

        internal virtual IList<IObjectView> GetAdditionalViewsForView()
        {
            return new List<IObjectView>();
        }

        /// <summary>
        /// Empty in the base class.
        /// </summary>
        internal virtual void BuildAdditionalEditPopups()
        {

        }

        public ScrollViewer TortenexPageScrollViewer { get; set; }
        /// <summary>
        /// Static, so the value is shared by every page.
        /// </summary>
        public static int PageMargin = 120;

        /// <summary>
        /// Reloads one child relationship and refreshes the matching related lists. A null
        /// relationship name, or no child data service for it, does nothing.
        /// </summary>
        public void RefreshRelatedLists(string childObjRel, bool replaceMobileId = true)
        {
            if(childObjRel == null)
                return;
            
            var childDataSvc = DataContext.DataSvc.GetChild(childObjRel);
            if (childDataSvc == null)
                return;
            
            var sobj = DataContext.Model;
            // When the model still has a mobile id, the stored record is looked up. If that record
            // now has a server id, the model takes it, so the children are rebuilt under the
            // server id.
            if (replaceMobileId && sobj.IsIdMobile)
            {
                var serverSObj = DataServiceUtils.GetObjectFromId(sobj.SObjName, sobj.id);
                if (serverSObj != null && serverSObj.IsIdMobile == false)
                {
                    sobj.id = serverSObj.id;
                }
            }
            
            // The cached children for this relationship are cleared before the data service
            // rebuilds them for this single record, keyed by its id.
            sobj.Children[childObjRel]?.Clear();
            childDataSvc.BuildSObjectsChildren(new Dictionary<string, SObject> { [sobj.id] = sobj }, childObjRel);

            // Every related list whose describe object matches the child service's object is
            // refreshed, which can be more than one.
            foreach (var rl in VRelatedLists.Where(x => x.DescribeControl.ObjectName == childDataSvc.ObjectName))
            {
                rl.RefreshSection();
            }
        }
    }
}
