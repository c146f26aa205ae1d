/*
 * Collects an event action, optionally with an approver picked through a lookup popup, and runs a
 * caller-supplied apply delegate on confirm. When the view model shows the approval section,
 * Loaded fills the approver type combo box, and changing the type clears the shown approver.
 * Tapping the lookup area opens a popup over a fresh lookup view model, and its selection or clear
 * is copied into the view model when the popup closes. While the delegate runs, IsApplying blocks
 * further confirms and the close button.
 */
#region

using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Localization;
using SeltaVo.View.Controls.GenericView.Lookup;
using SeltaVo.ViewModel.EM.Actions;
using SeltaVo.ViewModel.GenericVM.Lookup;
using static SeltaVo.ViewModel.EM.Actions.VMEMEventAction;

#endregion

namespace SeltaVo.View.EM.Actions;

public sealed partial class EMEventActionDialog : ContentDialog
{
    /// <summary>
    /// Template part fetched in OnApplyTemplate; if the template has no "PrimaryButton" it stays
    /// null and the busy styling is skipped.
    /// </summary>
    private Button _primaryButton;
    /// <summary>
    /// Set only while a popup is open; the Closed handler reads it and then resets it to null.
    /// </summary>
    private VMLookup _approverLookupVM;
    private VMEMEventAction ViewModel => (VMEMEventAction)DataContext;

    public Func<Task> ApplyTask { get; set; }

    public EMEventActionDialog()
    {
        InitializeComponent();
        PrimaryButtonText = CommonMessageManager.ConfirmMessage;

        // Runs on Loaded, after the caller has had a chance to set DataContext, which ViewModel
        // casts.
        Loaded += (_, _) =>
        {
            if (ViewModel.DisplayApprovalSection)
                InitApproverTypeComboBox();
        };
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _primaryButton = GetTemplateChild("PrimaryButton") as Button;
    }

    private void InitApproverTypeComboBox()
    {
        ApproverTypeComboBox.Items.Add(new ComboBoxItem
        {
            Content = ViewModel.ApproverUserLabel,
            Tag = VMEMEventAction.ApproverType.User
        });

        // The user entry is always added first, so index 0 below makes User the default; Group
        // appears only when enabled.
        if (ViewModel.IsGroupApproverEnabled)
            ApproverTypeComboBox.Items.Add(new ComboBoxItem
            {
                Content = CommonMessageManager.GroupsMessage,
                Tag = VMEMEventAction.ApproverType.Group
            });

        ApproverTypeComboBox.SelectedIndex = 0;
    }

    private void ApproverType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An item without an ApproverType tag leaves the view model's type unchanged, but the
        // displayed approver text is cleared on every change.
        if (ApproverTypeComboBox.SelectedItem is ComboBoxItem { Tag: VMEMEventAction.ApproverType type })
            ViewModel.SelectedApproverType = type;

        ApproverLookupText.Text = string.Empty;
        ApproverSearchPlaceholder.Visibility = Visibility.Visible;
    }

    private void ApproverLookup_Tapped(object sender, TappedRoutedEventArgs e)
        => OpenApproverPopup();

    private void OpenApproverPopup()
    {
        var lookupVM = ViewModel.CreateApproverLookupVM();
        _approverLookupVM = lookupVM;

        // With light dismiss off, the popup closes only when its content or code sets IsOpen to
        // false.
        var popup = new Popup
        {
            XamlRoot = App.XamlRoot,
            IsLightDismissEnabled = false,
            Child = new TortenexLookup(lookupVM)
        };

        popup.Closed += ApproverPopup_Closed;
        popup.IsOpen = true;
    }

    private void ApproverPopup_Closed(object sender, object e)
    {
        if (_approverLookupVM == null) return;

        var selected = _approverLookupVM.SelectedItem;
        // A selection with a non-empty id takes precedence over ClearClicked; when neither holds,
        // the current approver is left as it was.
        if (selected != null && !string.IsNullOrEmpty(selected.Id))
        {
            ViewModel.SelectedApproverId = selected.Id;

            // For group approvers, use the group name from SelectedItem.Sobj
            var displayName = selected.Name;
            if (ViewModel.SelectedApproverType == ApproverType.Group)
            {
                ViewModel.SelectedApproverGroupName = selected.Sobj?.name__v;
                // A group item whose Sobj is an MGroup shows its label__v; otherwise the display
                // falls back to selected.Name.
                displayName = (selected.Sobj as SeltaVo.Model.MGroup)?.label__v ?? selected.Name;
            }

            ApproverLookupText.Text = displayName;
            ApproverSearchPlaceholder.Visibility = Visibility.Collapsed;
        }
        else if (_approverLookupVM.ClearClicked)
        {
            ViewModel.SelectedApproverId = null;
            ViewModel.SelectedApproverGroupName = null;
            ApproverLookupText.Text = string.Empty;
            ApproverSearchPlaceholder.Visibility = Visibility.Visible;
        }

        _approverLookupVM = null;
    }

    private async void PrimaryButton_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Cancelling keeps the ContentDialog open so the spinner shows during the await; Hide
        // closes it afterwards.
        args.Cancel = true;

        if (ViewModel.IsApplying) return;

        ViewModel.IsApplying = true;
        ContentPanel.IsEnabled = false;
        ApproverLookupArea.Opacity = 0.4;

        if (_primaryButton != null)
        {
            _primaryButton.Style = (Style)Resources["GhostButtonStyle"];
            _primaryButton.Content = new ProgressRing
            {
                IsActive = true,
                Width = 20,
                Height = 20
            };
        }

        // Any exception from the delegate is caught and ignored, so Hide runs either way;
        // IsApplying is not reset here.
        if (ApplyTask != null)
            try
            {
                await ApplyTask();
            }
            catch
            {
            }

        Hide();
    }

    private void CloseButton_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // Close is refused while applying, so during that time the dialog closes only through
        // Hide.
        if (ViewModel.IsApplying)
            args.Cancel = true;
    }
}
