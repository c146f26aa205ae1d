/*
 * Supports detailing a call from multichannel activity lines. One method collects the products
 * flagged as requiring discussion from the lines' key messages. The other builds a new call report
 * view model in mass-detail mode that carries that product set and takes account, call, model and
 * address from a group parent call. Selected attending accounts that match the parent's attendees
 * are cloned onto the new call, and each clone's attendee call is initialized from the parent's
 * matching attendee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.ViewModel;
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.Call;
using SeltaVo.View;

namespace SeltaVo
{
    public static class RecordDetailsUtil
    {
        /// <summary>
        /// Returns a set, never null, so a null collection gives an empty set; a product flagged on
        /// several lines is kept once under MProduct's equality, e.g. lines whose key messages hold
        /// A(yes__v), B and A(yes__v) give {A}.
        /// </summary>
        public static HashSet<MProduct> GetRequireDiscussionProductsFromMCALs(ObservableCollection<VMMultichannelActivityLine> vmMCALs)
        {
            HashSet<MProduct> requireDiscussionProducts = new HashSet<MProduct>();
            if (vmMCALs == null)
            {
                return requireDiscussionProducts;
            }
            foreach (var vmMCAL in vmMCALs)
            {
                // Lines with no key message, or whose key message has no user products, add
                // nothing.
                if (vmMCAL.KeyMessage != null && vmMCAL.KeyMessage.UserProducts.Count > 0)
                {
                    // Only the exact string "yes__v" counts; the comparison is case-sensitive.
                    var questionedProducts = vmMCAL.KeyMessage.UserProducts.Where(x => x.require_discussion__v == "yes__v").ToList();
                    if (questionedProducts.Count > 0)
                    {
                        requireDiscussionProducts.UnionWith(questionedProducts);
                    }
                }
            }
            return requireDiscussionProducts;
        }

        /// <summary>
        /// The new call is built through the view model builder in the Saved state, reusing the
        /// parent's record type; the flow parameters carry the parent's account id and a navigation
        /// state pointing back to the parent on VerticalSectionPage.
        /// </summary>
        public static VMCallReport CreateRecordDetailsCall(VMCallReport groupUniqueParent, HashSet<MProduct> requireDiscussionProducts, IList<VMCallEntity> selected)
        {
            //logically, this is very similar to "CallEntityGroupUniqueDetailCreateCommand:ExecuteRealAsync()", primarily in was code was copied.  might be able to combine common code to reduce duplication.

            //prepare flow params
            Dictionary<string, Object> flowParams = new Dictionary<string, Object>();
            //pass in additional non-field information to AsyncCallCreateEntryFlow
            //key="account__v", value = Account id
            flowParams.Add("account__v", groupUniqueParent.Call.account__v);
            //key="NavigationState", value= 
            TortenexNavigationState navState = new TortenexNavigationState(groupUniqueParent, typeof(VerticalSectionPage), true);
            flowParams.Add("NavigationState", navState);

            var _vmb = CommonServiceLocator.ServiceLocator.Current.GetInstance<IViewModelBuilder>();
            VMCallReport createdCall = _vmb.CreateInstance(null, "call2__v", groupUniqueParent.RecordTypeId, eObjectState.Saved, flowParams) as VMCallReport;

            createdCall.Account = groupUniqueParent.Account;
            createdCall.Call = groupUniqueParent.Call;
            createdCall.Model = groupUniqueParent.Model;
            createdCall.CallAddress = groupUniqueParent.CallAddress;
            createdCall.HasGroupUniqueDetail = groupUniqueParent.HasGroupUniqueDetail;
            // ParentVM links the new call back to the group parent it was built from.
            createdCall.ParentVM = groupUniqueParent;

            // IsCallLaunchedFromCLM is always set true here, while IsCallCreatedFromCLM is copied
            // from the parent.
            createdCall.IsMassDetailMode = true;
            createdCall.RequireDiscussionProductsFromCLM = requireDiscussionProducts;
            createdCall.IsCallLaunchedFromCLM = true; // MCCP - Orchestration
            createdCall.IsCallCreatedFromCLM = groupUniqueParent.IsCallCreatedFromCLM;
            if (selected != null)
            {
                foreach (var item in selected)
                {
                    // Matches by entity id against the parent's attendees; FirstOrDefault takes
                    // the first match, or null when the selected item is not one of them.
                    VMCallEntity x = groupUniqueParent.Attendees.Where(x => x.Entity.id == item.Entity.id).FirstOrDefault();
                    // Only attending account entries with a parent match are cloned; every other
                    // selected item is skipped.
                    if (item.Attending && item.IsAccount && x != null)
                    {
                        // Account with same address is Attending.
                        //   note: there should never be more than 1 parent VMCallEntity.
                        VMCallEntity clone = new VMCallEntity(createdCall, x.Entity);
                        clone.Attending = true;
                        // When the parent attendee already has an attendee call, its Call record
                        // is passed so the clone starts from that record.
                        if (x.AttendeeCall != null)
                        {
                            clone.InitAttendeeCall(x.AttendeeCall.Call);
                        }
                        else
                        {
                        	//If this clone doesn't have an attendee call, it has not been cascaded yet, do so now.
                            clone.InitAttendeeCall(null);
                        }

                        // Clones are appended in the order of the selection.
                        createdCall.Attendees.Add(clone);
                    }
                }
            }

            return createdCall;
        }


    }
}
