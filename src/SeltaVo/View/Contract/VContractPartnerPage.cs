/*
 * Supplies the contract partner page and the value converters its markup binds to. The converters
 * compare an object-type string with the contract line type's name and turn the result into a
 * radio button's check state, a button style or a visibility. One converter also reads attachment
 * layout from the contract view model passed as its parameter. The page builds its title bar,
 * action flyout and app bar buttons from the layout's button list, and filters each one through
 * DisplayButton, whose rules depend on view or edit mode, lock and signature state. When the
 * record was opened from a call objective, the back button instead returns to the call report
 * without saving.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Input;

using Tortenex.CrmDesktop.Common.Features;
using Metadata.SeltaVo.Metadata.VaultLayout;

using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.Settings;
using SeltaVo.ViewModel.NotesAndAttachments;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Metadata;
using SeltaVo.Utils;
using CommonServiceLocator;
using SeltaVo.Service;


namespace SeltaVo.View.Contract
{

    /// <summary>
    /// Picks the partner app bar button style from an object-type string. As a side effect it sets
    /// the check state of the RadioButton passed as the converter parameter, so that parameter has
    /// to be a RadioButton.
    /// </summary>
    class ContractPartnerIconConverter : IValueConverter
    {
        /// <summary>
        /// An empty value or the contract line type name gives the off style with the button
        /// unchecked. Any other non-empty value gives the on style with the button checked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string val = value as string;
            RadioButton rbtn = parameter as RadioButton;

            // The _App_Resources need to be changed to match if in a seperate app
            if (string.IsNullOrEmpty(val))
            {
                rbtn.IsChecked = false; ;
                return Application.Current.Resources["ContractPartnerOffAppBarButtonStyle"] as Style;
            }

            // The comparison is against the enum member's name text, so the bound value must hold
            // exactly that spelling.
            if (val == eObjectTypes.contract_line__v.ToString())
            {
                rbtn.IsChecked = false; ;
                return Application.Current.Resources["ContractPartnerOffAppBarButtonStyle"] as Style;
            }
            
            {
                rbtn.IsChecked = true; ;
                return Application.Current.Resources["ContractPartnerOnAppBarButtonStyle"] as Style;
            }
        }

        /// <summary>
        /// Conversion is one-way only; a two-way binding that pushes a value back would hit this
        /// NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }

    }




    /// <summary>
    /// Always returns the same contract app bar style. Only the check state of the RadioButton
    /// parameter depends on the value.
    /// </summary>
    class ContractHeaderIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string val = value as string;
            RadioButton rbtn = parameter as RadioButton;

            // The if/else below runs afterwards regardless of this branch. An empty string is not
            // the line type name, so for empty input the final state is checked.
            if (string.IsNullOrEmpty(val))
            {
                rbtn.IsChecked = false; ;
            }

            // Only the contract line type ends unchecked; every other value ends checked.
            if (val == eObjectTypes.contract_line__v.ToString())
            {
                rbtn.IsChecked = false; ;
            }

            else
            {
                rbtn.IsChecked = true; ;
            }

            return Application.Current.Resources["ContractAppBarButtonStyle"] as Style;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }



    /// <summary>
    /// Value-only counterpart of the partner icon converter that returns a boolean instead of
    /// touching a control. It gives false for an empty value or the contract line type and true
    /// otherwise.
    /// </summary>
    class ContractPartnerIconIsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string val = value as string;

            if (string.IsNullOrEmpty(val))
            {
                return false;
            }

            if (val == eObjectTypes.contract_line__v.ToString())
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }


    /// <summary>
    /// Returns true only for a null or empty value; the contract line type and every other value
    /// give false, so the header reads as selected while no object type is set.
    /// </summary>
    class ContractHeaderIconIsCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string val = value as string;

            if (string.IsNullOrEmpty(val))
            {
                return true;
            }

            if (val == eObjectTypes.contract_line__v.ToString())
            {
                return false;
            }
            
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows the photo icon only for a non-empty value that is not the contract line type, and only
    /// when the layout has attachments. The parameter is expected to be a VMContract whose
    /// CPVMForTabView and DescrPageControl are set.
    /// </summary>
    class PhotoIconVisibilityConverter :IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string val = value as string;

            if (string.IsNullOrEmpty(val))
            {
                return Visibility.Collapsed ;
            }

            if (val == eObjectTypes.contract_line__v.ToString())
            {
                return Visibility.Collapsed;
            }
            else if ((parameter as VMContract).CPVMForTabView.DescrPageControl.IsAttachmentOnLayout)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Shows or hides More Actions for a section, depending on the bound flag. When the flag is
    /// true, the Header, Lines and Partner sections are collapsed and others are visible; when it
    /// is false the mapping flips. Example: true with "Lines" gives Collapsed, and false with
    /// "Notes" also gives Collapsed.
    /// </summary>
    class MoreActionsVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The as-cast yields null for a value that is not a bool, and null takes the else
            // branch just like false.
            bool? hasControl = value as bool?;
            string sectionName = parameter as string;
            

            if(hasControl == true)
            {
                // Section names are matched exactly and case-sensitively against the string
                // parameter.
                if (sectionName == "Header" || sectionName == "Lines" || sectionName == "Partner")
                    return Visibility.Collapsed; 
                else
                    return Visibility.Visible; 
            }
            else
            {
                if (sectionName == "Header" || sectionName == "Lines" || sectionName == "Partner")
                    return Visibility.Visible; 
                else
                    return Visibility.Collapsed; 
            }

            

        }


        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }





    /// <summary>
    /// Contract partner detail page that extends the shared page to decide which layout buttons
    /// appear, and where: in the title bar, the action flyout or the app bar.
    /// </summary>
    class VContractPartnerPage : TortenexPage
    {
        /// <summary>
        /// Null unless BuildCustomTortenexMenuBar ran for a record opened from a call objective and
        /// was given a back button.
        /// </summary>
        private Button _backButton;

        public VContractPartnerPage(DescribePageConfigBase descr ) : base( descr )
        {
            var vm = this.DataContext;
        }

        /// <summary>
        /// Adds contract-specific styling and visibility to each app bar button the base builds; a
        /// null from the base passes through untouched.
        /// </summary>
        protected override ButtonBase BuildAppBarButton( TortenexButton detail )
        {
            ButtonBase appBarButton = base.BuildAppBarButton( detail );

            if(appBarButton != null)
            {
                // The activate action gets the submit style and shows only while CanActivate is
                // true; every other action shows only while IsUnlocked is true. Neither binding
                // has a Source, so both resolve against the button's inherited DataContext.
                if(detail.DescribeLayoutAction.Name == "activate__v")
                {
                    appBarButton.Style = Application.Current.Resources["SubmitTortenexAppBarButtonStyle"] as Style;

                    appBarButton.SetBinding(UIElement.VisibilityProperty,
                                            new Binding
                                            {
                                                Path = new PropertyPath("CanActivate"),
                                                Converter = new SeltaVo.View.Converter.BooleanToVisibilityConverter()
                                            });

                    // Sets the accessible name from the layout label so screen readers can
                    // announce the button.
                    AutomationProperties.SetName(appBarButton, detail.DescribeLayoutAction.Label);

                }
                else
                {
                    appBarButton.SetBinding(UIElement.VisibilityProperty,
                                                new Binding
                                                {
                                                    Path = new PropertyPath("IsUnlocked"),
                                                    Converter = new SeltaVo.View.Converter.BooleanToVisibilityConverter()
                                                });

                }
            }

            return appBarButton;

            
        }

        /// <summary>
        /// Fills the title bar's right panel in this order: up to three sign items, then Cancel in
        /// edit mode, then More when the flyout has entries.
        /// </summary>
        internal override void ConstructTitlebar(Controls.TortenexTitlebar titlebar)
        {

            base.ConstructTitlebar(titlebar);
            List<ActionItem> actionItems = new List<ActionItem>();

            // the first three standard buttons go into the right panel
            var btnCtrls = this.DescribePage.TortenexButtons.Where(x => DisplayButton(x.DescribeLayoutAction) && getStandardItemFromButton(x, includeLabel: false) != null);
            // getStandardItemFromButton returns an item only for sign__v, so the filter above
            // keeps only visible sign buttons. The loop builds each item again and stops counting
            // at three. Example: four visible sign buttons give three items.
            var index = 0;

            foreach (var b in btnCtrls)
            {
                var button = getStandardItemFromButton(b, includeLabel: false);
                if (button != null)
                {
                    actionItems.Add(button);
                    index++;
                }

                if (index == 3) break;
            }


            if (this.IsEditMode)
            {
                actionItems.Add(buildTitleCancelItem());
            }


            // The More button depends on ActionFlyoutVM already holding items, so
            // InitVMActionFlyout has to run first for More to appear.
            if (this.DataContext.ActionFlyoutVM != null && this.DataContext.ActionFlyoutVM.ActionItems.Count > 0)
            {
                var moreButton = buildTitleMoreButton();
                actionItems.Add(moreButton);
            }



            // The new action list is set as the right panel's DataContext and also stored on the
            // view model; after that, the panel's previously built buttons are cleared.
            titlebar.RightPlanelBtnsCtrl.DataContext = this.DataContext.TitleBarRightPanelActionsVM =
                new SeltaVo.ViewModel.VMActionItems(this.DataContext, actionItems);
            titlebar.ClearButonsFromRightPlanel();
        }

        /// <summary>
        /// Builds the flyout items for the current mode and stores them in the view model's
        /// ActionFlyoutVM, which ConstructTitlebar reads.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            // In view mode the order is sign items, Go Online, Clone, Edit, Activate, Delete, and
            // each item is added only when its own checks pass.
            if (this.ViewMode)
            {
                var items = new List<SeltaVo.ViewModel.ActionItem>();
                var btnCtrls = this.DescribePage.TortenexButtons.ToList<TortenexButton>();

                if (btnCtrls.Count > 0)
                {
                    // Only sign__v buttons produce an item here. They are removed from btnCtrls,
                    // and the last one is flagged as a split item.
                    var btnItems = btnCtrls.Where(x => getStandardItemFromButton(x, includeLabel: true) != null && DisplayButton(x.DescribeLayoutAction));

                    foreach (var b in btnItems.ToList<TortenexButton>())
                    {
                        items.Add(getStandardItemFromButton(b, includeLabel: true));
                        btnCtrls.Remove(b);
                    }

                    var lastButton = items.LastOrDefault();
                    if (lastButton != null) lastButton.IsSplitItem = true;
                }

                // Go Online is offered only when the record id is shorter than 20 characters and
                // the object is neither call2__v nor key_message__v. Example: an 18-character id
                // adds the item, while a 36-character id skips it.
                if (this.DataContext != null && this.DataContext.Model != null && this.DataContext.Model.id.Length < 20)
                {
                    if (!new List<string> { eSubType.call2__v.ToString(), eSubType.key_message__v.ToString() }.Contains(this.DataContext.SObjectName))
                    {
                        // This item has no click handler; it runs GoOnlineCommand through
                        // CommandPath, with "PlacementTargetButton" as the parameter.
                        var vaultEditItem = new SeltaVo.ViewModel.ActionItem(null)
                        {
                            Key = "GO_ONLINE",
                            DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"),
                            CommandPath = "GoOnlineCommand",
                            CommandParameter = "PlacementTargetButton",
                            DSButtonStyle = DSButtonStyle.Caution,
                            DSButtonType = DSButtonType.Secondary
                        };

                        items.Add(vaultEditItem);
                    }
                }


                // The clone, edit, activate and delete lookups search the full TortenexButtons
                // list, not the reduced btnCtrls, so they are found whether or not the sign pass
                // removed something.
                var cloneButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "clone__v");

                // Clone needs a command binding as well as a displayable layout action, and its
                // command path is copied from that binding. An empty layout label falls back to
                // the catalog's Copy text.
                if (cloneButton != null && cloneButton.CommandBinding != null && DisplayButton(cloneButton.DescribeLayoutAction))
                {
                    var cloneItem = new SeltaVo.ViewModel.ActionItem(null)
                    {
                        Key = "Clone",
                        DisplayName = string.IsNullOrEmpty(cloneButton.DescribeLayoutAction.Label) ?
                            MessageManager.getMessageCatalogWithDefault("copy__v", MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Copy") :
                            cloneButton.DescribeLayoutAction.Label,
                        CommandPath = cloneButton.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Caution,
                        DSButtonType = DSButtonType.Secondary
                    };

                    items.Add(cloneItem);
                }

                var editButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "edit__v");

                // Edit uses the common catalog text rather than the layout label, and its command
                // path comes from the button's binding.
                if (editButton != null && editButton.CommandBinding != null && DisplayButton(editButton.DescribeLayoutAction))
                {
                    var editItem = new SeltaVo.ViewModel.ActionItem(null)
                    {
                        Key = "Edit",
                        DisplayName = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_EDIT,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "EDIT"),
                        CommandPath = editButton.CommandBinding.Path?.Path,
                        DSButtonStyle = DSButtonStyle.Caution,
                        DSButtonType = DSButtonType.Secondary
                    };

                    items.Add(editItem);
                }

                var activateButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "activate__v");

                // Activate needs no command binding. It runs CommandActivate_vod, and its
                // visibility follows CanActivate, the same flag that drives the activate app bar
                // button.
                if (activateButton != null && DisplayButton(activateButton.DescribeLayoutAction))
                {
                    var activateItem = new SeltaVo.ViewModel.ActionItem(null)
                    {
                        DisplayName = activateButton.DescribeLayoutAction.Label,
                        CommandPath = "CommandActivate_vod",
                        VisibilityPath = "CanActivate",
                        DSButtonStyle = DSButtonStyle.Caution,
                        DSButtonType = DSButtonType.Secondary
                    };

                    items.Add(activateItem);
                }


                var deleteButton = this.DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "delete__v");
                if (deleteButton != null && DisplayButton(deleteButton.DescribeLayoutAction))
                {
                    // Delete is the only item wired through a click handler instead of a command
                    // path, and it is marked to show in red.
                    var deleteItem = new SeltaVo.ViewModel.ActionItem(null)
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(
                            MessageCatalogConstants.MSG_COMMON_DELETE,
                            MessageCatalogConstants.MSG_CAT_COMMON,
                            "Delete"
                        ),
                        ActionItemClick = DeleteBtn_Click,
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Caution,
                        DSButtonType = DSButtonType.Secondary
                    };

                    items.Add(deleteItem);
                }


                this.DataContext.ActionFlyoutVM = new SeltaVo.ViewModel.VMActionItems(this.DataContext, items);
            }
            else
            {
                // In edit mode the sign items come first, followed by the attachment and save
                // items, which are looked up in btnCtrls after the sign buttons have been removed
                // from it.
                List<ActionItem> actionItems = new List<ActionItem>();

                var btnCtrls = this.DescribePage.TortenexButtons.ToList<TortenexButton>();

                if (btnCtrls.Count > 0)
                {
                    var btnItems = btnCtrls.Where(x => getStandardItemFromButton(x, includeLabel: true) != null && DisplayButton(x.DescribeLayoutAction));

                    foreach (var b in btnItems.ToList<TortenexButton>())
                    {
                        actionItems.Add(getStandardItemFromButton(b, includeLabel: true));
                        btnCtrls.Remove(b);
                    }

                    var lastButton = actionItems.LastOrDefault();
                    if (lastButton != null) lastButton.IsSplitItem = true;
                }

                // Only the first displayable button with each name is used.
                var attachmentButton = btnCtrls.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "addattachment__v");
                if (attachmentButton != null)
                {
                    actionItems.Add(buildTitleCameraAttachment(attachmentButton.DescribeLayoutAction.Label));
                }

                var saveButton = btnCtrls.FirstOrDefault(x => DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "save__v");
                if (saveButton != null)
                {
                    actionItems.Add(buildSaveActionItem(saveButton.DescribeLayoutAction.Label));
                }

                this.DataContext.ActionFlyoutVM = new SeltaVo.ViewModel.VMActionItems(this.DataContext, actionItems);
            }
        }


        /// <summary>
        /// Maps a layout button to a standard title item. Only sign__v yields one, and every other
        /// button returns null, which both callers use as their filter.
        /// </summary>
        private ActionItem getStandardItemFromButton(TortenexButton btn, bool includeLabel)
        {
            if (btn.DescribeLayoutAction.Name == "sign__v")
            {
                return buildTitleSign(btn.DescribeLayoutAction.Label, includeLabel);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// After the base controls are built, appends a contract attachment section when the layout
        /// has attachments.
        /// </summary>
        public override void InitControls( bool withoutRelatedLists )
        {
            base.InitControls( withoutRelatedLists );

            if (this.DescribePage.IsAttachmentOnLayout)
            {
                ContractAttachmentSection contractAttachmentSection = new ContractAttachmentSection( this);
                this.VSections.Add( contractAttachmentSection );

                // To change the Contract attachements readonly if the agreement is signed
                VMContractPartner cpVm = this.DataContext as VMContractPartner;
                // For a signed agreement, every attachment in the new section becomes read-only;
                // otherwise the attachments are left as the section created them.
                if (cpVm.ContractModel != null && cpVm.ContractModel.agreement__v && cpVm.ContractModel.contract_status__v == "signed__v")
                {
                    foreach (var item in contractAttachmentSection.Attachments)
                    {
                        item.IsReadOnly = true;
                    }
                }

            }
        }

        /// <summary>
        /// Decides a layout button's visibility on this page. Any rule that returns here overrides
        /// base.DisplayButton; otherwise the base decides. It returns false when there is no
        /// contract partner view model or no model.
        /// </summary>
        internal override Boolean DisplayButton(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction detail)
        {
            var vmContract = this.DataContext as VMContractPartner;
            if (vmContract == null || vmContract.Model == null)
            {
                return false;
            }

            var model = vmContract.Model as MContractPartner;


            // In view mode, a record opened from a call objective, or one that is locked, shows no
            // buttons at all.
            if (ViewMode && model != null)
            {
                if (CallObjectiveUtils.IsLaunchedByCallObjective(vmContract))
                {
                    return false;
                }

                if ( model.lock__v )
                {
                    return false;
                }

                // Sign shows whenever the template agreement can be signed, even if
                // model.canSign() is false. Otherwise a false canSign hides it and a true one
                // defers to the base.
                if (detail.Name == eButton.sign__v.ToString())
                {
                    if (vmContract.CanSignTemplateAgreement())
                    {
                        return true;
                    }

                    if (model.canSign() == false)
                        return false;
                }

                if (detail.Name == eButton.edit__v.ToString())
                {
                    //1. if agreement__v is true then contract_status__v = 'not_signed__v' then allow to edit if not, dont allow
                    if (vmContract.ContractModel != null && vmContract.ContractModel.agreement__v)
                    {
                        if(vmContract.ContractModel.contract_status__v == "signed__v")
                        {
                            return false;
                        }
                        else
                        {
                            // Returning true here skips the base check entirely for unsigned
                            // agreements.
                            return true;
                        }
                    }

                    //2. normal partner signature (agreement__v is false) then if [signature_datetime__v is null]/[not signed] - > allow editing else do not allow editing
                    if (model.IsContractStatusSigned() || model.signature_datetime__v.HasValue)
                    {
                        return false;
                    }
                }
            }
            else if (ViewMode == false)
            {
                // In edit mode Activate is always hidden, and Sign is hidden when the model is not
                // an MContractPartner or cannot be signed; all other buttons go to the base.
                if (detail.Name == eButton.activate__v.ToString() || detail.Name == eButton.sign__v.ToString())
                {
                    if (detail.Name == eButton.sign__v.ToString() && model != null)
                    {
                        if (model.canSign() == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return base.DisplayButton(detail);
        }


        /// <summary>
        /// Acts only for records launched from a call objective. It drops the back button's
        /// original handlers through the supplied action and routes taps to the call report. Any
        /// exception is caught and ignored, leaving the bar in whatever state it had reached.
        /// </summary>
        internal override void BuildCustomTortenexMenuBar(Button backButton, System.Action ClearOriginalEventsInBackButton)

        {
            try
            {
                VMContractPartner cp = DataContext as VMContractPartner;
                if (cp == null || CallObjectiveUtils.IsLaunchedByCallObjective(cp) == false)
                {
                    return;
                }

                //Back Button
                if (backButton != null)
                {
                    if (ClearOriginalEventsInBackButton != null)
                    {
                        ClearOriginalEventsInBackButton();
                    }

                    _backButton = backButton;
                    // The button is kept so CustomTortenexMenuBarCleanUp can detach this handler
                    // later.
                    _backButton.Tapped += backButton_Tapped;
                }

            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Outside the call-objective flow the base back button is used. Inside it, a styled button
        /// with an empty accessible name sends taps to backButton_Tapped.
        /// </summary>
        protected override Button buildTitleBackButton()
        {
            VMContractPartner cp = this.DataContext as VMContractPartner;
            if (cp == null || CallObjectiveUtils.IsLaunchedByCallObjective(cp) == false)
            {
                return base.buildTitleBackButton();
            }

            Button btn = new Button { Style = Application.Current.Resources["SunriseBackButtonStyle"] as Style };

            INavigationService _NavigationService = ServiceLocator.Current.GetInstance<INavigationService>();

            AutomationProperties.SetName(btn, "");
            btn.Tapped += backButton_Tapped;

            return btn;
        }



        /// <summary>
        /// Turns on the custom menu bar only while creating a record launched from a call
        /// objective; this method never sets the flag back to false.
        /// </summary>
        internal override void SetDataContext(VMBase viewModel)
        {
            base.SetDataContext(viewModel);

            if (viewModel != null && CallObjectiveUtils.IsLaunchedByCallObjective(viewModel) && viewModel.VMState == SeltaVo.Metadata.eObjectState.Creating)
            {
                IsCustomTortenexMenuBar = true;
            }
        }

        /// <summary>
        /// Runs the base cleanup and then detaches the handler added in BuildCustomTortenexMenuBar;
        /// when no custom bar was built the field is null and nothing is detached.
        /// </summary>
        internal override void CustomTortenexMenuBarCleanUp()
        {
            base.CustomTortenexMenuBarCleanUp();

            if (_backButton != null)
            {
                _backButton.Tapped -= backButton_Tapped;
            };
        }

        /// <summary>
        /// Returns to the call report without saving.
        /// </summary>
        void backButton_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var vmContract = this.DataContext;
            // The same handler serves both the custom menu bar's back button and the one built by
            // buildTitleBackButton.
            CallObjectiveUtils.NavigateBackToCallReport(this.DataContext, doSave: false);
        }
    }
}
