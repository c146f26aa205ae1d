/*
 * Shows the call objectives of a VMCallObjectiveGroup as selectable tiles and lets the user bring
 * back hidden ones. When the DataContext becomes a group, the handler builds the tile list and,
 * outside view mode, marks selections and adds an "Add Other" button to the main grid, creating it
 * only once. That button opens a modal listing hidden tiles whose range includes the call date.
 * Objectives picked there are made visible and, if they cannot launch, selected through the same
 * path a checkbox click uses. CLM, Contract and Contract Partner objectives ignore selection
 * clicks, and the template selector gives exactly those three types a separate template.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Views.Controls.DesignSystem;
using SeltaVo.Model;
using SeltaVo.Settings;
using SeltaVo.Utils;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel.Call;
using Grid = Microsoft.UI.Xaml.Controls.Grid;

namespace SeltaVo.View.Controls.Call
{
   public sealed partial class VCallObjectiveBlocks
   {
      private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
      public VCallObjectiveBlocks()
      {
         this.InitializeComponent();
      }
      private FrameworkElement BuildAddOtherButton()
      {
         // The button is stored in a field so that UpdateAddOtherVisibility can show or hide it
         // later.
         _addOtherButton = new DSButton()
         {
            Style = Application.Current.Resources["AddIconBeforeHyperlinkDSButtonStyle"] as Style,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0,0,0,16)
         };
         _addOtherButton.Click += AddOtherButtonOnClick;
         var txt = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_ADD_OTHER_LINK,
            MessageCatalogConstants.MSG_CAT_CALLREPORT, "Add Other...");
         _addOtherButton.Text = txt;

         AutomationProperties.SetName(_addOtherButton, txt);
         return _addOtherButton;
      }

      private DSButton _addOtherButton;
      private async void AddOtherButtonOnClick(object sender, RoutedEventArgs e)
      {
         // The pattern also filters out null tiles. Only tiles that are hidden and whose range
         // includes the call date can be offered.
         var hiddenObjectives = _vm.DisplayingObjectiveTiles
            .Where(x => x is {IsVisible: false} && x.IsCallDateWithinObjectiveRange).ToList();
         if (hiddenObjectives.Count==0)
         {
            return;
         }

         // The modal's title comes from the record type of the first hidden objective only.
         var label =
            _metadataProvider.GetObjectTypeLabelById(hiddenObjectives[0].RecordTypeId, "call_objective__v",
               ObjectTypeFilter.Local);
         var modalHost = ServiceLocator.Current.GetInstance<IMediaLibraryRootVMCommon>();
         VMAddOtherCallObjectives searchDetail = ServiceLocator.Current.GetInstance<VMAddOtherCallObjectives>();
         searchDetail.RecordTypeTitle = label;
         searchDetail.InitCallObjectives(hiddenObjectives.Select(x => x.Objective));
         // The selection is applied only when the modal returns OK; any other result changes
         // nothing.
         if (await modalHost.ShowModal(searchDetail) == ExecResult.OK)
         {
            ProcessDataFromAddCallObjectives(searchDetail.SelectedCallObjectives);
         }
      }
      
      private void HandleItemClick(VMCallObjectiveInCallReport vmco, bool changSelected)
      {
         // Null input and the three special record types below return before RaiseCount, so
         // nothing about the count changes.
         if (vmco == null)
         {
            return;
         }

         // clm
         if (CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(vmco.Model as MCallObjective))
         {
            return;
         }

         // contract partner
         if (CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(vmco.Model as MCallObjective))
         {
            return;
         }

         // Contract
         if (CallObjectiveUtils.IsCallObjectiveRecordTypeContract(vmco.Model as MCallObjective))
         {
            return;
         }

         // With changSelected true the current state is flipped (Selected false gives true). With
         // false the current state is kept, which lets ProcessDataFromAddCallObjectives force
         // selection after setting Selected.
         var wantSelection = changSelected ? !vmco.Selected : vmco.Selected;
         // When the launch action reports an exit, the selection actions are skipped, but
         // RaiseCount still runs.
         if (!vmco.LaunchAction.IsExitFromSelectionChanged(wantSelection, COBlocks))
         {
            vmco.LaunchAction.SelectionChangedAction(wantSelection);
            // if logging, then build logging pane.
            if (wantSelection)
            {
               _vm.AddCallObjective(vmco);
               // The logging pane is built only when the tile is becoming selected.
               vmco.LaunchAction.BuildContentBody(_vm.DescObjectiveSection, _vm.ParentPage, _vm.IsView);
            }
         }

         _vm.RaiseCount();
      }

      private void UpdateAddOtherVisibility()
      {
         if (_addOtherButton!=null)
         {
            // Hidden in view mode; otherwise shown only while at least one hidden tile has a range
            // that includes the call date.
            _addOtherButton.Visibility = _vm.IsView ? Visibility.Collapsed :
               _vm.DisplayingObjectiveTiles.Count(x => x is {IsVisible: false} && x.IsCallDateWithinObjectiveRange) > 0
                  ? Visibility.Visible
                  : Visibility.Collapsed;
         }
      }

      private void ProcessDataFromAddCallObjectives(object data)
      {
         // Anything that is not a sequence of MCallObjective, or an empty selection, returns
         // before visibility and count are refreshed.
         if (data is not IEnumerable<MCallObjective>) return;
         var selected = (data as IEnumerable<MCallObjective>).ToList();
         if (selected.Count == 0) return;
         foreach (var sel in selected)
         {
            // Tiles are matched by objective id. A missing tile gives a null isV and is skipped,
            // as is a tile that is already visible.
            var vis =_vm.DisplayingObjectiveTiles.FirstOrDefault(x=>x.Objective.id == sel.id);
            var isV = vis?.IsVisible;
            if (isV is false)
            {
               _vm.AddCallObjective(vis);
               if (!vis.LaunchAction.AbleToLaunch)
               {
                  // Setting Selected first, then passing changSelected false, makes wantSelection
                  // true inside HandleItemClick.
                  vis.Selected = true;
                  HandleItemClick(vis, false);
               }
            }
         }
         
         UpdateAddOtherVisibility();
         _vm.RaiseCount();
      }

      private void CheckboxButton_OnClick(object sender, RoutedEventArgs e)
      {
         if (!_vm.IsView)
         {
            // Only a Button whose Tag holds a tile view model reacts; in view mode clicks do
            // nothing.
            if (sender is Button{Tag: VMCallObjectiveInCallReport vmco})
            {
               HandleItemClick(vmco, true);
               UpdateAddOtherVisibility();
            }
         }
      }


      private void IndividualTileGridLoaded(object sender, RoutedEventArgs e)
      {
         var gd = sender as Grid;
         if (gd.Tag is VMCallObjectiveInCallReport vmco)
         {
            //Set selected background accroding currrent scement.
            vmco.LaunchAction.AppStyleOnListItem(gd, COBlocks, Resources);
            
         }
      }

      private void VCallObjectiveBlocks_OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
      {
         if (args.NewValue is not VMCallObjectiveGroup vm)
         {
            return;
         }
         // Kept for every other handler, which all read the group through this field.
         _vm = vm;

         //Build tile list.
         _vm.PrepareDisplayTileList();
         if (!_vm.IsView)
         {
            _vm.MarkedTileAsSelectedAccordingly();
            if (_addOtherButton==null)
            {
               var control = BuildAddOtherButton();
               if (control!=null)
               {
                  // The button is placed in row 2, column 2 of the main tile grid.
                  Grid.SetRow(control, 2);
                  Grid.SetColumn(control, 2);
                  CallObjectiveTilesMainGrid.Children.Add(control);
               }
            }
            UpdateAddOtherVisibility();
         }

      }

      private VMCallObjectiveGroup _vm = null;
   }

   public class ClmCallObjectiveTemplateSelector:DataTemplateSelector
   {
      public DataTemplate CallObjectiveTemplateNormal { get; set; }
      public DataTemplate CallObjectiveTemplateSpecial { get; set; }
      protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
      {
         // Items that are not tile view models, or have no model, get the normal template.
         if (item is VMCallObjectiveInCallReport vmco && vmco.Model != null)
         {
            var mo = vmco.Model as MCallObjective;
            if (CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(mo)
                || CallObjectiveUtils.IsCallObjectiveRecordTypeContract(mo)
                || CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(mo))
            {
               // These are the same three record types that HandleItemClick refuses to select.
               return CallObjectiveTemplateSpecial;
            }
         }
         return CallObjectiveTemplateNormal;
      }
   }
}
