/*
 * Edits a call report's account plan. When the field is read-only or the report isn't in edit
 * mode, it falls back to the inherited link label. Otherwise it builds a combo box of the entity's
 * account plans, with the selected plan id bound to the field. When the user picks a plan, it
 * first checks whether tactic-linked call objectives or the available action items would be
 * affected, and if so asks for confirmation. Continue clears tactics on discussions, attendee
 * calls and objectives, then refreshes action items; cancel restores the previous choice.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common.Core;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using SeltaVo.Common;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
 /// <summary>
 /// Page field for account plan on Call Report
 /// </summary>
 internal class CallAccountPlanPageField : TortenexLinkLabel
 {
  /// <summary>
  /// Id of a plan on the call that isn't among the entity's plans; it is put back on the call when
  /// a cancelled change leaves the combo box with nothing selected.
  /// </summary>
  private string _legacyAccountPlanId;
  /// <summary>
  /// Raised while a cancelled change is rolled back, so the SelectionChanged caused by that
  /// rollback returns early instead of prompting again.
  /// </summary>
  private bool _suppressSelectionChanged;

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="descr">Describe</param>
  public CallAccountPlanPageField(DescribeFieldConfig descr) : base(descr) { }

  /// <summary>
  /// Create control instance
  /// </summary>
  /// <returns>Control instance</returns>
  internal override FrameworkElement CreateControlInstance()
  {
   // Call super if readonly to facilite displaying the link label
   if (VMField.ReadOnly || !(this.Parent.ParentPage.DataContext is VMCallReport vmCallReport && vmCallReport.IsEditMode()))
   {
    return base.CreateControlInstance();
   }

   // create combobox
   var control = new ComboBox();
   // Entry with an empty id for choosing no plan; it matches the empty string given below to a
   // call without a plan.
   var none = new MAccountPlan()
   {
    id = string.Empty,
    name__v = MessageManager.StringNone
   };
   control.Items.Add(none);

   var call = vmCallReport.Call;
   // when a call isn't a copy of other call
   if (call.account_plan__v == null)
   {
    call.account_plan__v = string.Empty;
   }

   // get account plan objects
   var accountPlans = vmCallReport.Entity.GetAccountPlans();

   // add to combobox
   control.Items.AddRange(accountPlans);

   // choose the suitable item for the report call
   if (call.account_plan__v.IsSomething())
   {
    var foundAccountPlan = accountPlans.FirstOrDefault(accountPlan => accountPlan.id == vmCallReport.Call.account_plan__v);
    if (foundAccountPlan == null)
    {
     // The call's plan isn't in the entity's list, so it is loaded by id and shown only as
     // placeholder text in the description colour, with nothing selected. A null lookup leaves the
     // placeholder empty and the legacy id null.
     var accountPlan = RepoAccountPlans.GetAccountPlanById(vmCallReport.Call.account_plan__v);
     control.PlaceholderText = accountPlan?.name__v ?? string.Empty;
     _legacyAccountPlanId = accountPlan?.id;
     control.PlaceholderForeground = ResourceLookup.GetThemeBrush(ColorThemeResourceKey.LabelDescription);
    }
    else
    {
     control.SelectedItem = foundAccountPlan;
    }
   }
   else
   {
    control.SelectedItem = none;
   }
    
   // The binding is attached after the initial selection is set; with SelectedValuePath "id" the
   // bound value is the plan id, e.g. an empty string for the none entry.
   control.SetBinding(Selector.SelectedValueProperty, PageFieldBinding);
   control.SelectedValuePath = "id";
   control.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
   
   // Because the change handlers are attached only on Loaded, the initial selection set above
   // never reaches ctrl_SelectionChanged.
   control.Loaded += Ctrl_Loaded;
   return control;
  }

  /// <summary>
  /// Loaded can fire more than once for one control, so each handler is removed before it is added,
  /// keeping a single subscription.
  /// </summary>
  private void Ctrl_Loaded(object sender, RoutedEventArgs e)
  {
   (sender as ComboBox).SelectionChanged -= ctrl_SelectionChanged;
   (sender as ComboBox).SelectionChanged += ctrl_SelectionChanged;
   (sender as ComboBox).DropDownOpened -= Ctrl_DropDownOpened;
   (sender as ComboBox).DropDownOpened += Ctrl_DropDownOpened;
  }

  private void Ctrl_DropDownOpened(object sender, object e)
  {
   // The predicate marks template plans (is_template__v) for the helper to hide from the opened
   // list.
   DropDownTemplateSelectionHider.HideTemplateSelectionFromDropDown(sender as ComboBox,
    (selected) => selected is MAccountPlan accountPlan && accountPlan.is_template__v);
  }

  private void ctrl_SelectionChanged(object sender, SelectionChangedEventArgs e)
  {
   if (_suppressSelectionChanged)
   {
    return;
   }

   var vmCallReport = this.Parent.ParentPage.DataContext as VMCallReport;
   // The first added item is the new plan; it is null when the change only removed a selection.
   var newPlan = e?.AddedItems?.ElementAtOrDefault(0) as MAccountPlan;
   bool hasTactic = HasAccountTacticRelatedToCallObjectives(newPlan);
   var isActionItemsUpdated = false;
   var newCallActionItems = new List<VMCallActionItem>();
   
   if (vmCallReport?.VMCallActionItems != null)
   {
    newCallActionItems = vmCallReport.GetNewAvailableActionItems();
    isActionItemsUpdated = !vmCallReport.VMCallActionItems.HasAllUncompletedSelectedItems(newCallActionItems);
   }
   
   if (hasTactic || isActionItemsUpdated)
   {
    var title = VaultCrmCommonMessageManager.RemoveMessage;

    var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    var customActionItems = new List<string>();
    if (isActionItemsUpdated)
    {
     customActionItems.Add(metadataProvider.GetDescribeObjectResult("action_item__v")?.LabelPlural ?? "action_item__v");
    }

    if (hasTactic)
    {
     customActionItems.Add(metadataProvider.GetDescribeObjectResult("call_objective__v")?.LabelPlural ?? "call_objective__v");
    }

    var removeMessage = CoreMessageManager.FormatAlertToRefreshListCriteriaMessage(string.Join(", ", customActionItems));
    new TortenexWarningContinueCancel(title, removeMessage, (_, _) =>
    {
     // Continue applies the change with the action item list computed before the prompt.
     ExecuteSelectionChangedEvent(newCallActionItems, e.AddedItems.ElementAtOrDefault(0) as MAccountPlan);
    }, (obj, _) =>
    {
     var comboBox = obj as ComboBox;
     // Cancel reselects the previously selected item while the flag is raised, so the change event
     // from this rollback is ignored.
     _suppressSelectionChanged = true;
     comboBox.SelectedItem = e.RemovedItems.ElementAtOrDefault(0);
     // If nothing was selected before because the plan was shown only as a placeholder, the call's
     // account_plan__v is set back to the legacy id.
     if (comboBox.SelectedItem == null && _legacyAccountPlanId != null)
     {
      vmCallReport.Call.account_plan__v = _legacyAccountPlanId;
     }
     // The flag is cleared through the dispatcher queue rather than at once, so it stays raised
     // while the events from the rollback run.
     comboBox.DispatcherQueue.TryEnqueue(() =>
     {
      _suppressSelectionChanged = false;
     });
    }).Show(sender);
   }
   else
   {
    ExecuteSelectionChangedEvent(newCallActionItems, e?.AddedItems?.ElementAtOrDefault(0) as MAccountPlan);
   }
  }

  private void ExecuteSelectionChangedEvent(List<VMCallActionItem> newCallActionItems, MAccountPlan accountPlan)
  {
   if (this.Parent.ParentPage.DataContext is not VMCallReport vmCallReport)
   {
    return;
   }
   
   // Each call and medical discussion reloads its tactics for the plan id read from the call, not
   // from the accountPlan argument, and resets its tactic field to none.
   if (vmCallReport.CallDisucssions.Count > 0)
   {
    foreach (var discussion in vmCallReport.CallDisucssions)
    {
     discussion.AccountTactics.Clear();
     discussion.GetAccountTactics(vmCallReport.Call.account_plan__v);
     discussion.ResetAccountTacticFieldToNone();
    }
   }

   if (vmCallReport.MedicalDiscussions.Count > 0)
   {
    foreach (var discussion in vmCallReport.MedicalDiscussions)
    {
     discussion.AccountTactics.Clear();
     discussion.GetAccountTactics(vmCallReport.Call.account_plan__v);
     discussion.ResetAccountTacticFieldToNone();
    }
   }

   // Attendee calls change only for a parent call that has attendees and a non-null plan; the none
   // entry counts as a plan, with an empty id.
   if (!vmCallReport.IsChildCallMode && vmCallReport.Attendees.Count > 0 && accountPlan != null)
   {
    // Tactic ids of the new plan; an empty set makes ToClearTactic clear every tactic below.
    var tacticIds = accountPlan.GetChild("account_tactic__vr")?.Select(x => x.id).ToHashSet() ?? [];

    foreach (var attendee in vmCallReport.Attendees)
    {
     if (attendee?.AttendeeCall?.Call == null || !attendee.Attending) continue;

     attendee.AttendeeCall.Call.account_plan__v = accountPlan.id;

     var call2Discussions = attendee.AttendeeCall.Call.GetChild("call2_discussion__vr").Cast<MCallDiscussion>().ToList();

     foreach (var discussion in call2Discussions)
     {
      // Deleted discussions keep their tactic; the others lose it unless it belongs to the new
      // plan.
      var hasTacticToClean = ToClearTactic(tacticIds, discussion.account_tactic__v);
      var needsClearing = !discussion.IsDeleted && hasTacticToClean;
      if (!needsClearing) continue;

      discussion.account_tactic__v = string.Empty;
     }

     var medicalDiscussions = attendee.AttendeeCall.Call.GetChild("medical_discussion__vr").Cast<MMedicalDiscussion>().ToList();

     foreach (var discussion in medicalDiscussions)
     {
      var hasTacticToClean = ToClearTactic(tacticIds, discussion.account_tactic__v);
      var needsClearing = !discussion.IsDeleted && hasTacticToClean;
      if (!needsClearing) continue;

      discussion.account_tactic__v = string.Empty;
     }

     // clean parent call objectives linked to tactics
     if (attendee.AttendeeCall.RemoveAnyCallObjectivesRelatedToAccountTactics(tacticIds))
     {
      // The attendee's objectives are refreshed only when its call reported removing some.
      attendee.RefreshChildCallObjectives();
     }
    }
   }

   // Parent objectives are unlinked last, then action items are refreshed with the list computed
   // before any change.
   RemoveAnyCallObjectivesRelatedToAccountTactic();
   vmCallReport?.VMCallActionItems?.RefreshAvailableActionItems(newCallActionItems);
  }

  /// <summary>
  /// For each objective that shows a tactic relation, clears its text, hides the relation and calls
  /// its launch action with false. The UI is refreshed once, and only if something changed.
  /// </summary>
  private void RemoveAnyCallObjectivesRelatedToAccountTactic()
  {
   var vmCallReport = this.Parent.ParentPage.DataContext as VMCallReport;
   bool hasChanges = false;
   foreach (var callObjective in vmCallReport.CallObjectives)
   {
    if (callObjective.ShowAccountTacticRelation)
    {
     hasChanges = true;
     callObjective.RelatedToAccountTacticText = string.Empty;
     callObjective.ShowAccountTacticRelation = false;
     callObjective.LaunchAction.SelectionChangedAction(false);
    }
   }

   if (hasChanges)
   {
    vmCallReport.RefreshCallObjectivesUI();
   }
  }

  /// <summary>
  /// True when any parent objective shows a tactic relation. It is also true for a non-child call
  /// with IsGroupUnique set and a non-null plan, when any attendee reports tactic objectives for
  /// the new plan's tactic ids.
  /// </summary>
  private bool HasAccountTacticRelatedToCallObjectives(MAccountPlan newPlan)
  {
   var vmCallReport = this.Parent.ParentPage.DataContext as VMCallReport;
   if (vmCallReport == null)
   {
    return false;
   }

   foreach (var obj in vmCallReport.CallObjectives)
   {
    if (obj.ShowAccountTacticRelation)
    {
     return true;
    }
   }
   
   if (!vmCallReport.IsChildCallMode && vmCallReport.IsGroupUnique && newPlan != null)
   {
    var validTacticIds = newPlan.GetChild("account_tactic__vr")
     ?.Select(x => x.id)
     ?.ToHashSet() ?? [];

    if (vmCallReport.Attendees.Any(a => a.HasAccountTacticCallObjectives(validTacticIds)))
    {
     return true;
    }
   }

   return false;
  }

  /// <summary>
  /// Example with ids {T1, T2}: T1 gives false and T3 gives true. An empty id set or an empty
  /// tacticId always gives true.
  /// </summary>
  private bool ToClearTactic(HashSet<string> tacticIds, string tacticId)
  {
   if (tacticIds.Count == 0 || string.IsNullOrEmpty(tacticId))
   {
    return true;
   }
   return !tacticIds.Any(x => x == tacticId);
  }
 }
}
