/*
 * Reads scientific interest records through the data service, either one by id or all of them,
 * using a shared default field set when the caller gives none. The id lookup returns null, and the
 * list lookup an empty list, without querying when the field set is empty; the id lookup does the
 * same for an empty id.
 */
using Prism.Events;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public static class RepoScientificInterests
    {
        /// <summary>
        /// This one set is passed directly as SelectFields on every default call.
        /// </summary>
        private static readonly HashSet<string> _defaultSelectFields = new HashSet<string>()
        {
            "id",
            "name__v",
            "object_type__v",
            "product__v",
            "detail_group__v",
            "di_expiration_duration__v",
            "active__v",
            "interest_category__v"
        };

        public static MScientificInterest GetScientificInterest(string id)
        {
            return GetScientificInterest(_defaultSelectFields, id);
        }

        public static MScientificInterest GetScientificInterest(HashSet<string> selectedFields, string id)
        {
            // A null or empty id, or an empty field set, returns null without a query.
            if (string.IsNullOrEmpty(id) || !selectedFields.Any())
            {
                return null;
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "scientific_interest__v";
            ds.SelectFields = selectedFields;
            // Single quotes are doubled so the id stays inside the quoted literal; a'b becomes
            // 'a''b'.
            ds.WhereClause = "id ='" + id.Replace("'", "''") + "'";
            ds.Execute(true);
            // The first result that is an MScientificInterest is returned and any other results
            // are ignored.
            foreach (var sObj in ds.GetSObjects())
            {
                if (sObj is MScientificInterest scientificInterest)
                {
                    return scientificInterest;
                }
            }

            return null;
        }

        public static List<MScientificInterest> GetScientificInterests()
        {
            return GetScientificInterests(_defaultSelectFields);
        }

        public static List<MScientificInterest> GetScientificInterests(HashSet<string> selectedFields)
        {
            var ls = new List<MScientificInterest>();

            if (!selectedFields.Any())
            {
                return ls;
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = "scientific_interest__v";
            ds.SelectFields = selectedFields;

            // No where clause is set here, so the query is not filtered by id or by deletion
            // state.
            ds.Execute(true);
            foreach (var sObj in ds.GetSObjects())
            {
                if (sObj is MScientificInterest scientificInterest)
                {
                    ls.Add(scientificInterest);
                }
            }

            return ls;
        }
    }
}
