/*
 * Drives the contract page. It decides which layout actions a contract may show, builds the title
 * bar and the action flyout from those actions, and in edit mode adds a segmented selector for
 * Header, Partner and Lines. DisplayButton is the filter that every builder consults, and
 * getStandardItemFromButton turns sign__v and viewsign__v into title items. The selector buttons
 * write RelatedObjToDisplay on the VMContract held in DataContext. Cleanup detaches the selector
 * handlers and resets the check state that BuildExtraElements and the Loaded handler set up.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using Windows.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.ViewModel;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.NotesAndAttachments;

namespace SeltaVo.View.Contract
{
	internal class VContractPage : TortenexPage2<View.Metadata.Contract.DescribeContractPage, VMContract>
	{
		internal Button BtnSelectAll;
		internal Button BtnAddSelected;
		internal Button BtnDeselect;
		internal ListView mainListView;
		/// <summary>
		/// Created in BuildExtraElements only when the layout has a matching action, so these can
		/// stay null; Cleanup and UpdateVisualSteteButton check for that.
		/// </summary>
		private SeltaVo.View.Controls.TopMenuRadioButton _contractHeader;
		private SeltaVo.View.Controls.TopMenuRadioButton _contractPartnerBtn;
		private SeltaVo.View.Controls.TopMenuRadioButton _contractLineBtn;
		

		public VContractPage(SeltaVo.View.Metadata.DescribePageConfigBase descr) : base(descr)
		{
			
		}

		/// <summary>
		/// Hides every action when there is no contract, when the view model is locked, or when the
		/// contract is not an agreement. For signed agreements it then hides mode-specific actions,
		/// and otherwise defers to the base rules. Example: a signed agreement in view mode asked
		/// about "edit__v" returns false, while "delete__v" falls through to base.DisplayButton.
		/// </summary>
		internal override bool DisplayButton(DescribeLayoutAction detail)
		{
			VMContract vmContract = DataContext as VMContract;

			if (vmContract == null || vmContract?.Contract == null)
				return false;

			if (vmContract.IsLocked() || !vmContract.Contract.agreement__v)
				return false;

			// agreement__v is already known to be true here because of the early return above, so
			// these blocks depend only on the status and the action name.
			if (ViewMode)
			{
				if (vmContract.Contract.agreement__v && (detail.Name == "viewmodesign__v" || detail.Name == "edit__v") && vmContract.Contract.contract_status__v == "signed__v")
					return false;
			}
			if (!ViewMode)
			{
				if (vmContract.Contract.agreement__v && vmContract.Contract.contract_status__v == "signed__v")
				{
					if (detail.Name == "save__v" || detail.Name == "sign__v" ||
						detail.Name == "attachfromcamera__v" || detail.Name == "attachfromphotolibrary__v" ||
						detail.Name == "addattachment__v" || detail.Name == "deleteline__v")
						return false;
				}
			}

			return base.DisplayButton(detail);
		}

		/// <summary>
		/// Runs the base cleanup first, then lets the contract line list release its own resources.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();
			ContractLineRelatedListEdit line = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "contract_line__v") as ContractLineRelatedListEdit;
			if (line is not null && line.Control != null)
				(line.Control as ViewContractLine).CleanUp();
			// Removes the handlers added in BuildExtraElements and unchecks the selector buttons.
			if (_contractHeader != null)
			{
				_contractHeader.Click -= ContractHeader_Click;
				_contractHeader.Loaded -= _contractHeader_Loaded;
				_contractHeader.IsChecked = false;
			}
			if (_contractPartnerBtn != null)
			{
				_contractPartnerBtn.Click -= ContractPartner_Click;
				_contractPartnerBtn.IsChecked = false;
			}
			if (_contractLineBtn != null)
			{
				_contractLineBtn.Click -= ContractLine_Click;
				_contractLineBtn.IsChecked = false;
			}
		}

		/// <summary>
		/// After the base sections are built, appends the attachment section when the layout
		/// contains one.
		/// </summary>
		public override void InitControls(bool withoutRelatedLists)
		{
			base.InitControls(withoutRelatedLists);
			if (DescribePage.IsAttachmentOnLayout)
			{
				ContractAttachmentSection attachSection = new ContractAttachmentSection(this);
				VSections.Add(attachSection);
				VMContract cont = DataContext as VMContract;
				// On a signed contract, every attachment loaded into the section is made read-only
				// so it cannot be edited.
				if(cont.Contract.contract_status__v == "signed__v")
					foreach (VMAttachment attach in attachSection.Attachments)
						attach.IsReadOnly = true;
			}
		}
		/// <summary>
		/// View-mode title bar: places up to three sign-type items on the right panel, then a More
		/// button.
		/// </summary>
		private void buildViewModeTitle(TortenexTitlebar titlebar)
		{
			base.ConstructTitlebar(titlebar);

			List<ActionItem> actionItems = new List<ActionItem>();

			// The filter keeps only actions that getStandardItemFromButton maps to an item, which
			// means sign__v and viewsign__v; each surviving action is mapped again in the loop.
			var buttons = DescribePage.TortenexButtons.Where(
				x => DisplayButton(x.DescribeLayoutAction) && getStandardItemFromButton(x) != null
			);

			int countAdded = 0;
			foreach (var button in buttons)
			{
				var item = getStandardItemFromButton(button);
				if (item != null) 
				{
					actionItems.Add(item);
					countAdded++;
				}

				// Caps the right panel at three direct items; anything else can only be reached
				// through the flyout.
				if (countAdded == 3) break;
			}
			// The More button is added only when an action flyout already exists and holds items,
			// so InitVMActionFlyout has to run first for it to appear.
			if (DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems.Count > 0)
			{
				ActionItem moreButton = buildTitleMoreButton();
				actionItems.Add(moreButton);
			}
			// The same VMActionItems is stored on the view model and used as the panel's
			// DataContext.
			titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actionItems);
			titlebar.ClearButonsFromRightPlanel();
		}
		/// <summary>
		/// Edit mode clears the title bar, adds a Cancel button on the left and puts the sign items
		/// plus More on the right.
		/// </summary>
		internal override void ConstructTitlebar(TortenexTitlebar titlebar)
		{
			// If the page is view mode
			if (!this.IsEditMode)
			{
				buildViewModeTitle(titlebar);
				return;
			}

			// Needs a VMTortenexTitlebar with a parent view model before the title bar is cleared
			// and rebuilt.
			if (titlebar is null || titlebar.DataContext == null || !(titlebar.DataContext is VMTortenexTitlebar) || (titlebar.DataContext as VMTortenexTitlebar)?.ParentVM == null)
				return;

			titlebar.CleanTitlebar();

			// Create Cancel Button
			Button cancelButton = buildTitleCancelButton();
			titlebar.LeftPanel.Children.Add(cancelButton);


			List<ActionItem> actionItems = new List<ActionItem>();

			var buttons = DescribePage.TortenexButtons.Where(
				x => DisplayButton(x.DescribeLayoutAction) && getStandardItemFromButton(x) != null
			);

			int countAdded = 0;
			foreach (var button in buttons)
			{
				var item = getStandardItemFromButton(button);
				if (item != null) 
				{
					actionItems.Add(item);
					countAdded++;
				}

				if (countAdded == 3) break;
			}
	

			// Unlike view mode, edit mode adds More even when the flyout is empty.
			ActionItem moreButton = buildTitleMoreButton();
			actionItems.Add(moreButton);

			titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, actionItems);
			titlebar.ClearButonsFromRightPlanel();
		}
		/// <summary>
		/// Edit mode only: builds a rounded, bordered grid that holds one equal star-width column
		/// for each of the header__v, partner__v and lines__v actions found, in that order.
		/// Example: with only header and lines present, the header sits in column 0 with left
		/// corners rounded, and lines sits in column 1 with a left divider and right corners
		/// rounded.
		/// </summary>
		public override UIElement BuildExtraElements()
		{
			if (this.ViewMode)
			{
				return null;
			}

			var borderBrush = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.TortenexStepsAndPipelineProgressLineColor);
			// The grid's DataContext is the view model, which the Lines button's LinesLabel
			// binding resolves against.
			Grid mainGrid = new Grid { DataContext = this.ViewModel, BorderThickness = new Thickness(1), BorderBrush = borderBrush, CornerRadius = new CornerRadius(5), HorizontalAlignment = HorizontalAlignment.Left, Margin = new Thickness(24, 0, 32, 0) };
			var radioButtonStyle = Application.Current.Resources["titleBarSelectorRadio"] as Style;
			// Counts the columns used so far, so each new button takes the next free column no
			// matter which earlier actions were missing.
			int countSpotAdded = 0;
			Thickness paddingWithSize = new Thickness(10, 5, 10, 5);
			TortenexButton headerBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "header__v");
			if (headerBtn is not null)
			{
                #region header button
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				// All three buttons share a GroupName, so checking one unchecks the others.
				_contractHeader = new SeltaVo.View.Controls.TopMenuRadioButton { GroupName = "contract__v" };
				_contractHeader.Style = radioButtonStyle;
				_contractHeader.Padding = paddingWithSize;
				Grid.SetColumn(_contractHeader, countSpotAdded);
				countSpotAdded++;
				mainGrid.Children.Add(_contractHeader);
				_contractHeader.CornerRadius = new CornerRadius(5, 0, 0, 5);
				AutomationProperties.SetName(_contractHeader, headerBtn.DescribeLayoutAction.Label);
				_contractHeader.Content = headerBtn.DescribeLayoutAction.Label;
				_contractHeader.Click += ContractHeader_Click;
				// Loaded syncs the initial check state with what the view model is currently
				// displaying.
				_contractHeader.Loaded += _contractHeader_Loaded;
				#endregion
			}
			// Tracks the rightmost of the partner and lines buttons so that only it receives the
			// rounded right corners.
			SeltaVo.View.Controls.TopMenuRadioButton lastButton = null;
			TortenexButton partnerBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "partner__v");
			if (partnerBtn is not null)
			{
                #region partner button
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				_contractPartnerBtn = new SeltaVo.View.Controls.TopMenuRadioButton { GroupName = "contract__v" };
				lastButton = _contractPartnerBtn;
				_contractPartnerBtn.Style = radioButtonStyle;
				_contractPartnerBtn.Padding = paddingWithSize;
				_contractPartnerBtn.BorderBrush = borderBrush;
				_contractPartnerBtn.BorderThickness = new Thickness(1, 0, 0, 0);
				Grid.SetColumn(_contractPartnerBtn, countSpotAdded);
				countSpotAdded++;
				mainGrid.Children.Add(_contractPartnerBtn);
				AutomationProperties.SetName(_contractPartnerBtn, partnerBtn.DescribeLayoutAction.Label);
				_contractPartnerBtn.Content = partnerBtn.DescribeLayoutAction.Label;
				_contractPartnerBtn.Click += ContractPartner_Click;
				#endregion
			}

			TortenexButton lineBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "lines__v");
			if (lineBtn is not null)
			{
                #region line button
				mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				_contractLineBtn = new SeltaVo.View.Controls.TopMenuRadioButton { GroupName = "contract__v" };
				lastButton = _contractLineBtn;
				_contractLineBtn.Style = radioButtonStyle;
				_contractLineBtn.Padding = paddingWithSize;
				Grid.SetColumn(_contractLineBtn, countSpotAdded);
				countSpotAdded++;
				_contractLineBtn.BorderBrush = borderBrush;
				_contractLineBtn.BorderThickness = new Thickness(1, 0, 0, 0);
				mainGrid.Children.Add(_contractLineBtn);
				AutomationProperties.SetName(_contractLineBtn, lineBtn.DescribeLayoutAction.Label);
				// The Lines label is bound rather than set once, so it follows LinesLabel changes
				// on the view model.
				_contractLineBtn.SetBinding(ContentControl.ContentProperty, new Binding { Path = new PropertyPath(nameof(ViewModel.LinesLabel)) });
				_contractLineBtn.Click += ContractLine_Click;
				#endregion
			}
			// If only the header exists, no right-hand rounding is applied.
			if (lastButton != null)
				lastButton.CornerRadius = new CornerRadius(0, 5, 5, 0);
			return mainGrid;
		}

		/// <summary>
		/// Maps RelatedObjToDisplay to a checked button: "contract_partner__v" checks Partner,
		/// "contract_line__v" checks Lines, and null or empty checks Header.
		/// </summary>
		private void _contractHeader_Loaded(object sender, RoutedEventArgs e)
		{
			VMContract vmCont = this.DataContext as VMContract;
			if (vmCont != null)
				try
				{
					if (vmCont.RelatedObjToDisplay == "contract_partner__v")
						_contractPartnerBtn.IsChecked = true;
					if (vmCont.RelatedObjToDisplay == "contract_line__v")
						_contractLineBtn.IsChecked = true;
					if (string.IsNullOrEmpty(vmCont.RelatedObjToDisplay))
						_contractHeader.IsChecked = true;
				}
				catch
				{
					ThreadingUtil.RunOnUILow(UpdateVisualSteteButton);
				}
		}

		/// <summary>
		/// Puts the first checked button, in the order header, partner, lines, into the "Checked"
		/// visual state without transitions, then stops.
		/// </summary>
		private void UpdateVisualSteteButton()
		{
			if (_contractHeader != null && _contractHeader.IsChecked.HasValue)
				if (_contractHeader.IsChecked.Value)
				{
					VisualStateManager.GoToState(_contractHeader, "Checked", false);
					return;
				}
			if (_contractPartnerBtn != null && _contractPartnerBtn.IsChecked.HasValue)
				if (_contractPartnerBtn.IsChecked.Value)
				{
					VisualStateManager.GoToState(_contractPartnerBtn, "Checked", false);
					return;
				}
			if (_contractLineBtn != null && _contractLineBtn.IsChecked.HasValue)
				if (_contractLineBtn.IsChecked.Value)
					VisualStateManager.GoToState(_contractLineBtn, "Checked", false);
		}
		/// <summary>
		/// Switches the display to contract lines and keeps the current line selection.
		/// </summary>
		private void ContractLine_Click(object sender, RoutedEventArgs e)
		{
			VMContract vmCont = this.DataContext as VMContract;
			if (vmCont == null)
				return;
			vmCont.RelatedObjToDisplay = "contract_line__v";
		}

		/// <summary>
		/// Switches to partners and clears both line selections, so no line stays selected
		/// off-screen.
		/// </summary>
		private void ContractPartner_Click(object sender, RoutedEventArgs e)
		{
			VMContract vmCont = this.DataContext as VMContract;
			if (vmCont == null)
				return;
			vmCont.RelatedObjToDisplay = "contract_partner__v";
			vmCont.SelectedLine = null;
			vmCont.RLSelectedLine = null;
			
		}

		/// <summary>
		/// An empty RelatedObjToDisplay means the header is shown. Besides the line selections,
		/// this also clears product search selections and closes the contract line product info
		/// popup.
		/// </summary>
		private void ContractHeader_Click(object sender, RoutedEventArgs e)
		{
			VMContract vmCont = this.DataContext as VMContract;
			if (vmCont == null)
				return;
			vmCont.RelatedObjToDisplay = String.Empty;
			vmCont.SelectedLine = null;
			vmCont.RLSelectedLine = null;
			vmCont.ProductSearch.ClearSelections();
			ContractLineRelatedListEdit line = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "contract_line__v") as ContractLineRelatedListEdit;
			if (line is not null && line.Control != null)
				(line.Control as ViewContractLine).CloseProdInfoPopup();
		}
		/// <summary>
		/// Builds the overflow flyout. View mode lists sign items, then Go Online, Clone, Edit,
		/// Submit and Delete, each gated by DisplayButton. Edit mode lists sign items, then Add
		/// Attachment, Save and Submit.
		/// </summary>
		internal override void InitVMActionFlyout()
		{
			if (this.ViewMode)
			{
				var actionItems = new List<ActionItem>();

				var buttons = DescribePage.TortenexButtons.Where(
					x => DisplayButton(x.DescribeLayoutAction) && getStandardItemFromButton(x) != null
				);

				foreach (var button in buttons)
				{
					var item = getStandardItemFromButton(button);
					if (item != null)
						actionItems.Add(item);
				}

				// The last sign item is flagged IsSplitItem, which sets it apart from the items
				// added after it.
				var lastItem = actionItems.LastOrDefault();
				if (lastItem != null)
				{
					lastItem.IsSplitItem = true;
				}

				if (this.DataContext != null && this.DataContext.Model != null)
				{
					// Go Online is offered only when the record id is shorter than 20 characters
					// and the object is neither call2__v nor key_message__v.
					if (this.DataContext.Model.id.Length < 20)
					{
						var offlineObjs = new List<string>(new string[] { "call2__v", "key_message__v" });
						if (!offlineObjs.Contains(this.DataContext.SObjectName))
						{
							ActionItem goOnline = new ActionItem(null)
							{
								Key = "GO_ONLINE",
								DisplayName = MessageManager.getMessageCatalogWithDefault("GO_ONLINE", MessageCatalogConstants.MSG_CAT_TABLET, "Go Online"),
								CommandPath = "GoOnlineCommand",
								CommandParameter = "PlacementTargetButton",
								DSButtonStyle = DSButtonStyle.Flyout,
								DSButtonType = DSButtonType.AccentButton
							};

							actionItems.Add(goOnline);
						}
					}
				}

				var cloneButton = DescribePage.TortenexButtons.FirstOrDefault(
					x => x.DescribeLayoutAction.Name == "clone__v");
				// Clone needs a command binding because its CommandPath is copied from that
				// binding's path.
				if (cloneButton != null && cloneButton.CommandBinding != null
					&& this.DisplayButton(cloneButton.DescribeLayoutAction))
				{
					ActionItem clonItem = new ActionItem(null)
					{
						Key = "Clone",
						DisplayName = string.IsNullOrEmpty(cloneButton.DescribeLayoutAction.Label) ? 
						SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault("copy__v", SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_VAULTCRM_COMMON, "Copy") : cloneButton.DescribeLayoutAction.Label,
						CommandPath = cloneButton.CommandBinding.Path?.Path,
						DSButtonStyle = DSButtonStyle.Flyout,
						DSButtonType = DSButtonType.AccentButton
					};

					actionItems.Add(clonItem);
				}

				var editBtn = DescribePage.TortenexButtons.FirstOrDefault(
					x => x.DescribeLayoutAction.Name == "edit__v");
				if (editBtn != null && editBtn.CommandBinding != null
					&& this.DisplayButton(editBtn.DescribeLayoutAction))
				{
					ActionItem editItem = new ActionItem(null)
					{
						Key = "Edit",
						DisplayName = MessageManager.getMessageCatalogWithDefault(
							MessageCatalogConstants.MSG_COMMON_EDIT, 
							MessageCatalogConstants.MSG_CAT_COMMON, 
							"EDIT"),
						CommandPath = editBtn.CommandBinding.Path?.Path,
						DSButtonStyle = DSButtonStyle.Flyout,
						DSButtonType = DSButtonType.AccentButton
					};

					actionItems.Add(editItem);
				}

				var submitButton = DescribePage.TortenexButtons.FirstOrDefault(
				x => x.DescribeLayoutAction.Name == "submit__v");
				// Submit calls SubmitCmdVM.Command directly instead of going through a command
				// path.
				if (submitButton != null && this.DisplayButton(submitButton.DescribeLayoutAction))
				{
					ActionItem editItem = new ActionItem(null)
					{
						DisplayName = submitButton.DescribeLayoutAction.Label,
						OverrideCommand = this.DataContext.SubmitCmdVM.Command,
						DSButtonStyle = DSButtonStyle.Flyout,
						DSButtonType = DSButtonType.AccentButton
					};

					actionItems.Add(editItem);
				}

				var deleteButton = DescribePage.TortenexButtons.FirstOrDefault(
					x => x.DescribeLayoutAction.Name == "delete__v");
				// Delete runs DeleteBtn_Click and is shown in red.
				if (deleteButton != null && this.DisplayButton(deleteButton.DescribeLayoutAction))
				{
					ActionItem editItem = new ActionItem(null)
					{
						DisplayName = MessageManager.getMessageCatalogWithDefault(
							MessageCatalogConstants.MSG_COMMON_DELETE,
							MessageCatalogConstants.MSG_CAT_COMMON,
							"Delete"),
						ActionItemClick = this.DeleteBtn_Click,
						IsRedColor = true,
						DSButtonStyle = DSButtonStyle.Flyout,
						DSButtonType = DSButtonType.AccentButton
					};

					actionItems.Add(editItem);
				}


				this.DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, actionItems);
			}
			else
			{
				var actionItems = new List<ActionItem>();

				// Works on a copy, so removing the mapped sign actions does not change
				// DescribePage.TortenexButtons.
				var leftOver = DescribePage.TortenexButtons.ToList();

				if (leftOver.Count > 0)
				{
					var buttons = leftOver.Where(
						x => getStandardItemFromButton(x) != null
						&& DisplayButton(x.DescribeLayoutAction)
					).ToList();

					foreach (var button in buttons)
					{
						actionItems.Add(getStandardItemFromButton(button));
						// Removes each sign action from leftOver, so the later lookups search only
						// the remaining actions.
						leftOver.Remove(button);
					}

					var lastItem = actionItems.LastOrDefault();
					if (lastItem != null)
					{
						lastItem.IsSplitItem = true;
					}

				}
				// Each lookup takes the first visible action with that name, so a duplicated
				// action appears only once.
				var addAttach = leftOver.FirstOrDefault(x => this.DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "addattachment__v");
				if (addAttach != null)
					actionItems.Add(this.buildTitleCameraAttachment(addAttach.DescribeLayoutAction.Label));
				var saveButton = leftOver.FirstOrDefault(x => this.DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "save__v");
				if (saveButton != null)
					actionItems.Add(this.buildSaveActionItem(saveButton.DescribeLayoutAction.Label));
				var submitButton = leftOver.FirstOrDefault(x => this.DisplayButton(x.DescribeLayoutAction) && x.DescribeLayoutAction.Name == "submit__v");
				if (submitButton != null)
				{
					ActionItem editItem = new ActionItem(null)
					{
						DisplayName = submitButton.DescribeLayoutAction.Label,
						OverrideCommand = this.DataContext.SubmitCmdVM.Command,
						DSButtonStyle = DSButtonStyle.Flyout,
						DSButtonType = DSButtonType.AccentButton
					};

					actionItems.Add(editItem);
				}
				this.DataContext.ActionFlyoutVM = new VMActionItems(this.DataContext, actionItems);
			}

		}

		/// <summary>
		/// Only sign__v and viewsign__v produce an item; every other action returns null, and the
		/// title bar and flyout filters rely on that to pick out sign actions.
		/// </summary>
		private ActionItem getStandardItemFromButton(TortenexButton btn)
		{
			switch (btn.DescribeLayoutAction.Name)
			{
				case "sign__v":
					return BuildSignActionItem(null, btn.DescribeLayoutAction.Label);
				case "viewsign__v":
					return buildTitleSignView(btn.DescribeLayoutAction.Label);
			}
			return null;
		}
		/// <summary>
		/// Binds the Save item's visibility to ShowSave on the view model.
		/// </summary>
		protected override ActionItem buildSaveActionItem(string Label)
		{
			var item = base.buildSaveActionItem(Label);
			item.VisibilityPath = nameof(ViewModel.ShowSave);
			return item;
		}

		/// <summary>
		/// Ignores the command argument: the item runs SignClicked and follows ShowSign for its
		/// visibility.
		/// </summary>
		protected override ActionItem BuildSignActionItem(ICommand command, string label)
		{
			var item = base.BuildSignActionItem(null, label);
			item.ActionItemClick = SignClicked;
			item.VisibilityPath = nameof(ViewModel.ShowSign);
			return item;
		}
		/// <summary>
		/// Starts from the sign item, then replaces its click with SignClickedView and removes the
		/// ShowSign visibility path.
		/// </summary>
		private ActionItem buildTitleSignView(string label)
		{
			var item = BuildSignActionItem(null, label);
			item.ActionItemClick = SignClickedView;
			item.VisibilityPath = null;
			return item;
		}
		/// <summary>
		/// Navigates to the signature page with the current view model. Because of &amp;&amp;, the
		/// partner tab is validated only after the contract itself passes validation.
		/// </summary>
		private void SignClicked(object sender, RoutedEventArgs args)
		{
			VMContract vm = DataContext as VMContract;
			if (vm.Validate(false, true) && vm.CPVMForTabView.Validate(false, true))
				vm.NavigationService.Navigate("ContractPartnerSignaturePage", vm);
        }
		/// <summary>
		/// Builds a separate VMContract in VIEW state that reloads the existing contract by id.
		/// InitializeOverride is set before PostInitInstance runs, and UseNavigateBack is set on
		/// the new instance. Navigation uses the current view model's NavigationService.
		/// </summary>
		private void SignClickedView(object sender, RoutedEventArgs arg) {
			VMContract contractViewmodel = ((VMContract)this.DataContext);
			Dictionary<string, object> initOptionsDict = new Dictionary<string, object>();
			initOptionsDict.Add("SObjName", "contract__v");
			initOptionsDict.Add("ContractId", contractViewmodel.Contract.id);
			initOptionsDict.Add("LoadExistingContract", true);
			VMContract vmContract = CommonServiceLocator.ServiceLocator.Current.GetInstance<SeltaVo.ViewModel.Interfaces.IViewModelBuilder>().CreateInstance(contractViewmodel.Contract.id, "contract__v", contractViewmodel.Contract.object_type__v, eObjectState.VIEW, initOptionsDict) as VMContract;
			vmContract.InitializeOverride = true;
			vmContract.PostInitInstance();
			vmContract.UseNavigateBack = true;
            contractViewmodel.NavigationService.Navigate("ContractPartnerSignaturePage", vmContract);
        }
		
		/// <summary>
		/// Deletes the selected line, then moves the selection back one place and calls MoveDown;
		/// if MoveDown returns false, the line selection is cleared.
		/// </summary>
		internal void DeleteLine(object sender, RoutedEventArgs e)
		{
			VMContract cont = DataContext as VMContract;
			ContractLineRelatedListEdit line = VRelatedLists.FirstOrDefault(x => x.DescribeControl.ObjectName == "contract_line__v") as ContractLineRelatedListEdit;
			// Stays at -1 when there is no contract line list, in which case only the delete runs.
			int indx = -1;
			if (line != null && line.Control != null)
				indx = (line.Control as ViewContractLine).GetSelectedIndex();
			cont.SelectedLine.CommandDelete.Execute(null);
			if (line != null && line.Control != null)
			{
				// Example: with index 3 selected, indx becomes 2; if ContractLines.Count is 3 at
				// this point, 2 equals Count - 1, so indx drops to 1 before SetSelectedIndex and
				// MoveDown.
				indx--;
				if (indx == cont.ContractLines.Count - 1)
					indx--;
				// Clamps at -1, so deleting index 0 never passes an index below -1.
				if (indx < -1)
					indx = -1;
				(line.Control as ViewContractLine).SetSelectedIndex(indx);
				if (!(line.Control as ViewContractLine).MoveDown())
					cont.SelectedLine = null;
			}
		}

		/// <summary>
		/// When a DataContext exists, gives the view model a fresh partner object view, initialises
		/// the partner data after assigning it, and returns that single view; otherwise it uses the
		/// base views.
		/// </summary>
		internal override IList<IObjectView> GetAdditionalViews()
		{
			if (DataContext != null)
			{
				var vmContract = DataContext as VMContract;
				vmContract.ContractPartnerObjView = new ContractPartnerObjectView();
				vmContract.InitContractPartner();
				return new List<IObjectView>() { vmContract.ContractPartnerObjView };
			}
			return base.GetAdditionalViews();
		}
	}
}
