/*
 * Groups the call objective tiles of one record type on a call report and keeps their visibility,
 * selection and header count in step. The constructor subscribes to the selection-changed message
 * so that CountText, the record type name plus the number of selected tiles, refreshes whenever a
 * selection changes. PrepareDisplayTileList decides which tiles are visible.
 * MarkedTileAsSelectedAccordingly selects associated tiles and labels those tied to an account
 * tactic that the call's discussions name, looking the tactics up with a data service query.
 * Groups sort by record type name.
 */
using System.Collections.ObjectModel;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.View;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Metadata.CallObjectives;
using System.Linq;
using System.Collections.Generic;
using System;
using SeltaVo.Utils;
using SeltaVo.Constant;
using SeltaVo.Service.SetupProduct.Question;
using SeltaVo.Resources;
using Tortenex.CrmDesktop.Common.Utilities;
using static SeltaVo.Utils.AppMessage;
using SeltaVo.ViewModel.Command;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Call
{
    public class VMCallObjectiveGroup : TortenexObservableObject, IComparable<VMCallObjectiveGroup>
    {
        // Whether the whole page is Callobjective View Mode 
        private bool _isView;
        private bool _isDisplayOrderEnabled;
        private bool _showDisplayOrderOnCall;
        private Dictionary<string, List<DescribeCallObjectiveSection>> _descObjectiveSection;
        private TortenexPage _parentPage;
        private string _recordTypeName;
        private ObservableCollection<VMCallObjectiveInCallReport> _displayingObjectiveTiles;

        public VMCallObjectiveGroup()
        {
            // The message is not filtered per group, so a selection change anywhere makes every
            // registered group recount its own tiles.
            CallObjectiveInCallSelectionChangedMessage.Register(this, x =>
            {
                RaiseCount();
            });
        }

        public override void Cleanup()
        {
            base.Cleanup();
            CallObjectiveInCallSelectionChangedMessage.UnRegister(this, x => {
                RaiseCount();
            });
        }

        public void RaiseCount()
        {
            RaisePropertyChanged("CountText");
        }

        private static IMetadataProvider _metadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public string CountText
        {
            get
            {
                // For example, RecordTypeName "Detail" with 2 of 5 tiles selected gives "Detail
                // (2)". DisplayingObjectiveTiles must be set before anything reads this property.
                return String.Format("{0} ({1})", _recordTypeName, DisplayingObjectiveTiles.Count(x => x.Selected));
            }
        }

        public bool IsView
        {
            get { return _isView; }
            set
            {
                SetProperty(ref _isView, value);
            }
        }

        public bool IsDisplayOrderEnabled
        {
            get { return _isDisplayOrderEnabled; }
            set
            {
                SetProperty(ref _isDisplayOrderEnabled, value);
            }
        }

        public bool ShowDisplayOrderOnCall
        {
            get { return _showDisplayOrderOnCall; }
            set
            {
                SetProperty(ref _showDisplayOrderOnCall, value);
            }
        }

        public Dictionary<string, List<DescribeCallObjectiveSection>> DescObjectiveSection
        {
            get { return _descObjectiveSection; }
            set
            {
                SetProperty(ref _descObjectiveSection, value);
            }
        }

        public TortenexPage ParentPage
        {
            get { return _parentPage; }
            set
            {
                SetProperty(ref _parentPage, value);
            }

        }

        public string RecordTypeName
        {
            get { return _recordTypeName; }
            set
            {
                // SetProperty returns true only when the value actually changes, so the header
                // text, which embeds the name, is raised only then.
                if (SetProperty(ref _recordTypeName, value))
                {
                    RaisePropertyChanged("CountText");
                }
            }

        }

        public ObservableCollection<VMCallObjectiveInCallReport> DisplayingObjectiveTiles
        {
            get { return _displayingObjectiveTiles; }
            set
            {
                SetProperty(ref _displayingObjectiveTiles, value);
            }
        }

        public void AddCallObjective(VMCallObjectiveInCallReport co)
        {
            // A tile already in the collection is only made visible again. A new tile is inserted
            // on the UI thread because the collection is bound to the view.
            if (!DisplayingObjectiveTiles.Contains(co))
            {
                ThreadingUtil.RunOnUIAsync(() =>
                {
                    // The sort key is chosen from the display-order flag at insertion time, so
                    // changing the flag later does not reorder tiles already present.
                    DisplayingObjectiveTiles.InsertByOrder(co, _isDisplayOrderEnabled ? VMCallObjectiveInCallReport.CompareByDisplayOrder : VMCallObjectiveInCallReport.CompareByNameVod);

                    // Visibility is set inside the UI callback, so a new tile becomes visible only
                    // after it has been inserted.
                    co.IsVisible = true;
                });
            }
            else
            {
                co.IsVisible = true;
            }
        }

        public void MarkedTileAsSelectedAccordingly()
        {
            // Built once and keyed by account tactic id, so each tile needs only a dictionary
            // lookup.
            var associatedAccountTactics = GetAccountTacticOnCallDiscussion();
            foreach (var v in DisplayingObjectiveTiles)
            {
                if (v.Objective != null)
                {
                    // An objective with an association counts as selected, and InitiallySelected
                    // records that starting state.
                    if (v.Objective.HasAssociation)
                    {
                        v.Selected = true;
                        v.InitiallySelected = true;
                    }

                    // The label is set only when the objective has a non-empty account tactic id
                    // that also appears on one of the call's discussions. The tile then shows that
                    // tactic's name.
                    if (v.Objective.account_tactic__v.IsSomething() && associatedAccountTactics.TryGetValue(v.Objective.account_tactic__v, out var at1))
                    {
                        v.RelatedToAccountTacticText = at1.name__v;
                        v.ShowAccountTacticRelation = true;
                    }


                }
            }
        }

        private Dictionary<string, MAccountTactic> GetAccountTacticOnCallDiscussion()
        {
            // Returns an empty dictionary when there are no tiles, the first tile has no call
            // report, or that report has no discussions. The first tile's call report stands for
            // the whole group.
            if (DisplayingObjectiveTiles == null || DisplayingObjectiveTiles.Count == 0 || DisplayingObjectiveTiles[0].CallReport == null || DisplayingObjectiveTiles[0].CallReport.CallDisucssions.Count == 0)
            {
                return new Dictionary<string, MAccountTactic>();
            }
            //At present, only one is accepted.
            var cd = DisplayingObjectiveTiles[0].CallReport;
            List<string> usedAccountTacticIds = new List<string>();
            foreach(var l1 in cd.CallDisucssions)
            {
                // Discussions with an empty tactic id are skipped. The same id may be collected
                // more than once.
                var cdInner = l1.Model as MCallDiscussion;
                var attmpId = cdInner.account_tactic__v;
                if (!string.IsNullOrEmpty(attmpId))
                {
                    usedAccountTacticIds.Add(attmpId);
                }
            }

            var result = new Dictionary<string, MAccountTactic>();
            // When no discussion names a tactic, the method returns before any query runs.
            if (usedAccountTacticIds.Count == 0)
            {
                return new Dictionary<string, MAccountTactic>();
            }
            
            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "account_tactic__v";
            ds.SelectFields = new HashSet<string>() { "id", "name__v" };
            // Fetches only the id and name of the tactics collected above.
            ds.WhereClause = "id in " + usedAccountTacticIds.ToCommaSeperated();
            ds.Execute(true);
            var resultList = ds.GetSObjects();

            foreach(var at in resultList)
            {
                // TryAdd keeps the first record for each id, so a repeated id does not throw.
                result.TryAdd(at.id, at as MAccountTactic);
            }
            return result;
        }

        // depend on if we have on by default and platform, we will return different list
        // THIS MUST BE BEFORE PrepareObjectiveCategoryDisplayList
        public void PrepareDisplayTileList()
        {
            List<VMCallObjectiveInCallReport> filteredList = new List<VMCallObjectiveInCallReport>();

            // turn off all tiles first
            DisplayingObjectiveTiles.ForEach(x => x.IsVisible = false);

            // If the call_objective__v metadata has no on_by_default__v field, every tile is shown
            // and the filtering below is skipped.
            if (_metadataProvider.GetObjectField("on_by_default__v", "call_objective__v") == null)
            {
                filteredList = DisplayingObjectiveTiles.ToList();
                filteredList.ForEach(x =>
                {
                    x.IsVisible = true;
                });
                return;
            }
            else
            {
                // Otherwise the list starts from tiles whose launch action is on by default.
                filteredList = this.AnyOnByDefault(DisplayingObjectiveTiles);
            }

            // always check if we have any COs that are selected and all account tatics category, if so, we will add them to the list
            // because they won't be "on by default" and need to be visible
            var selectedAccountTacticTiles = DisplayingObjectiveTiles.Where(x => (x.Objective != null && x.Objective.HasAssociation) || x.Selected).ToList();

            // Except leaves out tiles already in the list, so no tile is added twice. Tiles
            // outside the final list stay hidden from the reset above.
            var selectedTilesNotInList = selectedAccountTacticTiles.Except(filteredList).ToList();
            filteredList.AddRange(selectedTilesNotInList);

            filteredList.ForEach(x =>
            {
                x.IsVisible = true;
            });

        }

        private List<VMCallObjectiveInCallReport> AnyOnByDefault(IEnumerable<VMCallObjectiveInCallReport> list)
        {
            // Tiles are kept in their collection order, and an empty list results when none is on
            // by default.
            var res = list.Where(x => x.LaunchAction.IsOnByDefault()).ToList();

            return res;
        }

        public int CompareTo(VMCallObjectiveGroup other)
        {
            // string.Compare is culture-sensitive and orders a null name before any other name.
            return string.Compare(this.RecordTypeName, other.RecordTypeName);
        }
    }
}
