/*
 * Reads documented-interest records through a data service, either by a set of ids or by account
 * and call date. The account lookup matches the account's id and, when present, its mobile id.
 * When a call date string is produced, it keeps only records with an empty expiration date or one
 * on or after that date. For records whose id equals their mobile id, a missing expiration date is
 * filled from the calculated expiration. Such records are skipped when that calculated date is
 * before the call date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Localization;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public static class RepoDocumentedInterests
    {
        /// <summary>
        /// Field set used by the id lookup and by the account lookup that takes no field set.
        /// </summary>
        private static readonly HashSet<string> _defaultSelectFields = new HashSet<string>
        {
            DOCUMENTED_INTEREST__API_NAME.id,
            DOCUMENTED_INTEREST__API_NAME.mobile_id__v,
            DOCUMENTED_INTEREST__API_NAME.calculated_expiration__v,
            DOCUMENTED_INTEREST__API_NAME.documented_interest_text__v,
            DOCUMENTED_INTEREST__API_NAME.scientific_interest__v,
            DOCUMENTED_INTEREST__API_NAME.expiration_date__v,
            DOCUMENTED_INTEREST__API_NAME.account__v,
            DOCUMENTED_INTEREST__API_NAME.documented_interest_status__v
        };

        public static List<MDocumentedInterest> GetDocumentedInterests(ISet<string> documentedInterestIds)
        {
            // An empty id set returns an empty list without running a query.
            if (documentedInterestIds.Count == 0)
            {
                return new List<MDocumentedInterest>();
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = DOCUMENTED_INTEREST__API_NAME.OBJECT_NAME;
            ds.SelectFields = _defaultSelectFields;

            ds.WhereClause = $"{DOCUMENTED_INTEREST__API_NAME.id} in {documentedInterestIds.ToCommaSeperated(false)}";
            ds.Execute(true);

            // OfType drops any result that is not an MDocumentedInterest.
            return ds.GetSObjects().OfType<MDocumentedInterest>().ToList();
        }

        public static List<MDocumentedInterest> GetDocumentedInterests(MAccount account, DateTime? callDate)
        {
            return GetDocumentedInterests(_defaultSelectFields, account, callDate);
        }

        public static List<MDocumentedInterest> GetDocumentedInterests(HashSet<string> selectedFields,
            MAccount account, DateTime? callDate)
        {
            var list = new List<MDocumentedInterest>();
            // An empty field set or a null account returns an empty list without running a query.
            if (selectedFields.Count == 0 || account == null)
            {
                return list;
            }

            var ds = DataServiceFactory.GetInstance();
            ds.ObjectName = DOCUMENTED_INTEREST__API_NAME.OBJECT_NAME;
            ds.SelectFields = selectedFields;

            // Quotes are doubled for use inside the literal, and a null account id becomes ''.
            var accountId = account.id?.Replace("'", "''");
            ds.WhereClause =
                $"{DOCUMENTED_INTEREST__API_NAME.account__v} ='{accountId}'";

            if (!string.IsNullOrEmpty(account.mobile_id__v))
            {
                // Parentheses group the two account alternatives, so the date condition appended
                // with AND applies to both.
                ds.WhereClause =
                    $"({DOCUMENTED_INTEREST__API_NAME.account__v} ='{accountId}' OR {DOCUMENTED_INTEREST__API_NAME.account__v} ='{account.mobile_id__v.Replace("'", "''")}')";
            }

            var callDateString = LocalizationUtils.DateToString(callDate);
            // When DateToString yields null or empty, no expiration filter is added and every
            // record for the account is returned.
            if (!string.IsNullOrEmpty(callDateString))
            {
                ds.WhereClause +=
                    $" AND ({DOCUMENTED_INTEREST__API_NAME.expiration_date__v} is null OR {DOCUMENTED_INTEREST__API_NAME.expiration_date__v} = '' OR {DOCUMENTED_INTEREST__API_NAME.expiration_date__v} >= '{callDateString}')";
            }

            ds.Execute(true);
            foreach (var mObj in ds.GetSObjects())
            {
                var di = mObj as MDocumentedInterest;

                if (di != null)
                {
                    //BCR - 889: If the documented interest has an expiration date set then use it if not then use the calculated expiration date if it is set
                    if (di.id?.Equals(di.mobile_id__v) ?? false)
                    {
                        if (di.expiration_date__v == null && di.calculated_expiration_date__v != null)
                        {
                            // If the calculated expiration is one day before callDate, the record
                            // is skipped; if it equals callDate, the record is kept and its
                            // expiration is filled.
                            if (callDate != null && di.calculated_expiration_date__v < callDate)
                            {
                                continue;
                            }

                            // The expiration date is set on the returned object itself, so callers
                            // see the calculated date as its expiration.
                            di.expiration_date__v = di.calculated_expiration_date__v;
                        }
                    }

                    list.Add(di);
                }
            }

            return list;
        }
    }
}
