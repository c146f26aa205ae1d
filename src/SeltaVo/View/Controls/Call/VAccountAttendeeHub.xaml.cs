/*
 * Code-behind for the account attendee hub, which forwards search, item clicks and removals to a
 * VMAccountAttendeeHub data context. On load it builds the done and cancel commands and sizes
 * itself to the window. Both commands report completion to the hub's parent and close the
 * enclosing popup.
 */
using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Controls.Call;

public sealed partial class VAccountAttendeeHub : UserControl
{
  public VAccountAttendeeHub()
  {
    InitializeComponent();
    // Each search text change starts a search on the hub view model; nothing happens if the data
    // context is another type.
    accountAttendeeSearch.HubSearchTextChanged += async (s, e) => await accountAttendeeSearch_HubSearchTextChangedAsync(s, e);
    TwoButtonControl.PositiveButtonText = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_COMMON_DONE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_COMMON, "Done");
  }

  private void RemoveAccountAttendee_Click(object sender, RoutedEventArgs e)
  {
    // Returns unless the button's item is a VMCallAccountEntityInHub and the control's data
    // context is the hub view model.
    if (!(((sender as Button)?.DataContext as VMCallAccountEntityInHub) is { } callAccountEntityInHub) || !(DataContext is VMAccountAttendeeHub dataContext))
      return;
    dataContext.HandleRemoveSelectedAccountAttendee(callAccountEntityInHub);
  }

  private async Task accountAttendeeSearch_HubSearchTextChangedAsync(object sender, EventArgs e)
  {
    if (!(DataContext is VMAccountAttendeeHub dataContext))
      return;
    await dataContext.SearchAccountAttendeesHub();
  }

  private void AttendeesListView_OnItemClick(object sender, ItemClickEventArgs e)
  {
    if (!(DataContext is VMAccountAttendeeHub dataContext))
      return;
    if (!(e.ClickedItem as VMCallAccountEntityInHub is { } clickedItem))
      return;
    dataContext.OnAcctAttendeeItemClick(clickedItem);
  }

  private void VAccountAttendeeHub_OnLoaded(object sender, RoutedEventArgs e)
  {
    if (this.DataContext is VMAccountAttendeeHub attendeeHub)
    {
      // The commands capture the hub present at load, so a data context set later is not seen
      // until the next load.
      this.TwoButtonControl.PositiveCmd = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
      {
        // When the warning applies, the done steps run only if the user continues. Cancelling does
        // nothing and leaves the popup open.
        if (attendeeHub.ShouldShowActionItemWarning())
        {
          // Uses the raw object name when metadata gives no plural label.
          string message = SeltaVo.Localization.CoreMessageManager.FormatAlertToRefreshListCriteriaMessage(CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>().GetDescribeObjectResult("action_item__v")?.LabelPlural ?? "action_item__v");
          new TortenexWarningContinueCancel(SeltaVo.Localization.VaultCrmCommonMessageManager.RemoveMessage, message, (_, _) =>
          {
            attendeeHub.OnAccountAttendeesDoneButtonClicked();
            attendeeHub.Parent.OnAttendeeDialogComplete(true);
            if (!(this.Parent is Popup parent))
              return;
            parent.IsOpen = false;
          }, (_, _) => {}).Show(sender);
        }
        else
        {
          attendeeHub.OnAccountAttendeesDoneButtonClicked();
          attendeeHub.Parent.OnAttendeeDialogComplete(true);
          if (!(this.Parent is Popup parent))
            return;
          parent.IsOpen = false;
        }
      });
      // Cancel still reports completion as true, but skips OnAccountAttendeesDoneButtonClicked.
      this.TwoButtonControl.NegativeCmd = new CommunityToolkit.Mvvm.Input.RelayCommand(() =>
      {
        attendeeHub.Parent.OnAttendeeDialogComplete(true);
        if (!(this.Parent is Popup parent))
          return;
        parent.IsOpen = false;
      });
    }
    // Resized to the window's current bounds on every load.
    this.Height = SeltaVo.App.Window.Bounds.Height;
    this.Width = SeltaVo.App.Window.Bounds.Width;
  }
}
