/*
 * Builds the account-tactic picker for a medical discussion and guards tactic changes that would
 * leave call objectives pointing at a replaced tactic. In edit mode a combo box writes the chosen
 * tactic's id into the discussion model, and an alert row below it shows or hides with the view
 * model. In read-only mode the base control shows the tactic name. Selection and drop-down
 * handlers are attached when the box loads. Replacing a tactic that call objectives reference
 * opens a confirmation dialog: OK keeps the change and refreshes the objective indicators, and
 * Cancel puts the previous item back.
 */
using System.Linq;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;

using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Common;
using SeltaVo.Data;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Call;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Controls;

namespace SeltaVo.View.Call.MedicalDiscussion;

public class MedicalDiscussionATPageField : TortenexPageField
{
    /// <summary>
    /// Hold the items removed and added by the latest selection change that had a current
    /// selection; both are reset at each such change. A cancelled confirmation restores
    /// lastSelectedItem.
    /// </summary>
    private AccountTacticComboBoxItem lastSelectedItem;
    private AccountTacticComboBoxItem newlySelectedItem;

    public MedicalDiscussionATPageField(DescribeFieldConfig descr) : base(descr)
    {
    }

    internal override FrameworkElement CreateControlInstance()
    {
        // Read-only fields reuse the base display control, bound to the tactic's name instead of
        // the stored id.
        if (VMField.ReadOnly)
        {
            PageFieldBinding.Path = new PropertyPath("AccountTactic.Name");
            return base.CreateControlInstance();
        }
        
        var panel = new Grid
        {
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // Row 0 holds the combo box and row 1 holds the call-objective alert.
        panel.RowDefinitions.Add(new RowDefinition());
        panel.RowDefinitions.Add(new RowDefinition());

        PageFieldBinding.Path = new PropertyPath("Model.account_tactic__v");
        Binding itemsBinding = new Binding
        {
            Mode = BindingMode.OneWay,
            Path = new PropertyPath("AccountTactics")
        };

        ComboBox ATComboBox = new ComboBox();

        AutomationProperties.SetAutomationId(ATComboBox, GetAutomationId());
        
        ATComboBox.SetBinding(ItemsControl.ItemsSourceProperty, itemsBinding);
        ATComboBox.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
        
        // With SelectedValue bound to Model.account_tactic__v, this path makes the model hold the
        // chosen item's Data.id, and a stored id reselects the item whose Data.id matches.
        ATComboBox.SelectedValuePath = "Data.id";
        ATComboBox.ItemTemplate = Application.Current.Resources["CallDiscussionATTemplate"] as DataTemplate;
        ATComboBox.ItemContainerStyleSelector = Application.Current.Resources["TortenexATCombBoxItemStyleSelector"] as StyleSelector;

        ATComboBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

        // Event handlers are attached on Loaded rather than at creation.
        ATComboBox.Loaded += AccountTacticBox_Loaded;
        
        (GetDataContext() as VMMedicalDiscussion).AccountTacticControl = ATComboBox;

        panel.Children.Add(ATComboBox);

        var alert = new StackPanel()
        {
            Orientation = Orientation.Horizontal
        };
        // The alert row's visibility follows ShowAccountTacticCallObjectiveAlert, which the
        // selection handler sets to false when nothing is selected.
        var binding = new Binding
        {
            Mode = BindingMode.TwoWay,
            Path = new PropertyPath("ShowAccountTacticCallObjectiveAlert")
        };
        alert.SetBinding(UIElement.VisibilityProperty, binding);

        var required = new TextBlock
        {
            Text = "*",
            Margin = new Thickness(3, 0, 2, 0),
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Right,
            Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.DangerBrush),
            FontSize = 12,
        };
        alert.Children.Add(required);

        var message = new TextBlock
        {
            Text = MessageManager.getMessageCatalogWithDefault("TACTIC_RELATED_TO_CALL_OBJECTIVE", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Tactic is related to one or more call objectives."),
            VerticalAlignment = VerticalAlignment.Center,
            Style = Application.Current.Resources["SecondaryFillCaptionTextBlockStyle"] as Style
        };
        alert.Children.Add(message);

        Grid.SetRow(alert, 1);
        panel.Children.Add(alert);

        return panel;
    }

    /// <summary>
    /// Detaching before attaching keeps a single subscription of each handler even if Loaded fires
    /// more than once, because removing a handler that isn't attached has no effect.
    /// </summary>
    internal void AccountTacticBox_Loaded(object sender, RoutedEventArgs e)
    {
        (sender as ComboBox).SelectionChanged -= AccountTacticBox_SelectionChanged;
        (sender as ComboBox).SelectionChanged += AccountTacticBox_SelectionChanged;
        (sender as ComboBox).DropDownOpened -= AccountTacticBox_DropDownOpened;
        (sender as ComboBox).DropDownOpened += AccountTacticBox_DropDownOpened;
    }
    
    /// <summary>
    /// Passes a predicate that picks out items whose tactic is a template (is_template__v); an item
    /// that isn't an AccountTacticComboBoxItem, or whose Data isn't an MAccountTactic, gives false.
    /// </summary>
    private void AccountTacticBox_DropDownOpened(object sender, object e) =>
        DropDownTemplateSelectionHider.HideTemplateSelectionFromDropDown(sender as ComboBox, selected =>
        {
            var at = (selected as AccountTacticComboBoxItem)?.Data as MAccountTactic;
            return at != null && at.is_template__v;
        });

    private void AccountTacticBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        var currentSelectedItem = (sender as ComboBox).SelectedItem as AccountTacticComboBoxItem;
        // An empty selection hides the alert and skips all call-objective checks.
        if (currentSelectedItem == null)
        {
            discussionVM.ShowAccountTacticCallObjectiveAlert = false;
            return;
        }
        var cr = discussionVM.CallReport;
        
        lastSelectedItem = null;
        newlySelectedItem = null;
        
        // Only the first added and the first removed item are considered. A change with no removed
        // item, such as the first selection, leaves lastSelectedItem null and skips the checks
        // below.
        if (e.AddedItems.Count > 0)
        {
            newlySelectedItem = e.AddedItems[0] as AccountTacticComboBoxItem;
        }
        if (e.RemovedItems.Count > 0)
        {
            lastSelectedItem = e.RemovedItems[0] as AccountTacticComboBoxItem;
        }

        if (newlySelectedItem != null && lastSelectedItem != null)
        {
            // A warning is needed only when the tactic being replaced has an id and at least one
            // call objective on the report references that id.
            if (!string.IsNullOrEmpty(lastSelectedItem.Data.id) && cr.CallObjectives.Any(x => (x.Model as MCallObjective).account_tactic__v == lastSelectedItem.Data.id))
            {
                // The user must confirm unless CallObjectiveUtils.HasAccountTacticAlreadySelected
                // reports the old tactic for this discussion. Returning here leaves the indicator
                // refresh to the OK callback, and Cancel restores the old item.
                if (!CallObjectiveUtils.HasAccountTacticAlreadySelected(discussionVM, lastSelectedItem.Data.id))
                {
                    var message = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";
                    new TortenexWarningOKCancel(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, message), accountTactic_ConfirmChanged, accountTactic_ConfirmCanceled).Show(sender);
                    return;
                }
                else
                {
                    // No prompt is needed, so the confirm path runs directly with the same combo
                    // box as sender.
                    accountTactic_ConfirmChanged(sender, e);
                }
            }

            // Runs for each tactic-to-tactic change the dialog did not stop, including changes
            // whose old tactic had no linked objectives.
            if (CallObjectiveUtils.ShowCallObjectiveRelationIndicator(discussionVM, currentSelectedItem, discussionVM.CallReport))
            {
                discussionVM.CallReport.RefreshCallObjectivesUI();
            }
        }
    }
    
    /// <summary>
    /// Reads the box's current selection, which is already the new tactic, and refreshes the
    /// call-objective list when CallObjectiveUtils.ShowCallObjectiveRelationIndicator returns true.
    /// </summary>
    private void accountTactic_ConfirmChanged(object s, RoutedEventArgs e)
    {
        var atSelectedItem = (s as ComboBox).SelectedItem as AccountTacticComboBoxItem;
        var discussionVM = GetDataContext() as VMMedicalDiscussion;
        var cr = discussionVM.CallReport;

        if (CallObjectiveUtils.ShowCallObjectiveRelationIndicator(discussionVM, atSelectedItem, discussionVM.CallReport))
        {
            discussionVM.CallReport.RefreshCallObjectivesUI();
        }
    }
    
    /// <summary>
    /// SelectionChanged is unhooked while lastSelectedItem is restored, so the restore does not
    /// re-enter the handler and prompt again. The handler is reattached afterwards.
    /// </summary>
    internal void accountTactic_ConfirmCanceled(object s, RoutedEventArgs e)
    {
        (s as ComboBox).SelectionChanged -= AccountTacticBox_SelectionChanged;
        (s as ComboBox).SelectedItem = lastSelectedItem;
        (s as ComboBox).SelectionChanged += AccountTacticBox_SelectionChanged;
    }
}
