/*
 * Shows a contract partner's contract so that it can be signed. OnNavigatedTo works out the
 * contract and contract partner view models from the navigation parameter and builds a contract
 * page. It copies that page's sections and attachments into this page's containers, and
 * Page_Loaded later adds its contract lines. Both tap-to-sign popups store their strokes as
 * strings on one shared contract partner model, and those strings are drawn as images. The Accept
 * button is enabled only once every required signature is present. Accept saves either the
 * contract or the contract partner and then navigates away, while Cancel clears the signature
 * fields and leaves without saving.
 */
using CommonServiceLocator;
using DataModelsShared;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Auth;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Contract;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.NotesAndAttachments;
using SeltaVo.Metadata;
using Expander = SeltaVo.View.Controls.Expander;

namespace SeltaVo.View.Contract
{
    public sealed partial class ContractPartnerSignaturePage : Page
    {
        /// <summary>
        /// Contract view model. It comes from the navigation parameter on the agreement path and is
        /// built from the partner's contract reference on the other paths; it is also the page's
        /// DataContext on every path.
        /// </summary>
        private VMContract _contractVM;
        private VMContractPartner _contractPartnerVM;
        private MContractPartner _contractPartnerModel;
        /// <summary>
        /// Page built from the contract's describe metadata. It is used only as a source of
        /// sections, related lists and attachments, which are rebuilt as toggle sections on this
        /// page.
        /// </summary>
        private TortenexPage _contractPage;
        /// <summary>
        /// Created on the first tap and reused afterwards, so the strokes passed in at construction
        /// come from the signature at that first tap.
        /// </summary>
        private TapToSignPopup _userTapToSign;
        private TapToSignPopup _accountTapToSign;
        /// <summary>
        /// True when the navigation parameter was a VMContract. It makes Accept save the contract
        /// instead of the partner and picks the agreement branch on Cancel.
        /// </summary>
        private bool _fromAgreement;
        /// <summary>
        /// When true, OnNavigatedTo takes the edit branch, Cancel simply goes back, and the logo
        /// and address block is repositioned.
        /// </summary>
        private bool _fromEmContractEdit;
        private MContractPartner _onlineContractPartner;

        /// <summary>
        /// These services are resolved once, when the page instance is constructed.
        /// </summary>
        IAuthProvider _authProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IAuthProvider>();
        IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private IMetadataDbService _metadataDbService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataDbService>();
        public ContractPartnerSignaturePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Runs after OnNavigatedTo, so _contractPage, _contractVM and _contractPartnerModel are
        /// already assigned when this reads them.
        /// </summary>
        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Finds the contract line related list among the related lists of the hidden contract
            // page, if that page has one.
            TortenexRelatedList rl = this._contractPage.VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "contract_line__v");
            if (rl != null)
            {
                DescribeObjectResult res = this._metadataProvider.GetDescribeObjectResult("contract_line__v", null);
                if (res != null)
                {
                    // The cast yields null when the related list builds some other element, and
                    // then no contract lines section is added.
                    StackPanel panel = rl.buildFullRelatedList(true) as StackPanel;

                    // The related list is expected to hold exactly one TortenexListView. The
                    // expander is only added when that list has at least one row, so contracts
                    // without lines show no empty section.
                    if (panel != null && panel.Children.Count == 1)
                    {
                        Expander expand = new(res.LabelPlural, panel, headerTypographyKey: TypographyThemeResourceKey.BodyMediumBold);
                        expand.Margin = new Thickness(0, 0, 0, 10);
                        expand.ContentBorder.Margin = new Thickness(0);

                        TortenexListView list = panel.Children[0] as TortenexListView;
                        if (list != null && list.Items != null && list.Items.Count > 0)
                        {
                            this.ContractLines.Children.Add(expand);
                        }
                    }
                }
            }
            // Signatures are stored as strings, and a non-empty string counts as a captured
            // signature.
            bool isUserSignaturePathValid = !string.IsNullOrEmpty(this._contractPartnerModel.user_signature__v);
            bool isAccountSignaturePathValid = !string.IsNullOrEmpty(this._contractPartnerModel.signature__v);

            if (isUserSignaturePathValid)
            {
                // A signature that was stored earlier, or pre-filled from the user's detail record
                // in OnNavigatedTo, is drawn as soon as the page loads.
                await LoadSignatureImage(this._contractPartnerModel.user_signature__v, true);
            }

