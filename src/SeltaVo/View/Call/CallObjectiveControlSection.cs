/*
 * Builds the call objectives area of a call report page, with one VMCallObjectiveGroup per record
 * type shown through an ItemsRepeater and a data template taken from application resources.
 * GetTortenexControl rebuilds everything in a fixed order: CleanUp empties the groups and detaches
 * handlers, InitPageField caches layout sections per object type, and BuildSectionControls groups,
 * sorts and wraps the report's objectives. After that it subscribes to the report's CallObjectives
 * collection, so added or removed objectives update the groups in place. A "RefreshCallObjectives"
 * property change re-marks and rebuilds the selected tiles. The layout cache _descObjectiveSection
 * is handed to every group and to each tile's content builder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Utils;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.CallObjectives;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Universal;
using SeltaVo.ViewModel.Common;

namespace SeltaVo.View.Call
{
    public class CallObjectiveControlSection : CallControlSection
    {
        /// <summary>
        /// Filled lazily by the CallReport getter from the parent page's DataContext. Once set, it
        /// keeps being returned even if that DataContext later changes.
        /// </summary>
        private VMCallReport _callReport = null;
        private readonly ItemsRepeater _itemsRepeater = new ItemsRepeater();
        /// <summary>
        /// Keyed by object_type__v. Each list holds at most the first detail section of that type's
        /// layout, and it is empty when the layout has none.
        /// </summary>
        private Dictionary<string, List<DescribeCallObjectiveSection>> _descObjectiveSection = new Dictionary<string, List<DescribeCallObjectiveSection>>();
        private ObservableCollection<VMCallObjectiveGroup> _callObjectiveGroups = new ObservableCollection<VMCallObjectiveGroup>();
        /// <summary>
        /// Maps a type key to its group so that objectives added later join an existing group
        /// instead of creating a new one. TryAdd keeps the first group stored for a key.
        /// </summary>
        private Dictionary<string, VMCallObjectiveGroup> _selectorBlocks = new Dictionary<string, VMCallObjectiveGroup>();
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public CallObjectiveControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section)
        {
        }

        /// <summary>
        /// The section only has a control when call objectives may be shown at all.
        /// </summary>
        protected override bool HasTortenexControl => CallObjectiveUtils.IsAllowToShowCallObjectives();

        protected void InitPageField()
        {
            foreach (var callObjective in CallObjectiveData)
                InitOneEntryPageField(callObjective);
        }

        /// <summary>
        /// An object type already in the cache is skipped. When no layout is found, nothing is
        /// stored, so a later call for the same type looks it up again.
        /// </summary>
        private void InitOneEntryPageField(VMCallObjectiveInCallReport vmco)
        {
            var objective = vmco.Model;
            if (_descObjectiveSection.ContainsKey(objective.object_type__v))
                return;

            var layout = _metadataProvider.GetDescribeLayout("call_objective__v",
                objective.object_type__v);
            if (layout == null)
                return;
            var detailSections = layout.DetailSections;

            var listSection = new List<DescribeCallObjectiveSection>();
            var layoutSection = detailSections.FirstOrDefault();
            if (layoutSection != null)
            {
                // The view flag is captured when the entry is first built. CleanUp and Reset do
                // not remove entries, so the same section object is reused on later rebuilds.
                var section = new DescribeCallObjectiveSection(
                    new DescribePageConfigBase("call_objective__v", objective.object_type__v, layout, _isView),
                    layoutSection);
                listSection.Add(section);
            }

            _descObjectiveSection[objective.object_type__v] = listSection;
        }

        protected override FrameworkElement GetTortenexControl()
        {
            // When objectives are not allowed, the section is collapsed and has no control.
            if (!CallObjectiveUtils.IsAllowToShowCallObjectives())
            {
                Visible = Visibility.Collapsed;
                return null;
            }

            // Clearing first keeps groups from being duplicated when the control is requested
            // again.
            CleanUp();
            InitPageField();
            var result = BuildSectionControls();
            if (CallReport != null)
            {
                // Removing before adding leaves exactly one subscription of each handler, even
                // when this method runs repeatedly.
                CallReport.CallObjectives.CollectionChanged -= CallObjectivesOnCollectionChanged;
                CallReport.CallObjectives.CollectionChanged += CallObjectivesOnCollectionChanged;
                CallReport.PropertyChanged -= call_PropertyChanged;
                CallReport.PropertyChanged += call_PropertyChanged;
            }

            return result;
        }

        /// <summary>
        /// Read-only whenever there is no parent page or it is in View or Passive state. New, Edit
        /// and other states give false.
        /// </summary>
        private bool _isView => ParentPage == null || ParentPage.VMState == eObjectState.View ||
                                ParentPage.VMState == eObjectState.Passive;

        /// <summary>
        /// Proxies PreSelectedCallObjectiveId on the page's VMCallReport. The getter returns null
        /// and the setter does nothing when the DataContext is some other type.
        /// </summary>
        private string preSelectedObjectiveId
        {
            get
            {
                if (ParentPage == null || !(ParentPage.DataContext is VMCallReport))
                    return null;
                return (ParentPage.DataContext as VMCallReport).PreSelectedCallObjectiveId;
            }
            set
            {
                if (ParentPage == null || !(ParentPage.DataContext is VMCallReport))
                    return;
                var vmcp = ParentPage.DataContext as VMCallReport;
                if (vmcp != null)
                    vmcp.PreSelectedCallObjectiveId = value;
            }
        }
        
        private FrameworkElement BuildSectionControls()
        {
            // Groups by object type and record type name together, then orders the groups by name.
            // For example, "Visit" and "Contract" objectives produce the Contract group first.
            var allRecordTypeDataList = CallObjectiveData.GroupBy(x => new
            {
                x.Model.object_type__v,
                x.RecordTypeName
            }).OrderBy(y => y.Key.RecordTypeName);

            bool isFirstTile;
            // Display ordering counts as enabled only when call_objective__v has a
            // display_order__v field. That flag picks the comparer and is passed to each group.
            var displayOrderEnabled = _metadataProvider.GetObjectField("display_order__v", "call_objective__v", true) != null;

            var comparer = new VmcoComparer(displayOrderEnabled);
            foreach (var group in allRecordTypeDataList)
            {
                // Build tiles under each record type
                var callObjectiveByRecordType = group.OrderBy(x => x, comparer).ToList();
                if(callObjectiveByRecordType.Count == 0)
                    continue;
                
                // In a child call, a group whose first objective is a contract partner type gets
                // no tiles at all.
                SpecialRequirementBeforeBuildingTilesSection(callObjectiveByRecordType, out isFirstTile);
                if(isFirstTile) continue;
                
                // Content bodies are built only for selected tiles, and only before the group is
                // handed to the repeater.
                callObjectiveByRecordType.Where(x => x.Selected)
                    .ForEach(x => x.LaunchAction.BuildContentBody(_descObjectiveSection, ParentPage, _isView));

                var vmGroup = new VMCallObjectiveGroup()
                {
                    DisplayingObjectiveTiles = new ObservableCollection<VMCallObjectiveInCallReport>(callObjectiveByRecordType),
                    DescObjectiveSection = _descObjectiveSection,
                    IsDisplayOrderEnabled = displayOrderEnabled,
                    ShowDisplayOrderOnCall = _metadataProvider.IsFieldOnLayout("call_objective__v", group.Key.object_type__v, "display_order__v"),
                    IsView = _isView,
                    ParentPage = ParentPage,
                    RecordTypeName = group.Key.RecordTypeName
                };
                _callObjectiveGroups.Add(vmGroup);
                // If two groups share an object type but have different record type names, only
                // the first is registered. Later Add and Remove events for that type go to it.
                _selectorBlocks.TryAdd(group.Key.object_type__v, vmGroup);
            }

            // The same collection instance is reused, so the Clear and Add calls made in CleanUp
            // and in the event handler reach the repeater through collection notifications.
            _itemsRepeater.ItemsSource = _callObjectiveGroups;
            _itemsRepeater.ItemTemplate =
                Application.Current.Resources["CallObjectiveControlSectionDataTemplate"] as DataTemplate;

            return _itemsRepeater;
        }

        /// <summary>
        /// Only the first objective is checked, on the assumption that every member of the group
        /// shares its record type.
        /// </summary>
        private void SpecialRequirementBeforeBuildingTilesSection(List<VMCallObjectiveInCallReport> vmcos, out bool skipTilesSection)
        {
            skipTilesSection = false;
            if (vmcos.Count > 0)
            {
                var vmco = vmcos[0];
                if (vmco.CallReport != null && vmco.CallReport.IsChildCallMode && CallObjectiveUtils.IsCallObjectiveRecordTypeContractPartner(vmco.Objective))
                {
                    skipTilesSection = true;
                }
            }
        }

        /// <summary>
        /// Without a call report this yields an empty collection, so the build loops simply run
        /// zero times.
        /// </summary>
        private ObservableCollection<VMCallObjectiveInCallReport> CallObjectiveData => CallReport?.CallObjectives ?? new ObservableCollection<VMCallObjectiveInCallReport>();

        private VMCallReport CallReport
        {
            get
            {
                if (_callReport != null)
                    return _callReport;
                var vmcp = ParentPage?.DataContext as VMCallReport;
                if (vmcp != null)
                {
                    _callReport = vmcp;
                    return _callReport;
                }

                return null;
            }
        }

        private void call_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only this property name triggers a refresh. Every other change is ignored.
            if (e.PropertyName == "RefreshCallObjectives")
            {
                Refresh();
            }
        }
        
        /// <summary>
        /// Leaves the set of groups untouched. Each group re-marks its selected tiles, then every
        /// selected tile gets its content rebuilt and is made visible.
        /// </summary>
        private void Refresh()
        {
            foreach (var vmGroup in _callObjectiveGroups)
            {
                vmGroup.MarkedTileAsSelectedAccordingly();
                vmGroup.DisplayingObjectiveTiles.Where(x => x.Selected)
                    .ForEach(x =>
                    {
                        x.LaunchAction.BuildContentBody(_descObjectiveSection, ParentPage, _isView);
                        x.IsVisible = true;
                    });
            }
        }

        public override void CleanUp()
        {
            // Clears the report's pre-selected objective by setting it to an empty string, not
            // null.
            preSelectedObjectiveId = string.Empty;
            // Only groups registered in _selectorBlocks get Cleanup. Any others are just dropped
            // when the collection is cleared below.
            foreach (var vmGroup in _selectorBlocks.Values)
            {
                vmGroup.Cleanup();
            }
            _selectorBlocks.Clear();
            _callObjectiveGroups.Clear();
            if (CallReport != null)
            {
                CallReport.CallObjectives.CollectionChanged -= CallObjectivesOnCollectionChanged;
                CallReport.PropertyChanged -= call_PropertyChanged;
            }
            base.CleanUp();
        }

        /// <summary>
        /// Add, Remove and Reset are handled. Replace and Move fall through the switch, so they
        /// change nothing here.
        /// </summary>
        private void CallObjectivesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                {
                    if (notifyCollectionChangedEventArgs.NewItems == null)
                        return;
                    foreach (var newCallObjective in notifyCollectionChangedEventArgs.NewItems)
                    {
                        var co = newCallObjective as VMCallObjectiveInCallReport;
                        if (co == null) continue;
                        // An objective whose type already has a group is handed to that group.
                        // Otherwise its layout is cached and a one-tile group is created.
                        if (_selectorBlocks.TryGetValue(co.Objective.object_type__v, out var tiles))
                        {
                            tiles.AddCallObjective(co);
                        }
                        else
                        {
                            InitOneEntryPageField(co);
                            // The display-order check is repeated here for each newly created
                            // group.
                            var displayOrderEnabled = _metadataProvider.GetObjectField("display_order__v", "call_objective__v", true) != null;
                            var vmGroup = new VMCallObjectiveGroup()
                            {
                                DisplayingObjectiveTiles = new ObservableCollection<VMCallObjectiveInCallReport> { co },
                                DescObjectiveSection = _descObjectiveSection,
                                IsDisplayOrderEnabled = displayOrderEnabled,
                                ShowDisplayOrderOnCall = _metadataProvider.IsFieldOnLayout("call_objective__v", co.RecordTypeId, "display_order__v"),
                                IsView = _isView,
                                ParentPage = ParentPage,
                                RecordTypeName = co.RecordTypeName
                            };
                            // Inserted by order rather than appended, which keeps the new group in
                            // sorted position among the existing ones.
                            _callObjectiveGroups.InsertByOrder(vmGroup);
                            _selectorBlocks.TryAdd(co.RecordTypeId, vmGroup);
                        }
                    }

                    break;
                }

                case NotifyCollectionChangedAction.Remove:
                {
                    if (notifyCollectionChangedEventArgs.OldItems == null)
                        return;
                    foreach (var oldCallObjective in notifyCollectionChangedEventArgs.OldItems)
                    {
                        var oldCo = oldCallObjective as VMCallObjectiveInCallReport;
                        // A group is left in place even when its last tile is removed.
                        if (oldCo != null && _selectorBlocks.TryGetValue(oldCo.Objective.object_type__v, out var tiles))
                            tiles.DisplayingObjectiveTiles.Remove(oldCo);
                    }

                    break;
                }
                case NotifyCollectionChangedAction.Reset:
                {
                    // A reset rebuilds all groups from the current collection. The return value of
                    // BuildSectionControls is not needed, because the same repeater gets the new
                    // items.
                    _callObjectiveGroups.Clear();
                    _selectorBlocks.Clear();
                    InitPageField();
                    BuildSectionControls();
                    break;
                }
            }
        }

        /// <summary>
        /// Sorts objectives within a group: by display order when that field exists, otherwise by
        /// name through CompareByNameVod.
        /// </summary>
        private class VmcoComparer : IComparer<VMCallObjectiveInCallReport>
        {
            private bool _displayOrderEnabled;

            public VmcoComparer(bool displayOrderEnabled)
            {
                _displayOrderEnabled = displayOrderEnabled;
            }

            public int Compare(VMCallObjectiveInCallReport x, VMCallObjectiveInCallReport y)
            {
                if (!_displayOrderEnabled)
                    return VMCallObjectiveInCallReport.CompareByNameVod(x, y);
                else
                    return VMCallObjectiveInCallReport.CompareByDisplayOrder(x, y);
            }
        }
        
        
    }
}
