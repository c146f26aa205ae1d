/*
 * Builds the user lookup for a fulfillment response's assignee field. When the base lookup set no
 * criteria filter, it goes from the response to its fulfillment and then to the medical inquiry.
 * It then uses the inquiry's "assign_to_user__v" lookup criteria, plus a guard against
 * self-referencing, as the filter.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.LookupCriteriaFilter;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.ViewModel.GenericVM.Lookup;
using SeltaVo.ViewModel.Interfaces;

namespace SeltaVo.ViewModel.MedicalInqFF
{
    public class VMMedicalInqFFAssignedUserLookup : VMLookup
    {
        public VMMedicalInqFFAssignedUserLookup(string SObjectName, SObject ParentSobj, string FieldName, string controllingFieldPredicate)
            : base(SObjectName, ParentSobj, FieldName, controllingFieldPredicate)
        {

            // Runs only when the base constructor left no criteria predicate, so an existing
            // filter is never replaced.
            if (this.CriteriaFilterPredicate.IsNothing())
            {
                MMIFulfillmentResponse parent = ParentSobj as MMIFulfillmentResponse;
                if (parent != null && parent.medical_inquiry_fulfillment__v.IsSomething())
                {
                    SObject grandparent = null;
                    SObject greatGrandParent;
                    // The cached fulfillment reference may be missing or may lack
                    // medical_inquiry__v. In either case the fulfillment is fetched by id with
                    // only the id and medical_inquiry__v fields.
                    parent.References.TryGetValue("medical_inquiry_fulfillment__vr", out greatGrandParent);
                    if (greatGrandParent == null || greatGrandParent is MMedicalInquiryFulfillment &&
                        (greatGrandParent as MMedicalInquiryFulfillment).medical_inquiry__v == null)
                    {
                        greatGrandParent = DataServiceUtils.GetObjectFromId("medical_inquiry_fulfillment__v",
                            parent.medical_inquiry_fulfillment__v,
                            new List<string> { "id", "medical_inquiry__v" });
                    }
                    var tmpMIF = greatGrandParent as MMedicalInquiryFulfillment;
                    if (tmpMIF != null && tmpMIF.medical_inquiry__v.IsSomething())
                    {
                        grandparent = DataServiceUtils.GetObjectFromId("medical_inquiry__v", tmpMIF.medical_inquiry__v);
                    }
                    // If the fulfillment or the inquiry cannot be found, the predicate is left as
                    // the base constructor set it.
                    if (grandparent != null)
                    {
                        var criteria = new LookupCriteriaFilter.LookupCriteriaFilter(grandparent,
                            "assign_to_user__v", SObjectName, true);
                        string filterPredicate = criteria.GetCriteriaPredicate(); 
                        this.CriteriaFilterPredicate = AddPreventSelfReferencingPredicateIfNeeded(filterPredicate, grandparent, "assign_to_user__v", SObjectName);
                    }
                }
            }
         }
    }
}
