/*
 * Reduces a call report's call objectives to the ones to show, running four passes in fixed order:
 * recurring, unique group activity, tactic, then prerequisite. The constructor copies the inputs
 * and takes the report, account, call id and call mobile id from the first input, which every
 * later pass relies on. The recurring pass keeps plain objectives and swaps each recurring parent
 * or child for one representative: the latest open child tied to this call, else the latest
 * completed one, else the parent itself, depending on the call state and on whether the record
 * type is createable.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel.RecordType;

namespace SeltaVo.View.Call
{
    public class EnhancedCallObjectiveFilters
    {
        /// <summary>
        /// Full input list; child lookups always search this, not the output of earlier passes.
        /// </summary>
        private List<VMCallObjectiveInCallReport> _inputs;
        private eObjectState _callState;
        private string _mcallId;
        private string _mcallMobileId;
        private MAccount _account;
        private VMCallReport _vmCallReport;
        private readonly List<MCLMPresentation> _allValidCLMPresentationsWithHidden;
        public EnhancedCallObjectiveFilters(IEnumerable<VMCallObjectiveInCallReport> mcos, eObjectState callState)
        {
            // A null sequence becomes an empty list, and the report-level fields then stay null;
            // GetFilteredResult returns early in that case, so those fields are never read.
            _inputs = mcos != null ? mcos.ToList() : new List<VMCallObjectiveInCallReport>();
            _callState = callState;
            if (_inputs.Count > 0)
            {
                _vmCallReport = _inputs[0].CallReport;
                _account = _inputs[0].CallReport.Account;
                _mcallId = _inputs[0].CallReport.Call.id;
                _mcallMobileId = _inputs[0].CallReport.Call.mobile_id__v;
            }           
        }

        public List<VMCallObjectiveInCallReport> GetFilteredResult()
        {
            if (_inputs.Count == 0)
            {
                return _inputs;
            }
            var ret = RecurringFilterMain(_inputs);
            ret = UniqueGroupActivityFilter(ret);
            ret = TacticFilter(ret);
            ret = PrerequisiteFilter(ret);
            return ret;

        }

        private List<VMCallObjectiveInCallReport> RecurringFilterMain(List<VMCallObjectiveInCallReport> data)
        {
            List<VMCallObjectiveInCallReport> toRet = new List<VMCallObjectiveInCallReport>();
            // Loads the call_objective__v record types the user can create, used below to decide
            // whether a recurring parent may be shown.
            VMRecordType vmRecordType = new VMRecordType(new Dictionary<string, object>() { { "SObjName", "call_objective__v" } });
            vmRecordType.InitRecordTypes("call_objective__v", ObjectTypeFilter.CREATEABLE);
            foreach (VMCallObjectiveInCallReport vm in data)
            {
                if (!vm.Objective.IsRecurringChild && !vm.Objective.IsRecurringParent)
                {
                    toRet.Add(vm);
                    continue;
                }

                if (vm.Objective.IsRecurringChild)
                {
                    var rChild = RecurringFilterForRecurringChild(vm);
                    // Several children of the same parent resolve to the same representative;
                    // AddWithNoDuplicate keeps only one copy, and a null result adds nothing.
                    AddWithNoDuplicate(rChild, toRet);
                    continue;
                }

                if (vm.Objective.IsRecurringParent)
                {
                    var rParent = RecurringFilterForRecurringParent(vm, vmRecordType.ObjectTypes);
                    AddWithNoDuplicate(rParent, toRet);
                    continue;
                }
            }
            return toRet;
        }

        private void AddWithNoDuplicate(VMCallObjectiveInCallReport obj, List<VMCallObjectiveInCallReport> toRet)
        {
            if (obj != null && !toRet.Contains(obj))
            {
                toRet.Add(obj);
            }
        }

        private VMCallObjectiveInCallReport RecurringFilterForRecurringChild(VMCallObjectiveInCallReport vm)
        {
            // Children are only resolved while the call is being added or edited as draft; in any
            // other state a recurring child is dropped.
            if (_callState == eObjectState.ADD || _callState == eObjectState.EDIT_DRAFT)
            {
                // For a child, the lookup key is its parent's id and its own record type, so
                // siblings of the same parent all map to one entry.
                var lastWorkingChild = GetLastWorkingChild(vm.Objective.parent_objective__v, vm.Objective.object_type__v);
                if(lastWorkingChild != null)
                {
                    return lastWorkingChild;
                } else
                {
                    return GetLastCompletedChild(vm.Objective.parent_objective__v, vm.Objective.object_type__v);
                }
            }
            return null; 

        }

        private VMCallObjectiveInCallReport RecurringFilterForRecurringParent(VMCallObjectiveInCallReport vm, IList<MObjectType> createableRecordTypes)
        {
            // In VIMAC state the parent itself is shown, never a child. With no createable record
            // types known it is kept as is; otherwise it is kept only when its record type is
            // createable.
            if (_callState == eObjectState.VIMAC)
            {                              
                if (createableRecordTypes == null || createableRecordTypes.Count == 0)
                {
                    return vm;
                }
                var recurringParent = (createableRecordTypes.Any(x => x.id == vm.Objective.object_type__v) ? vm : null);
                if(recurringParent != null)
                {
                    MCallObjective recurringParentObjective = recurringParent.Objective;
                    string contractRecordId = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectTypeIdByApi("contract__v", "call_objective__v", ObjectTypeFilter.ALL);
                    // A contract-type recurring parent whose agreement status is in
                    // MContract.LockedStatus is hidden.
                    if (recurringParentObjective.object_type__v.Equals(contractRecordId) && recurringParentObjective.IsRecurringParent
                    && recurringParent.Agreement != null
                    && MContract.LockedStatus.Contains(recurringParent.Agreement.contract_status__v))
                    {
                        return null;
                    }
                }               
                return recurringParent;
            }
            // Outside VIMAC, an open child tied to this call takes priority over the parent in
            // every state.
            var lastWorkingChild = GetLastWorkingChild(vm.Objective.id, vm.Objective.object_type__v);
            if (lastWorkingChild != null)
            {
                return lastWorkingChild;
            }
            else if (_callState == eObjectState.MASTER)
            {
                // In MASTER state with no open child the parent is shown, subject to the same
                // createability check.
                if (createableRecordTypes == null || createableRecordTypes.Count == 0)
                {
                    return vm;
                }
                var recurringParent = (createableRecordTypes.Any(x => x.id == vm.Objective.object_type__v) ? vm : null);
                if (recurringParent != null)
                {
                    MCallObjective recurringParentObjective = recurringParent.Objective;
                    string contractRecordId = ServiceLocator.Current.GetInstance<IMetadataProvider>().GetObjectTypeIdByApi("contract__v", "call_objective__v", ObjectTypeFilter.ALL);
                    if (recurringParentObjective.object_type__v.Equals(contractRecordId))
                    {
                        // Unlike VIMAC, a locked contract parent is hidden only when it has no
                        // completed child for this call; with one, the parent itself is returned,
                        // not the child.
                        var hasCompletedChild = GetLastCompletedChild(vm.Objective.id, vm.Objective.object_type__v);
                        if (recurringParentObjective.IsRecurringParent && recurringParent.Agreement != null && MContract.LockedStatus.Contains(recurringParent.Agreement.contract_status__v) && hasCompletedChild == null)
                        {
                            return null;
                        }
                    }
                }
                return recurringParent;
            }
            // In other states the latest completed child is returned, or null, which drops the
            // parent.
            return GetLastCompletedChild(vm.Objective.id, vm.Objective.object_type__v);
        }

        private List<VMCallObjectiveInCallReport> UniqueGroupActivityFilter(List<VMCallObjectiveInCallReport> data)
        {
            // Only reports flagged as unique group activities remove objectives whose presentation
            // and record type are CLM.
            if (!_vmCallReport.IsGroupUnique)
            {
                return data;
            }

            return data.Where(x => !x.IsPresentationIdAndRecordTypeCLM).ToList();
        }

        private bool IsPresentationWithValidCLMRecordType(VMCallObjectiveInCallReport input)
        {
            if (input == null || input.Objective == null)
            {
                return false;
            }

            return CallObjectiveUtils.IsCallObjectiveRecordTypeCLM(input.Objective);
        }

        private List<VMCallObjectiveInCallReport> TacticFilter(List<VMCallObjectiveInCallReport> data)
        {
            return data;
        }

        private List<VMCallObjectiveInCallReport> PrerequisiteFilter(List<VMCallObjectiveInCallReport> input)
        {
            // Objectives with an incomplete prerequisite are removed.
            return input.Where(data => !data.CallObjectiveHasIncompletePrerequisite).ToList();
        }

        private VMCallObjectiveInCallReport GetLastWorkingChild(string parentId, string recordtypeId)
        {
            // Without a call id no child can be tied to this call, so none is returned.
            if(string.IsNullOrEmpty(_mcallId))
            {
                return null;
            }
            // A child must match the parent id and record type, belong to this call by server id
            // or by mobile id (when present), be open and have a date__v; ones without a date are
            // ignored.
            var res = _inputs.Where(x => x.Objective != null
            && x.Objective.parent_objective__v == parentId
            && x.Objective.object_type__v == recordtypeId
            && (x.Objective.call2__v == _mcallId || (!string.IsNullOrEmpty(_mcallMobileId) && x.Objective.call2__v == _mcallMobileId))
            && !x.Objective.completed_flag__v
            && x.Objective.date__v.HasValue).OrderByDescending(y => y.Objective.date__v.Value).ToList();

            // Sorting by date descending makes res[0] the most recent; of two matches, the one
            // with the later date__v wins, and ties keep input order.
            if (res.Count == 0)
            {
                return null;
            }
            return res[0];

        }

        private VMCallObjectiveInCallReport GetLastCompletedChild(string parentId, string recordtypeId)
        {
            if (string.IsNullOrEmpty(_mcallId))
            {
                return null;
            }
            // Same matching as GetLastWorkingChild except that only completed children qualify.
            var res = _inputs.Where(x => x.Objective != null
            && x.Objective.parent_objective__v == parentId
            && x.Objective.object_type__v == recordtypeId
            && (x.Objective.call2__v == _mcallId || (!string.IsNullOrEmpty(_mcallMobileId) && x.Objective.call2__v == _mcallMobileId))
            && x.Objective.completed_flag__v 
            && x.Objective.date__v.HasValue).OrderByDescending(y => y.Objective.date__v.Value).ToList();
            if (res.Count == 0)
            {
                return null;
            }
            return res[0];

        }
    }
}
