/*
 * Shows a call report's available signees for picking inside a flyout. A click marks the chosen
 * entity as signee and opens the signature page. When the group is unique, a child call report is
 * built and checked first, and the signature page gets that child report. If the check fails, the
 * child's errors are copied onto the signee and the parent report.
 */
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.Common;

namespace SeltaVo.View.Controls.Call;

public sealed partial class SelectSignee : UserControl
{
  private VMCallReport _callReport;
  private Flyout _flyout;

  public VMCallEntity SelectedSignee { get; set; }

  public SelectSignee(VMCallReport callReport, Flyout flyout)
  {
    InitializeComponent();
    _callReport = callReport;
    _flyout = flyout;
    label.Text = MessageManager.getMessageCatalogWithDefault("SELECT_SIGNEE", MessageCatalogConstants.MSG_CAT_TABLET, "Select Signee");
    Attendees.ItemsSource = callReport.AvailableSignees;
  }

  private void Attendees_OnItemClick(object sender, ItemClickEventArgs e)
  {
    // Clicks on anything other than a VMCallEntity return early, leaving SelectedSignee unchanged
    // and the flyout open.
    if (!(e.ClickedItem is VMCallEntity clickedItem))
      return;
    SelectedSignee = clickedItem;
    if (_callReport.IsGroupUnique)
    {
      VMCallReport childCallVm = _callReport.CreateChildCallVM(SelectedSignee, false, true);
      if (childCallVm.ValidateCallSignable())
      {
        SelectedSignee.Signee = true;
        // The child is initialised, its signees refreshed and its signature type set before the
        // signature page receives it.
        childCallVm.PostInitInstance();
        childCallVm.UpdateAvailableSignees();
        childCallVm.InitSignatureType();
        childCallVm.ReturnToParentcall = true;
        _callReport.NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(childCallVm));
      }
      else
      {
        // On a failed check Signee stays unset, and each error is added to both the signee and the
        // parent report.
        foreach (string recordError in childCallVm.RecordErrors)
        {
          SelectedSignee.Errors.Add(recordError);
          _callReport.RecordErrors.Add(recordError);
        }
      }
    }
    else
    {
      SelectedSignee.Signee = true;
      _callReport.NavigationService.Navigate("CallSignaturePage", new VMSignaturePage(_callReport));
    }
    // The flyout hides after either branch, including a failed check.
    _flyout.Hide();
  }
}