            if (isAccountSignaturePathValid)
            {
                await LoadSignatureImage(this._contractPartnerModel.signature__v, false);
            }

            // Enables Accept when user signatures are allowed and both signatures are present, or
            // when they are not allowed and the account signature is present. For example, with
            // user signatures allowed and only the account signature present, Accept stays
            // disabled. This is the same rule the popup close handlers apply.
            if (this._contractVM.AllowUserSignature.Value)
            {
                if (isUserSignaturePathValid && isAccountSignaturePathValid)
                {
                    appBarAccept.IsEnabled = true;
                }
            }
            else if (isAccountSignaturePathValid)
            {
                appBarAccept.IsEnabled = true;
            }

            // Each signature box is a quarter as tall as it is wide, so a box 800 wide gets a
            // height of 200. ActualWidth has a measured value here because this runs in Loaded.
            double width = GridUserTapToSign.ActualWidth / 4;
            GridUserTapToSign.Height = width;
            double widthAT = GridAccountTapToSign.ActualWidth / 4;
            GridAccountTapToSign.Height = widthAT;

            // The button labels come from the message catalog, with English text used when no
            // entry exists, and they double as the buttons' automation names.
            string acceptText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ACCEPT, MessageCatalogConstants.MSG_CAT_TABLET, "Accept");
            string cancelText = MessageManager.getMessageCatalogWithDefault("CANCEL", MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            AutomationProperties.SetName(this.appBarAccept, acceptText);
            AutomationProperties.SetName(this.appBarCancel, cancelText);
            appBarAccept.Content = acceptText;
            appBarCancel.Content = cancelText;

            // Both tap-to-sign prompts show the same catalog text.
            this.AccountTapToSignText.Text = this.UserTapToSignText.Text = MessageManager.getMessageCatalogWithDefault("TAP_TO_SIGN", MessageCatalogConstants.MSG_CAT_IPAD, "Tap To Sign");

            // A language is preselected only when nothing is selected yet. IndexOf returns -1 when
            // the contract's selected language is not in Languages, which leaves the list
            // unselected.
            if (this.LanguageListBox.SelectedIndex < 0)
            {
                if (this._contractVM.SelectedLanguage != null)
                {
                    this.LanguageListBox.SelectedIndex = this._contractVM.Languages.IndexOf(_contractVM.SelectedLanguage);
                }
            }
        }

        /// <summary>
        /// Acts only in the edit flow. It moves the logo and address panel according to whether a
        /// user signature box is shown.
        /// </summary>
        private void AdjustAddressInfoRelativeToUserSignatureBox()
        {
            if (!this._fromEmContractEdit)
            {
                return;
            }

            // Without user signatures, the user signature panel is collapsed and the logo and
            // address panel takes its place in column 0. Otherwise the panel moves to row 2,
            // column 0, below the signature boxes.
            if (!this._contractVM.AllowUserSignature.Value)
            {
                this.UserSignatureStackPanel.Visibility = Visibility.Collapsed;
                Grid.SetColumn(this.LogoAndAddressStackPanel, 0);
                this.LogoAndAddressStackPanel.Margin = new Thickness(16, 0, 0, 0);
            }
            else
            {
                Grid.SetRow(this.LogoAndAddressStackPanel, 2);
                Grid.SetColumn(this.LogoAndAddressStackPanel, 0);
                this.LogoAndAddressStackPanel.Margin = new Thickness(16, 0, 0, 8);
            }
        }

        /**
         * This is where we set up all the data we need for the Contract Partner.
         */
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //We are coming from the Contract, so make sure to set up requirements as such
            if (e.Parameter is VMContract)
            {
                // The contract is marked for signing, and _fromAgreement routes Accept through the
                // contract save.
                this._contractVM = e.Parameter as VMContract;
                this._contractVM.ForSign = true;
                this._fromAgreement = true;

                var param = new Dictionary<string, object> {
                    { "Model", this._contractVM.ContractPartner }
                };
                // The partner view model is built in Edit state around the contract's own
                // ContractPartner object, which is passed in as its "Model".
                this._contractPartnerVM = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(this._contractVM.ContractPartner.id, this._contractVM.ContractPartner.SObjName, this._contractVM.ContractPartner.object_type__v, eObjectState.Edit, param) as VMContractPartner;
                this._contractPartnerVM.PostInitInstance();

                // The partner model is the same object as the contract's ContractPartner, so
                // signatures written here are visible through the contract view model too.
                this._contractPartnerModel = this._contractVM.ContractPartner;
            }
            //If not coming from the contract, we should have a contract partner so get everything we need from there.
            else if (e.Parameter is VMContractPartner)
            {
                // A partner view model that was passed in is initialised only if that has not
                // already happened.
                this._contractPartnerVM = (e.Parameter as VMContractPartner);
                if (!_contractPartnerVM.Initialized)
                {
                    _contractPartnerVM.PostInitInstance();
                }
                // The cast gives null when the view model's model is not an MContractPartner.
                this._contractPartnerModel = _contractPartnerVM.Model as MContractPartner;
            }

            //get the logo to use
            string path = RepoAttachment.GetOrderLogo()?.ContentPath ?? String.Empty;
            // The logo is shown only when an order logo with a non-empty path exists; otherwise
            // LogoGrid keeps its XAML visibility.
            if (!String.IsNullOrEmpty(path))
            {
                Image img = new();
                img.Stretch = Stretch.Uniform;
                img.MaxHeight = 150;
                BitmapImage bitmapImage = new();
                // With AutoPlay off, an animated logo image is shown as a still frame.
                bitmapImage.AutoPlay = false;
                // The path must be absolute, because the Uri constructor throws for a relative
                // string with UriKind.Absolute.
                bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
                img.Source = bitmapImage;
                this.LogoViewbox.Child = img;
                this.LogoGrid.Visibility = Visibility.Visible;
            }

            //If we are from Edit, create a contract page from the contract partner. 
            //We need a contract page to easily facilitate adding sections to this page view
            if (this._fromEmContractEdit)
            {
                // Links are disabled while signing, and OnNavigatedFrom switches them back on.
                this._contractVM.DisableLink = true;
                this._contractPage = _contractVM.DescrPageControl.CreateTortenexPage(null);
                this._contractPage.SetDataContext(_contractVM);
                this._contractPage.InitControls(false);
                this._contractPage.PageWidth = ViewUtils.GetVerticalPageWidth();

                // The contract is pointed at this page's partner model so that bindings and the
                // built sections show this partner.
                this._contractVM.ContractPartner = _contractPartnerModel;

                this.DataContext = this._contractVM;

                // The partner's attachments are copied into the contract's collection, so the
                // attachment section built from the contract page below includes them.
                foreach (var attachment in _contractPartnerVM.Attachments)
                {
                    _contractVM.Attachments.Add(attachment);
                }
            }
            //Not from Edit and not from Agreement. That means we are on a contract partner navigated from a contract. Build new
            //contract for use in this page. Note that we use the model for binding, but we use the contract for building.
            else if (this._contractVM == null)
            {
                // The contract comes from the partner's "contract__vr" reference and is opened in
                // Detail state.
                SObject contractRef = null;
                this._contractPartnerModel.References.TryGetValue("contract__vr", out contractRef);
                VMBase vm = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(contractRef.id, "contract__v", contractRef.object_type__v, eObjectState.Detail, null);
                vm.PostInitInstance();
                vm.DisableLink = true;
                this._contractPage = vm.DescrPageControl.CreateTortenexPage(null);
                this._contractPage.SetDataContext(vm);
                this._contractPage.InitControls(false);
                this._contractPage.PageWidth = ViewUtils.GetVerticalPageWidth();

                // The new view model is the page's DataContext. _contractVM holds the same
                // instance, cast to VMContract.
                this.DataContext = vm;

                this._contractVM = vm as VMContract;
                this._contractVM.ContractPartner = this._contractPartnerModel;

                foreach (var attachment in _contractPartnerVM.Attachments)
                {
                    _contractVM.Attachments.Add(attachment);
                }
            }
            //We are coming from an agreement, so we don't have to worry about building contracts and only the VMContract will be worked with
            else
            {
                this._contractVM.DisableLink = true;
                // The page config is built from describe metadata for the contract's object type
                // and current state instead of the view model's own page control.
                DescribePageConfigBase config = DescribePageBuilder.CreatePageConfig("contract__v", this._contractVM.Contract.object_type__v, this._contractVM.VMState);
                this._contractPage = config.CreateTortenexPage(null);
                this._contractPage.DataContext = _contractVM;
                this._contractPage.InitControls(false);
                this._contractPage.PageWidth = ViewUtils.GetVerticalPageWidth();
                this.DataContext = this._contractVM;
                // The tab view's partner view model is filled only when it has not been set yet,
                // so an existing one is kept.
                if (_contractVM != null && _contractPartnerVM != null && _contractVM.CPVMForTabView is null)
                {
                    _contractVM.CPVMForTabView = _contractPartnerVM;
                }
            }
            // Looks up the account's display name from the partner's account id.
            _contractVM.AccountName = _metadataDbService.GetObjectNameFromId("account__v", this._contractPartnerModel.account__v);
            // ForSign is set here for every branch, since only the agreement branch set it
            // earlier.
            this._contractVM.ForSign = true;
            //add all the valid sections from the contract page to this contract partner sign page. We do not want certain,
            //sections, delineated below.
            foreach (TortenexSection section in this._contractPage.VSections)
            {
                // Photo capture sections, sections that would render collapsed and email control
                // sections are left off the signing page.
                if (section is PhotoCaptureControlSection ||
                    section.ToRender() == Visibility.Collapsed ||
                    section.DescribeSection.SectionSignals.Contains(global::Metadata.SectionSignalType.EmailControlSection))
                {
                    continue;
                }

                // A section that builds no element is skipped.
                FrameworkElement sectionElement = section.BuildToggleSection(new Thickness(10, 0, 0, 10), headerTypographyKey: TypographyThemeResourceKey.BodyMediumBold);
                if (sectionElement != null)
                {
                    this.ContractView.Items.Add(sectionElement);
                }
            }
            // The attachment section reads from the contract page and is added only when it has at
            // least one attachment.
            ContractSignatureAttachmentSection attachmentsSection = new(this._contractPage);
            if (attachmentsSection.Attachments.Count > 0)
            {
                FrameworkElement subViewElement = attachmentsSection.BuildToggleSection(new Thickness(10, 10, 0, 10), headerTypographyKey: TypographyThemeResourceKey.BodyMediumBold);
                if (subViewElement != null)
                {
                    this.Attachments.Children.Add(subViewElement);
                }
            }

            // When user signatures are allowed, the current user's stored signature is looked up
            // to pre-fill the user signature box.
            if (_contractVM.AllowUserSignature.Value)
            {
                IDataService dataSvc = DataServiceFactory.GetInstance();
                dataSvc.ObjectName = "user_detail__v";
                dataSvc.SelectFields = new HashSet<string>() { "user_signature__v" };
                // Single quotes in the user id are doubled so the id stays inside the string
                // literal. Sorting by modified date, newest first, puts the latest detail record
                // first.
                dataSvc.WhereClause = "user__v = '" + _metadataProvider.GetUserInfo().userId?.Replace("'", "''") + "' order by modified_date__v DESC";
                dataSvc.Execute(true);
                IList<SObject> records = dataSvc.GetSObjects();

                if (records != null && records.Count > 0)
                {
                    // Takes the most recent user detail record.
                    this._contractVM.UserDetail = records.FirstOrDefault() as MUserDetail;
                    // Copying the stored signature into the model before Loaded means Page_Loaded
                    // draws it and counts it toward enabling Accept.
                    if (!String.IsNullOrEmpty(_contractVM.UserDetail.user_signature__v))
                    {
                        this._contractPartnerModel.user_signature__v = _contractVM.UserDetail.user_signature__v;
                    }
                }
            }

        }

        /// <summary>
        /// Clears the signing and link flags set during navigation, so the contract view model
        /// behaves normally on other pages.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            _contractVM.ForSign = false;
            _contractVM.DisableLink = false;
            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Handler for Accept. Its save target depends on how the page was reached.
        /// </summary>
        private async void appBarButton_Click(object sender, RoutedEventArgs e)
        {
            if (_fromAgreement)
            {
                // The contract is saved with the Sign command, which carries the shared partner
                // model and its signatures.
                _contractVM.CommandName = KnownCommand.Sign;
                _contractVM.DoSave(true);

                // Returns to the stored return state if there is one; otherwise it opens the
                // partner's detail page with a fresh Detail-state view model.
                if (_contractVM.ReturnState != null)
                {
                    _contractVM.NavigateBacktoReturnState();
                }
                else
                {
                    CommonServiceLocator.ServiceLocator.Current.
                            GetInstance<INavigationService>().Navigate(this._contractPartnerModel.SObjName,
                            CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(this._contractPartnerModel.id, this._contractPartnerModel.SObjName, this._contractPartnerModel.object_type__v, eObjectState.Detail));
                }
            }
            else
            {
                //record values from this page into model from contract partner
                this._contractPartnerModel.signature_datetime__v = DateTime.Now;
                // The disclaimer is copied from the contract only when a contract view model
                // exists.
                if (_contractVM != null)
                {
                    this._contractPartnerModel.disclaimer__v = _contractVM.Disclaimer;
                }

                VMCallObjectiveInCallReport vmCallObjectiveInCallReport;
                // When the flow started from a call objective, the call objective is told about
                // the save (cancel flag false) before the partner is saved.
                if (CallObjectiveUtils.IsLaunchedByCallObjective(_contractPartnerVM, out vmCallObjectiveInCallReport))
                {
                    CallObjectiveUtils.ContractPartnerSaveCancelOperation(vmCallObjectiveInCallReport, _contractPartnerVM.ContractPartnerModel, false);
                }

                // Adds the fields set on this page to the query fields so the save includes them.
                // UnionWith ignores fields that are already present.
                this._contractPartnerVM.DataSvc.SelectFields.UnionWith(new HashSet<string>() { "signature__v", "signature_datetime__v", "contract_partner_status__v", "signee__v", "acknowledgment__v", "user_signature__v", "disclaimer__v" });

                //this will update in local db and sfdc.
                this._contractPartnerVM.DoSave(true);
                // After saving, returns to the call report, to the contract's return state, or to
                // the previous page, in that order of preference.
                bool launchedFromCallObjective = CallObjectiveUtils.IsLaunchedByCallObjective(_contractPartnerVM);
                if (launchedFromCallObjective)
                {
                    CallObjectiveUtils.NavigateBackToCallReport(_contractPartnerVM, true);
                }
                else if (_contractPartnerVM.ContractVM != null) //if this is not null, we initiated this from a contract or contract partner page, therefore we should go back to it.
                {
                    if (_contractPartnerVM.ContractVM.ReturnState != null)
                    {
                        _contractPartnerVM.NavigationService.NavigateTo(_contractPartnerVM.ContractVM.ReturnState);
                    }
                    else
                    {
                        _contractPartnerVM.NavigationService.GoBack();
                    }
                }
                else
                {
                    _contractPartnerVM.NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// Handler for Cancel. Nothing is saved.
        /// </summary>
        private void appBarCancel_Click(object sender, RoutedEventArgs e)
        {
            //When Cancel is tapped, pretty much always we should be going back to the previous page.
            //We don't want to save & the VMContractPartner object has not been given any values from this page.

            this._contractPartnerModel.user_signature__v = null;
            // Signature, acknowledgment and signee are cleared on the shared model, so the
            // contract view model does not keep the strokes captured here.
            this._contractPartnerModel.signature__v = null;
            this._contractPartnerModel.acknowledgment__v = false;
            this._contractPartnerModel.signee__v = null;

            // The edit flow is checked first, then the agreement flow, then the partner flow.
            if (this._fromEmContractEdit)
            {
                this._contractPartnerVM.NavigationService.GoBack();
            }
            else if (_fromAgreement)
            {
                // In the agreement flow, the contract's UseNavigateBack picks between going back
                // and navigating to the contract page with the same view model.
                if (_contractVM.UseNavigateBack)
                {
                    this._contractPartnerVM.NavigationService.GoBack();
                }
                else
                {
                    this._contractPartnerVM.NavigationService.Navigate("contract__v", _contractVM);
                }

            }
            else
            {
                VMCallObjectiveInCallReport vmCallObjectiveInCallReport;
                // For a call objective launch, the call objective is told about the cancel (cancel
                // flag true) before returning to the call report without a save.
                if (CallObjectiveUtils.IsLaunchedByCallObjective(_contractPartnerVM, out vmCallObjectiveInCallReport))
                {
                    CallObjectiveUtils.ContractPartnerSaveCancelOperation(vmCallObjectiveInCallReport,_contractPartnerVM.ContractPartnerModel,true);
                    CallObjectiveUtils.NavigateBackToCallReport(_contractPartnerVM, false);
                }
                else
                {
                    this._contractPartnerVM.NavigationService.GoBack();
                }
            }
        }

        /// <summary>
        /// SigningForUser stays true while the user popup is open and is reset in
        /// userTapToSign_EventAccept.
        /// </summary>
        private void UserTapToSign_Tapped(object sender, TappedRoutedEventArgs e)
        {
            _contractVM.SigningForUser = true;
            if (_userTapToSign == null)
            {
                this._userTapToSign = new TapToSignPopup(_contractVM, this._contractPartnerModel.user_signature__v, true);
                // The close event is wired only once, when the popup is first created, so the
                // handler is not added again on later taps.
                this._userTapToSign.EventClose += userTapToSign_EventAccept;
            }
            this._userTapToSign.Show();
        }

        /// <summary>
        /// Unlike the user popup, this one does not change SigningForUser.
        /// </summary>
        private void AccountTapToSign_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (_accountTapToSign == null)
            {
                this._accountTapToSign = new TapToSignPopup(_contractVM, this._contractPartnerModel.signature__v, true);
                this._accountTapToSign.EventClose += accountTapToSign_EventAccept;
            }
            this._accountTapToSign.Show();
        }

        private async void accountTapToSign_EventAccept(object sender, EventArgs e)
        {
            // Whatever strokes the popup holds when it closes replace the stored account
            // signature.
            this._contractPartnerModel.signature__v = this._accountTapToSign.GetStrokes();

            // An empty result clears the drawn image and disables Accept until a signature is
            // captured again.
            if (this._contractPartnerModel.signature__v == String.Empty)
            {
                this.AccountSignatureViewbox.Child = null;
                this.appBarAccept.IsEnabled = false;
            }
            else
            {
                // Applies the Page_Loaded rule: with user signatures allowed, Accept turns on only
                // if the user signature also exists.
                if (this._contractVM.AllowUserSignature.Value)
                {
                    if (!string.IsNullOrEmpty(this._contractPartnerModel.user_signature__v))
                    {
                        this.appBarAccept.IsEnabled = true;
                    }
                }
                else
                {
                    this.appBarAccept.IsEnabled = true;
                }
                await this.LoadSignatureImage(this._contractPartnerModel.signature__v, false);
            }
        }

        /// <summary>
        /// Turns a stored signature string into an Image and puts it in the user or account box.
        /// When the conversion returns null, the box keeps its current content.
        /// </summary>
        private async Task LoadSignatureImage(string signature, bool userSignatureImage)
        {
            Image userSignatureImg = await TortenexSignaturePageField.StringToImage(signature);
            if (userSignatureImg == null)
            {
                return;
            }
            if (userSignatureImage)
            {
                this.UserSignatureViewbox.Child = userSignatureImg;
            }
            else
            {
                this.AccountSignatureViewbox.Child = userSignatureImg;
            }
        }

        private async void userTapToSign_EventAccept(object sender, EventArgs e)
        {
            // The flag set when the user popup opened is reset as soon as it closes.
            _contractVM.SigningForUser = false;
            this._contractPartnerModel.user_signature__v = this._userTapToSign.GetStrokes();

            // An empty user signature removes the drawn image and disables Accept.
            if (this._contractPartnerModel.user_signature__v == String.Empty)
            {
                this.UserSignatureViewbox.Child = null;
                this.appBarAccept.IsEnabled = false;
            }
            else
            {
                if (this._contractVM.AllowUserSignature.Value)
                {
                    // With user signatures allowed, Accept also needs the account signature, so a
                    // user signature alone leaves the button as it was.
                    if (!String.IsNullOrEmpty(this._contractPartnerModel.signature__v))
                    {
                        this.appBarAccept.IsEnabled = true;
                    }
                }
                else
                {
                    this.appBarAccept.IsEnabled = true;
                }
                await this.LoadSignatureImage(this._contractPartnerModel.user_signature__v, true);
            }
        }

        /// <summary>
        /// The spacer size is computed on first layout and again on every size change.
        /// </summary>
        private void ContentGrid_Loaded(object sender, RoutedEventArgs e)
        {
            ResizeOverFlow();
        }

        /// <summary>
        /// Sizes the OverFlowResize spacer so the content fills at least the height of the scroll
        /// viewer.
        /// </summary>
        private void ResizeOverFlow()
        {
            double mainHeight = MainScroll.ActualHeight;
            // The spacer's current height is subtracted so it is not counted twice. For example,
            // with a scroll height of 900, a top of 500, a bottom of 300 and a spacer of 100, the
            // content measures 700 and the spacer becomes 200.
            double innerHeight = TopGrid.ActualHeight + SignatureBottom.ActualHeight - OverFlowResize.ActualHeight;
            if (innerHeight < mainHeight)
            {
                OverFlowResize.Height = mainHeight - innerHeight;
            }
            else
            {
                // When the content already fills the scroll viewer, the spacer collapses to zero.
                OverFlowResize.Height = 0;
            }
        }

        private void ContentGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeOverFlow();
        }
    }
}
