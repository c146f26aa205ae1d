/*
 * Builds the account tactic field of a call discussion. When read-only, it shows the tactic name
 * through the base control. When editable, it builds a two-row grid: a combo box of AccountTactics
 * whose selected Data.id is bound to Model.account_tactic__v, and an alert caption below it whose
 * visibility follows ShowAccountTacticCallObjectiveAlert. The combo box is also handed to the
 * VMCallDiscussion as AccountTacticControl, and its SelectionChanged and DropDownOpened handlers
 * are attached on Loaded. A change away from a tactic that call objectives still reference can
 * raise an OK/Cancel warning, and cancelling restores the previous item from lastSelectedItem.
 */
using CommunityToolkit.WinUI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System;
using System.Linq;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Call.CallDiscussion
{
    public class CallDiscussionATPageField : TortenexPageField
    {
        /// <summary>
        /// The item removed by the latest selection change. It is reset on every change and read
        /// back by accountTactic_ConfirmCanceled, so it must be set before the warning is shown.
        /// </summary>
        AccountTacticComboBoxItem lastSelectedItem; 
        /// <summary>
        /// The item added by the latest selection change. The warning only appears when both this
        /// and lastSelectedItem are non-null.
        /// </summary>
        AccountTacticComboBoxItem newlySelectedItem;

        public CallDiscussionATPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                // In read-only mode the shared PageFieldBinding points at the tactic's display
                // name instead of its id.
                PageFieldBinding.Path = new PropertyPath("AccountTactic.Name");
                return base.CreateControlInstance();
            }

            // Row 0 holds the combo box (no row is set, so it defaults to 0) and row 1 holds the
            // alert footer.
            var g = new Grid() { 
                HorizontalAlignment = HorizontalAlignment.Stretch, 
                RowDefinitions = 
                {
                    new RowDefinition{},
                    new RowDefinition{}
                }
            };

            PageFieldBinding.Path = new PropertyPath("Model.account_tactic__v");
            Binding accountTacticBinding = new Binding { Mode=BindingMode.OneWay, Path=new PropertyPath("AccountTactics") };
            var box = new ComboBox();
            AutomationProperties.SetAutomationId(box, base.GetAutomationId());
            box.SetBinding(ComboBox.ItemsSourceProperty, accountTacticBinding);
            box.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            // Because of SelectedValuePath "Data.id", the model property holds the tactic id, not
            // the combo item. Selection works by matching Model.account_tactic__v against each
            // item's Data.id.
            box.SelectedValuePath = "Data.id";


            // The `as` casts leave these null if a resource key is missing, and the box then falls
            // back to default templating.
            box.ItemTemplate = Application.Current.Resources["CallDiscussionATTemplate"] as DataTemplate;
            box.ItemContainerStyleSelector = Application.Current.Resources["TortenexATCombBoxItemStyleSelector"] as StyleSelector;
            box.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];

            box.Loaded += AccountTacticBox_Loaded;

            (GetDataContext() as VMCallDiscussion).AccountTacticControl = box;
            
            g.Children.Add(box);

            var sp = new StackPanel();
            sp.Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal;
            // The footer row's visibility is driven by ShowAccountTacticCallObjectiveAlert, which
            // SelectionChanged sets false when nothing is selected.
            Binding showAlertBinding = new Binding { Mode = BindingMode.TwoWay, Path = new PropertyPath("ShowAccountTacticCallObjectiveAlert") };
            sp.SetBinding(FrameworkElement.VisibilityProperty, showAlertBinding);

            var alertFooter = new TextBlock
            {
                Text = "*",
                Margin = new Thickness(3, 0, 2, 0),
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Right,
                Foreground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.Platform_Orange),
                FontSize = 12
            };
            sp.Children.Add(alertFooter);
            
            var footer = new TextBlock
            {
                Text = MessageManager.getMessageCatalogWithDefault("TACTIC_RELATED_TO_CALL_OBJECTIVE", MessageCatalogConstants.MSG_CAT_CALLREPORT, "Tactic is related to one or more call objectives."),
                VerticalAlignment = VerticalAlignment.Center,
                Style = Application.Current.Resources["SecondaryFillCaptionTextBlockStyle"] as Style
            };
            sp.Children.Add(footer);
            // Places the asterisk and caption under the combo box.
            Grid.SetRow(sp, 1);
            g.Children.Add(sp);

            return g;
        }

        private void AccountTacticBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Needs to be removed and added every time in case the template gets loaded multiple times
            (sender as ComboBox).SelectionChanged -= AccountTacticBox_SelectionChanged;
            (sender as ComboBox).SelectionChanged += AccountTacticBox_SelectionChanged;

            (sender as ComboBox).DropDownOpened -= AccountTacticBox_DropDownOpened;
            (sender as ComboBox).DropDownOpened += AccountTacticBox_DropDownOpened;
        }

        private void AccountTacticBox_DropDownOpened(object sender, object e)
        {
            // Passes a predicate that matches items whose MAccountTactic has is_template__v set.
            // Items without that data, or without a MAccountTactic, never match.
            DropDownTemplateSelectionHider.HideTemplateSelectionFromDropDown(sender as ComboBox, (selected) =>
            {
                var mAccountTactic = (selected as AccountTacticComboBoxItem)?.Data as MAccountTactic;
                return mAccountTactic != null && mAccountTactic.is_template__v;
            });
        }

        private void AccountTacticBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VMCallDiscussion dataContext = GetDataContext() as VMCallDiscussion;
            var selectedItem = (sender as ComboBox).SelectedItem as AccountTacticComboBoxItem;

            // An empty selection only hides the alert; no warning or refresh follows.
            if (selectedItem == null)
            {
                dataContext.ShowAccountTacticCallObjectiveAlert = false;
                return;
            }

            VMCallReport report = dataContext.CallReport;
            // Cleared first so values from an earlier change can't trigger the warning for this
            // one. Only the first added and removed items are read, as the combo box is
            // single-select.
            lastSelectedItem = null;
            newlySelectedItem = null;

            if (e.AddedItems.Count > 0)
                newlySelectedItem = e.AddedItems[0] as AccountTacticComboBoxItem;
            if (e.RemovedItems.Count > 0)
                lastSelectedItem = e.RemovedItems[0] as AccountTacticComboBoxItem;

            //Warning prompt: unrelate Call Objectives
            if (newlySelectedItem != null && lastSelectedItem != null && !String.IsNullOrEmpty(lastSelectedItem.Data.id)
                && report.CallObjectives.Any(x => (x.Model as MCallObjective).account_tactic__v == lastSelectedItem.Data.id))
            {
                //if not from current Call Objective's selection
                if (!CallObjectiveUtils.HasAccountTacticAlreadySelected(dataContext, lastSelectedItem.Data.id))
                {
                    // Reached only when there is both an old and a new tactic, the old one has an
                    // id, some call objective of the report uses that id, and the utility reports
                    // the tactic is not already selected for an objective. Example: switching from
                    // tactic id "A" to "B" while an objective still has account_tactic__v "A"
                    // shows this prompt.
                    var content = "Selected Call Objectives will be removed from this Call Report.  Would you like to continue?";
                    var warning = new TortenexWarningOKCancel(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ALERT_TO_REMOVE_CALLOBJECTIVE, MessageCatalogConstants.MSG_CAT_CALLREPORT, content), accountTactic_ConfirmChanged, accountTactic_ConfirmCanceled);
                    warning.Show(sender);

                    // Returning here leaves the indicator update to the confirm callback, or
                    // leaves the selection to be undone by the cancel callback.
                    return;
                }
                else
                {
                    // Runs the same indicator update as a confirmed prompt without showing it;
                    // control then continues past the if block.
                    accountTactic_ConfirmChanged(sender, e);
                }

            }

            // The call objectives UI is refreshed only when the relation indicator check returns
            // true for the new selection.
            if (CallObjectiveUtils.ShowCallObjectiveRelationIndicator(dataContext, selectedItem, dataContext.CallReport))                
                dataContext.CallReport.RefreshCallObjectivesUI();
        }
        private void accountTactic_ConfirmChanged(object s, RoutedEventArgs e)
        {
            VMCallDiscussion discussion = GetDataContext() as VMCallDiscussion;
            // Reads the current selection from the sender, so the sender is expected to be the
            // combo box.
            var newATInfo = (s as ComboBox).SelectedItem as AccountTacticComboBoxItem;

            if(CallObjectiveUtils.ShowCallObjectiveRelationIndicator(discussion, newATInfo,discussion.CallReport))
                discussion.CallReport.RefreshCallObjectivesUI();
        }

        /// <summary>
        /// Detaches SelectionChanged while putting back lastSelectedItem, so the restore does not
        /// re-enter the handler and raise the warning again. The handler is then reattached.
        /// </summary>
        private void accountTactic_ConfirmCanceled(object s, RoutedEventArgs e)
        {
            (s as ComboBox).SelectionChanged -= AccountTacticBox_SelectionChanged;
            (s as ComboBox).SelectedItem = lastSelectedItem;
            (s as ComboBox).SelectionChanged += AccountTacticBox_SelectionChanged;
        }
    }
}
