/*
 * Builds a query filter that leaves out template rows, but only for a fixed set of object names
 * and only when metadata shows the object has the is_template__v field. NotTemplatePredicate
 * yields the bare condition. AndNotTemplateClause wraps that condition for appending to an
 * existing WHERE clause. Both return an empty string when no filter applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.Metadata
{
    /// <summary>
    /// Exclusion predicate for ordinary plan/action rows that are authorable templates (is_template__v = 'true').
    /// </summary>
    public static class TemplateExclusionQuery
    {
        public const string IsTemplateField = "is_template__v";

        /// <summary>
        /// Matching ignores case, so "Account_Plan__v" counts as guarded.
        /// </summary>
        private static readonly HashSet<string> GuardedObjectNames = new(StringComparer.OrdinalIgnoreCase)
        {
            "account_plan__v",
            "plan_tactic__v",
            "account_tactic__v",
            "action_item__v",
            "call_objective__v",
        };

        /// <summary>
        /// Looked up from the service locator on every access rather than cached.
        /// </summary>
        private static IMetadataProvider MetadataProvider =>
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public static bool IsGuardedObject(string objectName)
        {
            return !string.IsNullOrEmpty(objectName) && GuardedObjectNames.Contains(objectName);
        }

        /// <summary>
        /// Returns "is_template__v IS NULL OR is_template__v != 'true'" when the guarded object exposes the flag;
        /// otherwise empty.
        /// </summary>
        public static string NotTemplatePredicate(string objectName)
        {
            if (!IsGuardedObject(objectName))
            {
                return string.Empty;
            }

            // Case-sensitive lookup. An object without the field gets no filter, so the query
            // never names a field that is absent.
            var fieldDefn = MetadataProvider.GetFieldDefn(objectName, IsTemplateField, true);
            if (fieldDefn == null)
            {
                return string.Empty;
            }

            // The IS NULL branch keeps rows whose flag was never set.
            return $"{IsTemplateField} IS NULL OR {IsTemplateField} != 'true'";
        }

        public static string AndNotTemplateClause(string objectName)
        {
            var predicate = NotTemplatePredicate(objectName);
            // The parentheses stop the OR from mixing with earlier conditions. Example: "x = 1"
            // plus this clause reads "x = 1 AND (is_template__v IS NULL OR is_template__v !=
            // 'true')".
            return string.IsNullOrEmpty(predicate) ? string.Empty : $" AND ({predicate})";
        }
    }
}
