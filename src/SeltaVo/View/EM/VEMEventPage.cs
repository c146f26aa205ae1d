/*
 * Builds the detail page for an event record: it turns the record's layout actions into a
 * three-group action flyout, runs the chosen event action, opens print-material dialogs and can
 * add a Next Steps panel and toggle. An event action runs in this order: an internet check, a
 * match lookup, a wait for sync behind a cancellable spinner, an optional confirmation dialog,
 * then an apply request followed by a page reload. The info bar stack is created in
 * BuildUserInfoBar, which also registers for event notification messages, and Cleanup unregisters
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.EM.Actions;
using SeltaVo.ViewModel.EM.Materials;
using SeltaVo.ViewModel.EM.Requests;
using SeltaVo.Utils;
using System.Threading.Tasks;
using System.Threading;
using SeltaVo.View.Controls.ConnectedMode;
using SeltaVo.View.EM.Materials;
using SeltaVo.Model.EM;

namespace SeltaVo.View.EM
{
	public class VEMEventPage : TortenexPage
	{
		#region Fields
		/// <summary>
		/// Null until BuildUserInfoBar runs, which is why every use goes through the
		/// null-conditional operator.
		/// </summary>
		private Controls.EM.EMInfoBarStack _userInfoBarStack;
		private EMNextStepsView _nextStepsView;
		#endregion

		#region Properties
		/// <summary>
		/// Casts DataContext on every read, so any access throws InvalidCastException if the page
		/// is bound to a different view model type.
		/// </summary>
		private VMEMEventDetail _emEventVM
		{
			get { return (VMEMEventDetail)DataContext; }
		}
		#endregion
		public VEMEventPage(Metadata.DescribePageConfigBase descr) : base(descr)
		{
		}

		#region Protected methods
		/// <summary>
		/// Reuses cached related sections when the behavior has them, setting each one's ParentPage
		/// to this page instance before adding it; otherwise the base class builds the lists.
		/// </summary>
		protected override void InitRelatedListsAndControls()
		{
			var hasRelatedSectionsBehavior = DataContext as IHasRelatedSectionsBehavior;
			var cacheBehavior = hasRelatedSectionsBehavior?.RelatedSectionsBehavior;

			// Both conditions must hold (HasCache true and a non-null cached list); if either
			// fails, the base build runs.
			if (cacheBehavior is { HasCache: true } &&
				cacheBehavior.CachedRelatedLists is { } cachedSections)
			{
				VRelatedLists.Clear();
				foreach (var section in cachedSections)
				{
					section.ParentPage = this;
					VRelatedLists.Add(section);
				}
			}
			else
			{
				base.InitRelatedListsAndControls();
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Sorts actions into three lists shown in a fixed order: print generation items first,
		/// then Go Online, edit and generic actions, then cancel and delete. Assigning
		/// ActionFlyoutVM replaces any earlier flyout.
		/// </summary>
		internal void BuildEventActionsVM()
		{
			var eventModel = (MEMEvent)DataContext.Model;

			// A missing layout or a null action list becomes an empty array, so the only item that
			// can appear is Go Online.
			var actions = _emEventVM.ResolveLayout()?.Actions ?? Array.Empty<global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction>();

			var firstRowItems = new List<ActionItem>();
			var secondRowItems = new List<ActionItem>();
			var cancelActions = new List<ActionItem>();
			
			
			// Event ids shorter than 20 characters get the Go Online item, which goes ahead of
			// every layout action in the second row.
			if (eventModel.id.Length < 20)
			{
				secondRowItems.Add(new ActionItem()
				{
					Key = "GO_ONLINE",
					DisplayName = TabletMessageManager.GoOnlineMessage,
					CommandPath = "GoOnlineCommand",
					CommandParameter = "PlacementTargetButton",
					DSButtonStyle = DSButtonStyle.Default,
					DSButtonType = DSButtonType.Primary,
				});
			}
			
			foreach (var action in actions)
			{
				
				// Names are matched exactly; the names listed first are skipped and never appear
				// in the flyout.
				switch (action.Name)
				{
					case "attendee_reconciliation__v":
						continue;
					case "preview_event_qr_code__v":
						continue;
					case "record_a_call__v":
						continue;
					case "start_webinar__v":
						continue;
					case "schedule_engage__v":
						continue;
					case "view_signatures__v":
						continue;
					case "send_email__v":
						continue;
					case "edit__v":
						secondRowItems.Add(new ActionItem()
						{ Key = "Edit", DisplayName = action.Label, CommandPath = "Commandedit__v",
							DSButtonStyle = DSButtonStyle.Default,
							DSButtonType = DSButtonType.Primary });
						continue;
					case "delete__v":
						cancelActions.Add(new ActionItem()
						{ DisplayName = action.Label, ActionItemClick = DeleteBtn_Click,
							IsRedColor = true, 
							DSButtonStyle = DSButtonStyle.Default,
							DSButtonType = DSButtonType.Primary });
						continue;
					case "generate_invitations__v":
						firstRowItems.Add(new ActionItem()
						{
							DisplayName = action.Label,
							DSButtonStyle = DSButtonStyle.Default,
							DSButtonType = DSButtonType.Secondary,
							DSIconType = DSIconType.DownloadToDevice,
							ActionItemClick = GeneratePrintInvitations_Selected,
						});
						continue;
					case "generate_sign_in__v":
						firstRowItems.Add(new ActionItem()
						{
							DisplayName = action.Label,
							DSButtonStyle = DSButtonStyle.Default,
							DSButtonType = DSButtonType.Secondary,
							DSIconType = DSIconType.Print,
							ActionItemClick = GeneratePrintSignIn_Selected,
						});
						continue;
					// Inserted at index 0 so cancel always comes before delete, whatever order the
					// layout lists them in.
					case "cancel_event__v":
						cancelActions.Insert(0, BuildGenericEventActionItem(action));
						break;
					default:
						secondRowItems.Add(BuildGenericEventActionItem(action));
						break;
				}
			}

			// The last item of a group is marked as a split when a later group has items. For
			// example, first row [invites, sign-in], second row empty and cancel [delete]: sign-in
			// is marked, and the second row has nothing to mark.
			if (secondRowItems.Any() || cancelActions.Any())
			{
				var lastItemFirstRow = firstRowItems.LastOrDefault();
				if (lastItemFirstRow != null)
				{
					lastItemFirstRow.IsSplitItem = true;
				}
			}
			if (cancelActions.Any())
			{
				var lastItemSecondRow = secondRowItems.LastOrDefault();
				if (lastItemSecondRow != null)
				{
					lastItemSecondRow.IsSplitItem = true;
				}
			}
			
			var items = new List<ActionItem>(firstRowItems.Count + secondRowItems.Count + cancelActions.Count);
			items.AddRange(firstRowItems);
			items.AddRange(secondRowItems);
			items.AddRange(cancelActions);
			DataContext.ActionFlyoutVM = new VMActionItems(DataContext, items);
		}
		
		/// <summary>
		/// The click handler captures this action; because a foreach loop variable is fresh on each
		/// pass, every item keeps its own action.
		/// </summary>
		private ActionItem BuildGenericEventActionItem(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction action)
		{
			return new ActionItem
			{
				DisplayName = action.Label,
				DSButtonStyle = DSButtonStyle.Default,
				DSButtonType = DSButtonType.Primary,
				ActionItemClick = (_, _) => EventAction_Selected(action)
			};
		}

		/// <summary>
		/// Only EMEventActionException is shown as a warning with its user message; any other
		/// exception is not caught here.
		/// </summary>
		private async void EventAction_Selected(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction layoutAction)
		{
			try
			{
				await HandleEventAction(layoutAction);
			}
			catch (EMEventActionException ex)
			{
				await new TortenexWarning(CommonMessageManager.ErrorMessage, ex.Error.UserMessage, CommonMessageManager.CloseMessage).Show();
			}
		}

		private async Task HandleEventAction(global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutAction layoutAction)
		{
			var authService = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService>();
			if (!await authService.HasInternetConnectionToVault())
			{
				throw new EMEventActionException(EMEventActionError.NoInternet);
			}

			var service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMEventActionService>();
			var emEvent = (MEMEvent)this.DataContext.Model;
			// The service maps the layout action name to an event action for this event; null
			// means no match and aborts with the action's label, or its name when there is no
			// label.
			var matchingAction = service.FetchMatchingEventAction(layoutAction.Name!, emEvent);
			if (matchingAction == null)
			{
				throw new EMEventActionException(EMEventActionError.NoMatch(layoutAction.Label ?? layoutAction.Name!));
			}

			// Pressing the spinner's secondary button cancels this token, which is passed to
			// AwaitSyncCompletion.
			var cts = new CancellationTokenSource();
			var spinner = new SpinnerDialog(TabletMessageManager.SynchronizingMessage)
			{
				XamlRoot = App.XamlRoot
			};
			spinner.SecondaryButtonClick += (_, _) => cts.Cancel();
			// The work starts before the spinner is shown; if it has already completed, the
			// spinner is never displayed and the result is awaited directly.
			var syncTask = SyncAndApplyEventAction();
			if (syncTask.IsCompleted)
			{
				await syncTask;
				return;
			}

			// ShowAsync returns when the spinner is hidden by the work below or when the user
			// presses the secondary button; in the second case the method returns without awaiting
			// syncTask.
			var result = await spinner.ShowAsync();
			if (result == ContentDialogResult.Secondary) return;

			await syncTask;
			return;

			async Task SyncAndApplyEventAction()
			{
				try
				{
					// A Cancelled result ends quietly. Any other result disables cancel, so the
					// user cannot dismiss the spinner once requests begin.
					var syncResult = await _emEventVM.AwaitSyncCompletion(cts.Token);
					if (syncResult == EventActionSyncResult.Cancelled) return;

					spinner.DisableCancel();
					if (syncResult == EventActionSyncResult.HasErrors)
					{
						throw new EMEventActionException(EMEventActionError.SyncError);
					}

					// Connectivity is checked again because the sync wait can take an arbitrary
					// time after the first check.
					if (!await authService.HasInternetConnectionToVault())
					{
						throw new EMEventActionException(EMEventActionError.NoInternet);
					}

					var childEventNoticeResponse = await service.SendEventActionGetDataRequest(emEvent.id, matchingAction.button_name__v, CancellationToken.None);
					if (!childEventNoticeResponse.IsSuccess)
					{
						throw new EMEventActionException(EMEventActionError.NetworkError(childEventNoticeResponse.ErrorMessage ?? TabletMessageManager.ErrorOccurredMessage));
					}

					// A null ChildEventsWillBeCanceled is treated as false when the warning
					// message is built.
					var displayChildNotice = childEventNoticeResponse.Data.ChildEventsWillBeCanceled ?? false;
					var warningMessage = _emEventVM.GetWarningMessage(matchingAction.ending_status__v, displayChildNotice);
					var teamMemberRole = service.FetchCurrentUserTeamMemberRole(emEvent);
					var actionVM = new VMEMEventAction(matchingAction, emEvent, warningMessage);
					if (_emEventVM.ShouldShowEventActionDialog(matchingAction, warningMessage))
					{
						// The spinner is hidden before the dialog so the two do not overlap.
						spinner.Hide();
						var dialog = new Actions.EMEventActionDialog
						{
							DataContext = actionVM,
							Title = layoutAction.Label,
							XamlRoot = App.XamlRoot
						};
						var applyTask = Task.CompletedTask;
						// The dialog calls ApplyTask to start the request; the task is stored so
						// it can be awaited after the dialog closes and its errors reach
						// EventAction_Selected. If the dialog closes without calling it, applyTask
						// stays completed. Start and end times are converted to UTC for the local
						// update.
						dialog.ApplyTask = () => applyTask = SendApplyRequest(
							actionVM.BuildRequestBody(emEvent, teamMemberRole),
							actionVM.StartTime?.ToUniversalTime(),
							actionVM.EndTime?.ToUniversalTime());

						await dialog.ShowAsync();
						await applyTask;
					}
					else
					{
						// With no dialog, the request is sent directly and no time change is
						// passed.
						await SendApplyRequest(actionVM.BuildRequestBody(emEvent, teamMemberRole));
					}
				}
				finally
				{
					// Runs on every exit path, including exceptions, so the spinner never stays
					// open; Hide may already have been called.
					spinner.Hide();
				}
			}

			// Local updates are applied only after the server reports success, and
			// NavigateToCurrent then reloads the page.
			async Task SendApplyRequest(EMEventActionApplyBody body, DateTime? newStartTime = null, DateTime? newEndTime = null)
			{
				try
				{
					var response = await service.SendEventActionApplyRequest(emEvent.id, matchingAction.id, body, CancellationToken.None);
					if (!response.IsSuccess)
					{
						throw new EMEventActionException(EMEventActionError.NetworkError(response.ErrorMessage ?? TabletMessageManager.ErrorOccurredMessage));
					}

					service.PostApplyLocalUpdates(emEvent, matchingAction, newStartTime, newEndTime);
					_emEventVM.NavigationService.NavigateToCurrent();
				}
				finally
				{
					spinner.Hide();
				}
			}
		}

		/// <summary>
		/// Both print handlers differ only in the template object type they pass.
		/// </summary>
		private async void GeneratePrintInvitations_Selected(object sender, RoutedEventArgs e)
		{
			OpenPrintGenerationModal("print_invitation_template__v");
		}

		private async void GeneratePrintSignIn_Selected(object sender, RoutedEventArgs e)
		{
			OpenPrintGenerationModal("print_sign_in_template__v");
		}

		/// <summary>
		/// Without a connection, shows a warning and stops. Otherwise it generates material records
		/// for this one object type, keeping outdated records, and refreshes the related list only
		/// when generation succeeded.
		/// </summary>
		private async void OpenPrintGenerationModal(string materialObjTypeName)
		{
			var authService = CommonServiceLocator.ServiceLocator.Current.GetInstance<MelneDor.Common.Applications.Interfaces.Core.Auth.IAuthService>();
			if (!await authService.HasInternetConnectionToVault())
			{
				await new TortenexWarning(
					CommonMessageManager.AuthNoInternetErrorMessage,
					CommonMessageManager.ConnectionRequiredMessage,
					CommonMessageManager.CloseMessage).Show();
				return;
			}

			var eventModel = (MEMEvent)this.DataContext.Model;

			var service = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMEventMaterialService>();
			var success = service.GenerateAndSaveEventMaterials(eventModel, shouldDeleteOutdatedRecords: false, objectTypes: [materialObjTypeName]);
			if (success)
				RefreshRelatedLists("event_materials__vr");

			// The third argument is true when generation failed.
			var vm = new VMEMPrintMaterials(eventModel, materialObjTypeName, !success);

			var dialog = new EMPrintMaterialsView()
			{
				DataContext = vm,
				XamlRoot = App.XamlRoot
			};
			var result = await dialog.ShowAsync();
			if (result == ContentDialogResult.Primary)
			{
				// Unknown type names give an empty message; the success bar is shown only when the
				// dialog closes with the primary button.
				var message = materialObjTypeName switch
				{
					"print_invitation_template__v" => EMMessageManager.GenerateInvitesConfirmedMessage,
					"print_sign_in_template__v" => EMMessageManager.GenerateSignInConfirmedMessage,
					_ => ""
				};
				// Marshals to the UI thread because the info bar stack is a UI element.
				await Tortenex.CrmDesktop.Common.Utilities.DispatcherHelper.CheckBeginInvokeOnUiAsync(() => _userInfoBarStack?.ShowSuccess(message));
			}
		}

		/// <summary>
		/// Shows a success message, an error message, both or neither; null or empty messages are
		/// skipped.
		/// </summary>
		private void OnEMEventNotificationMessageReceived(EMEventNotificationMessageInfo info)
		{
			if (!string.IsNullOrEmpty(info.SuccessMessage))
			{
				_userInfoBarStack?.ShowSuccess(info.SuccessMessage);
			}
			if (!string.IsNullOrEmpty(info.ErrorMessage))
			{
				_userInfoBarStack?.ShowError(info.ErrorMessage);
			}
		}

		#endregion

		#region Overrides
		/// <summary>
		/// Unregisters before the base cleanup; this pairs with the Register call in
		/// BuildUserInfoBar.
		/// </summary>
		public override void Cleanup()
		{
			AppMessage.EMEventNotificationMessage.UnRegister(this, OnEMEventNotificationMessageReceived);
			base.Cleanup();
		}

		internal override FrameworkElement BuildUserInfoBar()
		{
			_userInfoBarStack = new Controls.EM.EMInfoBarStack
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Top,
				Margin = new Thickness(0, 17, 15, 0),
				Width = 431
			};

			// Registered only here, so notifications arrive only after the info bar has been
			// built.
			AppMessage.EMEventNotificationMessage.Register(this, OnEMEventNotificationMessageReceived);

			return _userInfoBarStack;
		}
		
		/// <summary>
		/// Returns null when Next Steps is disabled, so no panel is added and _nextStepsView stays
		/// unset.
		/// </summary>
		public override Microsoft.UI.Xaml.UIElement BuildExtraElements()
		{
			var nextStepsVM = _emEventVM.NextStepsViewModel;
			if (!nextStepsVM.IsNextStepsEnabled)
				return null;
			return _nextStepsView = new EMNextStepsView()
			{
				DataContext = nextStepsVM,
				Margin = new Thickness(16, 16, 16, 0),
			};
		}

		internal ActionItem BuildNextStepsButton()
		{
			// nameof yields just "IsNextStepsOpen". The two-way binding keeps the toggle and the
			// view model's open state in sync in both directions.
			var nextStepsBinding = new Microsoft.UI.Xaml.Data.Binding
			{
				Path = new PropertyPath(nameof(_emEventVM.NextStepsViewModel.IsNextStepsOpen)),
				Source = _emEventVM.NextStepsViewModel,
				Mode = Microsoft.UI.Xaml.Data.BindingMode.TwoWay
			};
			return new ActionItem()
			{
				IsToggleButton = true,
				DSToggleButtonType = DSToggleButtonType.IconBefore,
				DSToggleButtonStyle = DSToggleButtonStyle.Default,
				FontIconGlyph = "\uE70B",
				FontIconSize = 16,
				DisplayName = EMMessageManager.NextStepsTitleMessage,
				ToggleButtonIsCheckedBinding = nextStepsBinding
			};
		}

		public void ToggleNextSteps(Object sender, RoutedEventArgs args)
        {
			_emEventVM.NextStepsViewModel.ToggleNextSteps();
        }
		
		/// <summary>
		/// The flyout is built from the layout actions by BuildEventActionsVM.
		/// </summary>
		internal override void InitVMActionFlyout()
		{
			BuildEventActionsVM();
		}
		/// <summary>
		/// When Next Steps is enabled, copies the right-panel items and, outside view mode, marks
		/// the first existing item as a split. It then puts the Next Steps toggle in front,
		/// replaces and binds the panel's view model, and finally calls ClearButonsFromRightPlanel.
		/// </summary>
		internal override void ConstructTitlebar(TortenexTitlebar titlebar)
		{
			base.ConstructTitlebar(titlebar);
			if (_emEventVM.NextStepsViewModel.IsNextStepsEnabled)
            {
				var buttons = DataContext.TitleBarRightPanelActionsVM.ActionItems.ToList();
				if (!ViewMode)
				{
					var buttonBeforeNextSteps = buttons.FirstOrDefault();
					if (buttonBeforeNextSteps != null)
					{
						buttonBeforeNextSteps.IsSplitItem = true;
					}
				}
				buttons.Insert(0, BuildNextStepsButton());
				titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, buttons);
				titlebar.ClearButonsFromRightPlanel();
			}
		}
		#endregion
	}
}
