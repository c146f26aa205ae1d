/*
 * A lookup filter bound to a parent record and field, yielding a criteria predicate string and
 * collecting error messages.
 */
using SeltaVo.Model;
using System.Collections.Generic;

namespace SeltaVo.LookupCriteriaFilter
{
    public interface ILookupCriteriaFilter
    {
        SObject ParentSObject { get; }
        string FieldName { get; }
        string ReferencingTable { get; }
        string GetCriteriaPredicate();
        bool IsExcludedParentObject(string sObjectName);
        List<string> GetErrorMessages();
        bool HasError { get; }
    }
}
