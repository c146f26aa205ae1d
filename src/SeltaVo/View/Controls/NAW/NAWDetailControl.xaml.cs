/*
 * Hosts the new-account wizard inside a popup. It builds its sections from an NAWDetailPage into
 * itemListView and rebuilds them when the country changes, carrying over values the user already
 * entered. Save and Continue both validate first and then run a sound-alike account search, which
 * can stop the flow by showing matches in a second popup. Save stores the record, going through a
 * data change request dialog when notes exist; Continue hands the record to the account edit page
 * along with a deferred save callback. The constructor hooks popup and window events, Loaded
 * builds the page once, and the shared _nawDetailPage backs every later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Model.Network;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NAW;
using Microsoft.UI.Xaml.Automation;
using Windows.Foundation;
using Windows.UI.ViewManagement;
using SeltaVo.View.Utility;
using SeltaVo.Utils;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using SeltaVo.View.Metadata.NAW;
using Tortenex.CrmDesktop.Common.Extensions;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using Tortenex.CrmDesktop.Universal;
using WinRT;


namespace SeltaVo.View.Controls.NAW
{
    public sealed partial class NAWDetailControl : UserControl
    {
        /// <summary>
        /// Resolved once per control from the service locator; it is only read to get the user
        /// locale that decides whether the sound-alike search runs.
        /// </summary>
        private IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        /// <summary>
        /// Popup that shows this control; save, cancel and continue close it by setting IsOpen to
        /// false.
        /// </summary>
        public Popup parentPopup;
        private bool _bEntryPointAccountDetail = false;
        /// <summary>
        /// Record type used both to build the page and to look up the wizard's required field names
        /// when values are carried over on a country change.
        /// </summary>
        private string _recordTypeId;
        /// <summary>
        /// Stays an empty string when the constructor gets a null or empty parent id, so readers of
        /// ParentAccountId never see null.
        /// </summary>
        private string _parentAccountId = string.Empty;
        /// <summary>
        /// Affiliation section element and its list position, recorded during BuildPage so
        /// EnablePrimaryParentchanged can remove it and insert it again at the same place; an index
        /// of -1 means no such section was found.
        /// </summary>
        private UIElement _affiliationSection;
        private int _affiliationSectionIndex;
        private NAWDetailPage _nawDetailPage;
        private Button _recordErrorBtn;
        /// <summary>
        /// Full-window overlay that wraps this control; ResizeControl sizes it and makes the
        /// control its child.
        /// </summary>
        public Border border = new Border();
        private readonly Thickness NAW_SECTION_MARGIN = new(16, 0, 16, 0);
        public bool bEntryPointAccountDetail => _bEntryPointAccountDetail;
        public string ParentAccountId => _parentAccountId;

        /// <summary>
        /// Set by InitializeControl so that a repeated Loaded event does not build the page a
        /// second time.
        /// </summary>
        private bool _isInitialized;
        private bool _inputPaneSetup;
        // contains the last expander
        private Expander _lastSectionExpander = null;
        /// <summary>
        /// Tag values used to find the parent address and child account sections in itemListView by
        /// FindSectionIndex and IsChildAccountSection.
        /// </summary>
        private const string
            CHILD_ACCOUNT_SECTION = "ChildAccountSection",
            PARENT_ADDRESS_SECTION = "ParentAddressSection";
            
        public NAWDetailControl(Popup parent, string recordTypeId, bool bEntryPointAccountDetail, string parentAccountId)
        {
            InitializeComponent();
            // Turns the merge status off while the wizard is open; each exit path (save, cancel,
            // the sound-alike popup, the DCR dialog) restores it from the current navigation
            // state.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(false);
            _lastSectionExpander = null;
            _affiliationSectionIndex = -1;
            _recordTypeId = recordTypeId;
            _bEntryPointAccountDetail = bEntryPointAccountDetail;
            if (!string.IsNullOrEmpty(parentAccountId)) {
                _parentAccountId = parentAccountId;
            }
            // The Closed handler and the window SizeChanged handler are removed together in
            // popup_Closed, so the window stops resizing this control after the popup closes.
            parentPopup = parent;
            parentPopup.Closed += popup_Closed;
            border.Name = "popUpBorder";
            App.Window.SizeChanged += OnAppWindowSizeChanged;

            // Sizing runs here, before Loaded, so Width already holds 448 when BuildPage derives
            // the page width from it.
            ResizeControl();
        }

        
        private void popup_Closed(object sender, object e)
        {
            // Unhooks both handlers attached in the constructor so the popup and the app window no
            // longer call into this control.
            parentPopup.Closed -= popup_Closed;
            App.Window.SizeChanged -= OnAppWindowSizeChanged;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // The country code comes from the logged-in user; later country changes go through
            // RebuilPage instead.
            InitializeControl(MUser.LoginUser.country_code__v);    
        }

        private void OnAppWindowSizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            ResizeControl();
        }

        public void InitializeControl(string countryCode)
        {
            // Only the first call builds the page and hooks the input pane; later calls return at
            // once.
            if (_isInitialized) return;

            _isInitialized = true;
            string msgCancel = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            string msgSave = MessageManager.getMessageCatalogWithDefault("SAVE", MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            string msgContinue = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_CONTINUE, MessageCatalogConstants.MSG_CAT_TABLET, "Continue");
            appBarCancel.Content = msgCancel;
            appBarSave.Content = msgSave;
            appBarContinue.Content = msgContinue;
            // Automation names repeat the localized captions so screen readers announce the same
            // text that is shown on the buttons.
            AutomationProperties.SetName(appBarCancel, msgCancel);
            AutomationProperties.SetName(appBarSave, msgSave);
            AutomationProperties.SetName(appBarContinue, msgContinue);

            TitleText.Text = MessageManager.getMessageCatalog("NEWACCT_SUBTITLE",
                MessageCatalogConstants.MSG_CAT_ACCOUNTSOUNDEX, "New Account");


            // build NAW page
            BuildPage(countryCode, null);
            SetupInputPane();
        }

        private void ResizeControl()
        {
            // The control keeps a fixed width of 448, and the border fills the space on either
            // side to centre it. For example, a 1200-wide window gives (1200 - 448) / 2 = 376 on
            // each side, while a 400-wide window gives a negative value, so 30 is used instead.
            double controlWidth = 448;
            double windowWidth = App.Window.Bounds.Width;
            double hBorderThickness = (windowWidth - controlWidth) / 2;
            if (hBorderThickness <= 0)
                hBorderThickness = 30;
            Width = controlWidth;
            // The height leaves 70 for the fixed 35 top and bottom border thickness set below.
            Height = App.Window.Bounds.Height - 70;
            Microsoft.UI.Xaml.Media.Brush brush = Application.Current.Resources["BlackPoint4OpaqueBrush"] as Microsoft.UI.Xaml.Media.Brush;
            border.BorderThickness = new Thickness(hBorderThickness, 35, hBorderThickness, 35);
            border.BorderBrush = brush;
            border.Background = brush;
            border.Width = App.Window.Bounds.Width;
            border.Height = App.Window.Bounds.Height;
            border.Child = this;
        }

        private async void SetupInputPane() {
            // The flag makes sure Showing and Hiding are attached only once to the window's input
            // pane.
            if (_inputPaneSetup == false) {
                _inputPaneSetup = true;
                InputPaneInterop.GetForWindow(App.WindowHandle).Showing += VerticalSectionPage_Showing;
                InputPaneInterop.GetForWindow(App.WindowHandle).Hiding += VerticalSectionPage_Hiding;
            }
        }

        private void VerticalSectionPage_Hiding(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            // When the keyboard hides, the list's vertical shift goes back to 0.
            TranslateTransform moveToTop = new TranslateTransform();
            moveToTop.Y = 0;
            itemListView.RenderTransform = moveToTop;

            args.EnsuredFocusedElementInView = true;
        }

        /// <summary>
        /// Shifts itemListView up when the on-screen keyboard would cover the focused element.
        /// OccludedRect.Y is the top edge of the keyboard, and the check runs on the UI thread
        /// because it reads focus and layout.
        /// </summary>
        private async void VerticalSectionPage_Showing(InputPane sender, InputPaneVisibilityEventArgs args)
        {
            var keyboardY = args.OccludedRect.Y;

            args.EnsuredFocusedElementInView = true;

            ThreadingUtil.ForceOnUI(delegate ()
            {
                FrameworkElement focusedElement = FocusManager.GetFocusedElement() as FrameworkElement;
                if (focusedElement == null)
                {
                    return;
                }
                Rect fRec = ViewUtils.GetElementRect(focusedElement);
                // Acts only when the element's bottom edge reaches the keyboard. For example, Y
                // 500 with height 40 against a keyboard top of 520 gives minMove = 20.
                if (fRec.Y + fRec.Height >= keyboardY)
                {
                    double minMove = fRec.Y + fRec.Height - keyboardY;
                    double y = GetNewYWithMaxDisplayInfo(itemListView, keyboardY, minMove);

                    TranslateTransform moveToTop = new TranslateTransform { Y = -y };
                    itemListView.RenderTransform = moveToTop;
                }
            });
        }

        /// <summary>
        /// Picks how far to move the control up: at least minMove, plus the largest fraction
        /// keyboardY / i (i from 1 to 8) for which the moved control still reaches the keyboard
        /// top.
        /// </summary>
        private double GetNewYWithMaxDisplayInfo(FrameworkElement control, double keyboardY, double minMove)
        {
            Rect controlRect = ViewUtils.GetElementRect(control);
            for (int i = 1; i <= 8; i++)
            {
                double interval = keyboardY / i;
                // Example: keyboardY 600, control Y 100, height 900, minMove 50. For i = 1, 100 -
                // 600 - 50 + 900 = 350, which is below 600. For i = 2, 100 - 300 - 50 + 900 = 650,
                // so the result is 300 + 50 = 350.
                if (controlRect.Y - interval - minMove + controlRect.Height >= keyboardY)
                    return interval + minMove;
            }

            // Used when no fraction up to keyboardY / 8 fits; it moves the list only by the needed
            // overlap plus 20.
            return minMove + 20;
        }

        /// <summary>
        /// Builds a new NAWDetailPage for the record type and country, with parameters holding
        /// values to restore (null on first build). It then fills itemListView in this order: the
        /// visible sections, the parent address section, the child account section if enabled, and
        /// the license section. Last, it subscribes to the new data context so that a country
        /// change triggers a rebuild.
        /// </summary>
        private void BuildPage(string countryCode, Dictionary<string, object> parameters)
        {
            _nawDetailPage = NAWDetailPage.GetNAWDetailPage(_recordTypeId, this, countryCode, parameters);
            // With the width of 448 set by ResizeControl, the page width is about 298.7.
            _nawDetailPage.PageWidth = base.Width * 2 / 3;
            //Build error section
            BuildValidationErrorsInfoBar();
            //Build Sections
            this.DataContext = _nawDetailPage.NAWPageDataContext;
            // Clearing the list first lets RebuilPage call this method again without leaving the
            // old sections in place.
            itemListView.Items.Clear();
            foreach (TortenexSection vSection in _nawDetailPage.VSections)
            {
                if (vSection.ToRender() == Visibility.Collapsed) continue;

                var ui = vSection.BuildToggleSection(NAW_SECTION_MARGIN);
                // Visibility is checked again after building, and a section that produces no
                // element is skipped.
                if (vSection.ToRender() == Visibility.Collapsed || ui == null) continue;
                itemListView.Items.Add(HandleNonExpanderSection(ui));
                
                // logic to identify affiliation section for adding and removing when primary parent changes
                if (vSection.DescribeSection != null && vSection.DescribeSection.ParentPage.ObjectName != null &&
                    vSection.DescribeSection.ParentPage.ObjectName.Equals("affiliation__v"))
                {
                    _affiliationSection = ui;
                    // The index is taken right after the Add, so it is the section's position
                    // among the items at that moment.
                    _affiliationSectionIndex = itemListView.Items.IndexOf(_affiliationSection);
                }
            }

            var parentAddressSection = _nawDetailPage.BuildAddressParentSection();
            if (parentAddressSection != null)
            {
                // The tag lets RefreshChildAccountSection place a new child account section right
                // after this one.
                parentAddressSection.Tag = PARENT_ADDRESS_SECTION;
                itemListView.Items.Add(HandleNonExpanderSection(parentAddressSection));
            }

            if (TortenexSettings.IsChildAccountSectionEnabledInWizards)
            {
                CreateChildAccountSection();
            }


            var licenseSection = _nawDetailPage.BuildLicenseSection();
            if (licenseSection != null)
            {
                itemListView.Items.Add(HandleNonExpanderSection(licenseSection));
                // The tag is set after the element has been added to the list.
                licenseSection.Tag = "license__v";
            }

            this._nawDetailPage.NAWPageDataContext.PropertyChanged += NAWPageDataContext_PropertyChanged;
        }

        private void BuildValidationErrorsInfoBar()
        {
            // Replaces any existing error bar. Its view-errors button opens the teaching tip with
            // the current record errors from the page's data context.
            var errorSection = _nawDetailPage.BuildValidationErrorsInfoBar();
            if (errorSection != null)
            {
                errorSection.Margin = new Thickness(16);
                ErrorBarHolder.Children.Clear();
                ErrorBarHolder.Children.Add(errorSection);
                errorSection.OnViewErrorButton_Click += new Action<ValidationErrorInfoBar>((ValidationErrorInfoBar e) =>
                {
                    ErrorsDetailsTeachingTip.ShowErrors(_nawDetailPage.NAWPageDataContext.RecordErrors);
                });
            }
        }

        private void NAWPageDataContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to CountryCode rebuilds the page; other property changes are ignored.
            if (e.PropertyName == nameof(VMNAWDetail.CountryCode))
            {
                RebuilPage();
            }
        }

        private void RebuilPage()
        {
            if (_nawDetailPage.NAWPageDataContext is VMNAWDetail nawDetailVM)
            {
                // The data context is cleared and the handler removed from the old data context
                // before BuildPage attaches a fresh one. This keeps the old page from triggering
                // further rebuilds.
                this.DataContext = null;
                _nawDetailPage.NAWPageDataContext.PropertyChanged -= NAWPageDataContext_PropertyChanged;

                //keep previous field values 
                var mAccount = (MAccount)nawDetailVM.VMAcctDetail.Model;
                // Values are read from the current account model before the rebuild replaces the
                // page, then passed to BuildPage as parameters.
                var existingFiledsDict = GetExistingFields(nawDetailVM.CountryCode, mAccount);

                BuildPage(nawDetailVM.CountryCode, existingFiledsDict);
            }
        }

        /// <summary>
        /// The User may enter values, then want to change the 'Country', this field is reset.
        /// This logic ensures values are still in the other fields
        /// </summary>
        private Dictionary<string, object> GetExistingFields(string countryCode, MAccount mAccount)
        {
            //get wizard original field names
            var fieldandSectionNames = DescribeNAWDetailPage.GetRequredFiledsNames(_recordTypeId, true, countryCode);

            // Values come from two passes. First, the wizard's required fields are copied when
            // they are non-null. Second, custom fields are copied: strings only when not blank or
            // whitespace, other values when non-null. A custom field with the same key as a
            // required field overwrites the earlier entry.
            var existingFiledsDict = new Dictionary<string, object>();
            foreach (var fileldApiName in fieldandSectionNames)
            {
                // Reads from the model rather than from the new page, so values typed before the
                // country change are kept.
                var val = mAccount.GetValue(fileldApiName);
                if(val != null)
                    existingFiledsDict[fileldApiName] = val;
            }

            //get custom fields
            var customFields = mAccount.CustomFields;
            // Whitespace-only strings are skipped here, so an empty text box does not carry over
            // as a value.
            foreach (string key in customFields.Keys)
            {
                var val = mAccount.GetValue(key);
                if (val is string)
                {
                    if (!string.IsNullOrWhiteSpace((string)val))
                        existingFiledsDict[key] = val;
                }
                else
                {
                    if (val != null)
                        existingFiledsDict[key] = val;
                }
            }

            return existingFiledsDict;
        }


        /// <summary>
        /// Create child account section, this is a custom control called AccountListView to show child account and create new child accounts
        /// </summary>
        private void CreateChildAccountSection(int index = -1)
        {
            // With the default index of -1 the section is appended. With a valid index, an
            // existing child account section at that exact position is first removed and the new
            // one is then inserted there.
            var ui = _nawDetailPage.BuildChildAccountSection();

            if (ui != null)
            {
                // Wrapped before tagging so it is linked to the preceding expander like any other
                // section.
                ui = HandleNonExpanderSection(ui);
                ui.Tag = CHILD_ACCOUNT_SECTION;
                if (index >= 0)
                {
                    if (IsChildAccountSection(index))
                    {
                        // remove old child account section if exists to avoid duplication
                        itemListView.Items.RemoveAt(index);
                    }
                    // insert child account section at specified place
                    itemListView.Items.Insert(index, ui);
                }
                else
                {
                    // add new section at the end
                    itemListView.Items.Add(ui);
                }
            }
        }

        /// <summary>
        /// Refresh child account section when a new child account is added.
        /// </summary>
        internal void RefreshChildAccountSection(bool isVisible)
        {
            // When shown, a new section goes right after the parent address section, and an
            // existing one is rebuilt in place. If no address section exists, FindSectionIndex
            // gives -1, so the insert happens at index 0.
            var index = 0;
            if (isVisible)
            {
                if (!IsChildAccountSectionPresent())
                {
                    // add to new account wizard after address section
                    index = FindSectionIndex(PARENT_ADDRESS_SECTION) + 1;
                    // When no child account section is present yet, the IsChildAccountSection
                    // check inside CreateChildAccountSection finds none at this index, so the new
                    // section is simply inserted.
                    CreateChildAccountSection(index);
                }
                else
                {
                    // refresh if already exists
                    index = FindSectionIndex(CHILD_ACCOUNT_SECTION);
                    CreateChildAccountSection(index);
                }
            }
            else
            {
                // On hide, both the page's section and the list item are removed, but only when
                // the section is found at a position above 0.
                index = FindSectionIndex(CHILD_ACCOUNT_SECTION);
                if (index > 0)
                {
                    // remove the child account section from wizard as we clean it up to create new account(s)
                    _nawDetailPage.RemoveChildAccountSection();
                    itemListView.Items.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Find the index of section in the wizard by searching for it's tag
        /// </summary>
        /// <param name="sectionTag">Tag to search for</param>
        /// <returns>index or -1 if not found</returns>
        private int FindSectionIndex(string sectionTag)
        {
            // Tags are compared as strings; the first matching item wins.
            var accountSection = itemListView.Items.FirstOrDefault(x => (x as FrameworkElement)?.Tag?.ToString() == sectionTag);
            if (accountSection != null)
            {
                return itemListView.Items.IndexOf(accountSection);
            }

            return -1;
        }

        private bool IsChildAccountSectionPresent()
        {
            return itemListView.Items.Any(x => (x as FrameworkElement)?.Tag?.ToString() == CHILD_ACCOUNT_SECTION);
        }

        private bool IsChildAccountSection(int sectionIndex)
        {
            // Out-of-range indexes, including -1, return false instead of throwing.
            if (sectionIndex < 0 || sectionIndex >= itemListView.Items.Count) return false;
            return (itemListView.Items[sectionIndex] as FrameworkElement)?.Tag?.ToString() == CHILD_ACCOUNT_SECTION;
        }

        private async void appBarButton_Click(object sender, RoutedEventArgs e)
        {
            // Workaround to unfocus the textbox in a cell that has focus
            await Task.Delay(200);

            // Save flow: validate, close the popup, then run the sound-alike search. If matches
            // are shown, saving stops here and the sound-alike popup takes over.
            var detailVM = _nawDetailPage.NAWPageDataContext;

            //make sure there is no required null
            if (!detailVM.Validate(false, true)) return;

            parentPopup.IsOpen = false;

            // The sound-alike search gets no continue callback here, unlike the Continue button
            // path.
            if (!DoSaveFromAccountsSoundex(detailVM, null)) return;//Leave account soundex 
            // With no DCR submit notes, the record is saved directly. Otherwise a modal dialog
            // asks the user to confirm the data change request before saving.
            if (detailVM.VMAcctDetail.DCRSubmitNotes == null)
            {
                detailVM.Save(false, true);


                // Merge status is restored before cleanup and before the AccountAdded event is
                // raised.
                ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                Cleanup();

                OnAccountAdded();
            }
            else
            {
                //Leave Account wizard to check if there's dcr to save. If user click on cancel button, pop up will be closed and all changes should be gone.

                var result =
                    await ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>()
                        .ShowModal(detailVM.VMAcctDetail.DCRSubmitNotes);
                // OK saves after adding parameters for the fields that are not DCR fields. Cancel
                // only restores merge status, so the changes are dropped together with the already
                // closed popup.
                if (result == ExecResult.OK)
                {
                    detailVM.VMAcctDetail.AddParametersForNonDCRsFieldsBeforeSave();
                    detailVM.Save(false, true);
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    Cleanup();

                    OnAccountAdded();
                }
                else if (result == ExecResult.Cancel)
                {
                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                }
            }
        }

        /// <summary>
        /// This method do sound exe accounts search and display search result.
        /// </summary>
        private bool DoSaveFromAccountsSoundex(VMNAWDetail detailVM, Action<VMNAWDetail> continueToAcctEditPage)
        {
            // Starts as true, so the caller continues whenever the search is not run or finds no
            // matches.
            bool shouldSaveAndExit = true;

            //1. Get user information
            GetUserInfoResult userInfo = _metadataProvider.GetUserInfo();

            //2. Do account sound based on user locale.
            if ("en_US".Equals(userInfo.userLocale))
            {
                // The search runs only for the en_US locale; any other locale returns true at
                // once.
                VMNAWAccountsSoundex vmAccountsSoundex = detailVM.VMSoundex;
                // The same detail view model is passed to the sound-alike control along with this
                // control and the callback, so that control can pick up where this flow stopped.
                vmAccountsSoundex.SearchAccounts("", false);

                if (vmAccountsSoundex.Accounts.Count > 0)
                {
                    Popup soundexPopup = new Popup()
                    {
                        VerticalOffset = 0,
                        HorizontalOffset = 0,
                        IsLightDismissEnabled = false,
                        XamlRoot = App.XamlRoot
                    };

                    soundexPopup.Child = NAWSoundexControl.GetSoundexControl(soundexPopup, vmAccountsSoundex, this, continueToAcctEditPage);
                    soundexPopup.IsOpen = true;

                    ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
                    // Returning false tells both callers to stop; from here the sound-alike popup
                    // decides what happens next.
                    shouldSaveAndExit = false;
                }
            }

            return shouldSaveAndExit;
        }

        private void appBarCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the popup and restores merge status without saving anything.
            parentPopup.IsOpen = false;
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>().CheckCurrentNavMergeStatus());
            Cleanup();
        }

        /// <summary>
        /// react to changes the caller raises, eg: when parent changes and we need to add/remove affiliation section
        /// </summary>
        internal void EnablePrimaryParentchanged(bool add)
        {
            // Acts only if BuildPage found an affiliation section; the stored index is used for
            // both the removal and the re-insert.
            if (_affiliationSection != null && _affiliationSectionIndex >= 0)
            {
                if (!add)
                {
                    //Remove affiliation section
                    this.itemListView.Items.RemoveAt(_affiliationSectionIndex);
                }
                else
                {
                    //Add affiliation section
                    itemListView.Items.Insert(_affiliationSectionIndex, _affiliationSection);
                }
            }
        }

        public void Cleanup()
        {
            // Delegates to the page; called on every exit path before AccountAdded is raised.
            _nawDetailPage.Cleanup();
        }

        public event EventHandler<EventArgs> AccountAdded;

        /// <summary>
        /// Raised after a save and also when the record is handed to the edit page, so listeners
        /// cannot take it to mean the record is already stored.
        /// </summary>
        internal void OnAccountAdded()
        {
            AccountAdded?.Invoke(this, EventArgs.Empty);
        }

        private void appBarContinue_Click(object sender, RoutedEventArgs e)
        {
            // Continue flow: validate, then run the sound-alike search with
            // ContinueToAccountEditPage as the callback; if there are no matches, that callback is
            // called here directly.
            var detailVM = _nawDetailPage.NAWPageDataContext;

            if (!detailVM.Validate(false, true))
                return;

            if (!DoSaveFromAccountsSoundex(detailVM, ContinueToAccountEditPage))
                return;

            ContinueToAccountEditPage(detailVM);
        }

        /// <summary>
        /// When Continue button clicked or there are no similar accounts.
        /// </summary>
        private void ContinueToAccountEditPage(VMNAWDetail detailVM)
        {
            // Does nothing unless both the view model and its account detail exist.
            if (detailVM == null || detailVM.VMAcctDetail == null)
                return;
            // DCR field names and territory are copied onto the account before the wizard is
            // closed and its page cleaned up.
            GetGoingToBeSavedDCRFields(detailVM);
            PopulateNAWTerritoryToAccountTerritory(detailVM);

            var vmAcctDetail = detailVM.VMAcctDetail;

            parentPopup.IsOpen = false;

            Cleanup();

            OnAccountAdded();

            //Navigate to AccountDetais. 
            detailVM.VMState = eObjectState.OBJECTSTATE_EDIT;
            // Both view models switch to edit state. The account detail gets SaveNAWwithDCRs as
            // its save action, so saving on the edit page finishes creating the new account.
            vmAcctDetail.VMState = eObjectState.OBJECTSTATE_EDIT;
            vmAcctDetail.SaveActionforNAWwithDCRs = SaveNAWwithDCRs;
            vmAcctDetail.NAWDetail = detailVM;
            vmAcctDetail.CountryCode = detailVM.CountryCode;
            vmAcctDetail.UpdateAccountNames();
            detailVM.NavigationService.NavigateTo(vmAcctDetail);
            // Runs after NavigateTo, so the primary parent field is made read-only on the view
            // model that was just shown.
            vmAcctDetail.SetPrimaryParentAccountFieldAsReadOnly();
        }

        public async void SaveNAWwithDCRs(VMNAWDetail detailVM)
        {
            // Saves the account, then chooses where to go next. When unverified accounts are
            // allowed and a DCR was saved, the DCR is sent to the server first; a successful
            // result with a shadow account id that saves locally leads to that shadow account
            // instead.
            if (detailVM == null || detailVM.VMAcctDetail == null) return;
            // save the new account
            detailVM.VMAcctDetail.AddParametersForNonDCRsFieldsBeforeSave(false);
            detailVM.DoSave();

            // The null checks repeat the guard at the top because the save happens in between.
            if (TortenexSettingsHelper.CanCreateUnverifiedAccount && detailVM != null && detailVM.VMAcctDetail != null && detailVM.VMAcctDetail.DCRTobeSaved != null)
            {
                // Send this newly created record to server via hotlink
                UploadAndParseShadowAccountResult result = await VMSyncWindow.Instance.SendReceiveShadowAccount(detailVM.VMAcctDetail.DCRTobeSaved.id);
                // Any failure along the shadow path (no result, no success, empty id, or a failed
                // local save) falls through to the same choice as the else branch.
                if (result != null && result.IsSuccess)
                {
                    detailVM.ShadowAccountResult = result;

                    var shadowAccountId = detailVM.GetShadowAccountId();
                    if (!string.IsNullOrEmpty(shadowAccountId))
                    {
                        // if shadow account saved, navigate to account details for it
                        var isShadowSaved = detailVM.SaveShadowAccount(shadowAccountId);
                        if (isShadowSaved)
                        {
                            // nav to shadow account
                            detailVM.NavigateToShadowAccount(shadowAccountId);
                            return;
                        }
                    }
                }

                // not shadow account scenario or unable to save shadow account
                // nav to account preview for new account just created
                bool dcrSpecified = ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords();
                // Preview opens when the non-network preview setting is on and DCRs are off, or
                // when DCRs are on and the account is CRM-managed. For example, DCRs on with an
                // account that is not CRM-managed goes back instead.
                if (TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork && !dcrSpecified
                    || dcrSpecified && detailVM.IsCRMManagedAccount/*Is Network account*/)
                {
                    detailVM.NavigateToAccountDetailsForNewlyCreatedAccount();
                }
                else
                {
                    detailVM.VMAcctDetail.NavigationService.GoBack();
                }
            }
            else
            {
                // nav to account preview for new account just created
                bool dcrSpecified = ServiceLocator.Current.GetInstance<IDataChangeRequestService>().CanCreateDCRRecords();
                if (TortenexSettings.IsAccountPreviewDuringCreation_NonNetwork && !dcrSpecified
                    || dcrSpecified && detailVM.IsCRMManagedAccount/*Is Network account*/)
                {
                    detailVM.NavigateToAccountDetailsForNewlyCreatedAccount();
                }
                else
                {
                    detailVM.VMAcctDetail.NavigationService.GoBack();
                }
            }
        }

        private void PopulateNAWTerritoryToAccountTerritory(VMNAWDetail detailVM)
        {
            // Only an MAccount model gets the territory; other models are left unchanged.
            if (!(detailVM.VMAcctDetail.Model is MAccount mAccount)) return;
            var nawTerritroy = detailVM.NAW_Territory_vod__c;
            if (nawTerritroy != null && !string.IsNullOrEmpty(nawTerritroy.id))
            {
                // territory__v stores the API name wrapped in semicolons, so an API name T1 is
                // stored as ;T1;.
                mAccount.territoryName = nawTerritroy.Name;
                //The nawTerritroy's ApiName(dev name) is same with territory__v
                mAccount.territory__v = ";" + nawTerritroy.ApiName + ";";
            }
        }

        /// <summary>
        /// Get mandatory fileds and requested DCRs fields
        /// </summary>
        private void GetGoingToBeSavedDCRFields(VMNAWDetail detailVM)
        {
            // Rebuilds the list from scratch: country_code__v always comes first, then the fields
            // of the pending DCR lines, then every field that is required, editable and changed.
            detailVM.ToBeSavedDCRnamesInAccountObj.Clear();
            if(detailVM.VMAcctDetail == null)
                return;
            detailVM.ToBeSavedDCRnamesInAccountObj.Add("country_code__v");

            //The DCR lines will be created for fields which are required in NAW page
            foreach (MDataChangeRequestLine dataChangeLine in detailVM.VMAcctDetail.GetToBeSavedDataChangeRequestLines())
            {
                detailVM.ToBeSavedDCRnamesInAccountObj.Add(dataChangeLine.field_api_name__v);
            }

            foreach (var vmField in detailVM.VMAcctDetail.VMFields)
            {
                VMField field = vmField.Value;

                if (field.IsRequired && !field.ReadOnly && field.IsChanged)
                {
                    detailVM.ToBeSavedDCRnamesInAccountObj.Add(field.DescribeControl.DefnField.Name);
                }
            }
        }

        /// <summary>
        /// section wrappers should have a reference to the parent expander so they can set the visibility
        /// </summary>
        private FrameworkElement HandleNonExpanderSection(FrameworkElement ui)
        {
            // header section is always an expander
            if (ui is Expander)
            {
                // Each expander becomes the header for the non-expander elements that follow it,
                // until the next expander appears.
                _lastSectionExpander = ui as Expander;
                return ui;
            }

            // add a listener to the last section expander to pick up the collapse/expand
            if (_lastSectionExpander != null)
            {
                // Registers this element with the current header, so collapsing or expanding that
                // header hides or shows it. An element placed before any expander gets no link.
                _lastSectionExpander.SetTriggerAction(ExpanderTriggerAction, ui);
            }

            return ui;
        }

        /// <summary>
        /// response to expander state changed
        /// </summary>
        private void ExpanderTriggerAction(Expander sender, object triggerObj)
        {
            // Ignores calls without a sender or with a target that is not a FrameworkElement;
            // otherwise the target's visibility follows the expander's collapsed state.
            if (sender == null || !(triggerObj is FrameworkElement)) return;
            if (sender.IsCollapsed())
            {
                (triggerObj as FrameworkElement).Visibility = Visibility.Collapsed;
            }
            else
            {
                (triggerObj as FrameworkElement).Visibility = Visibility.Visible;
            }
        }
    }
}
