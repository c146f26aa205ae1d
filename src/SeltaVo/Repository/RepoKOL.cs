/*
 * Returns the ids of publications, clinical trials or medical events linked to an account by
 * running raw SQL on a pooled local connection. Object names other than these three, or an empty
 * account id, return null. When the query fails, the error is logged and the ids read so far are
 * returned.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Service;

namespace SeltaVo.Repository
{
    public class RepoKOL
    {
        public static List<string> GetSObjectIdsByAssociatedId(string SObjectName, string associatedId)
        {
            if(!"publication__v".Equals(SObjectName) && !"clinical_trial__v".Equals(SObjectName) && !"event_attendee__v".Equals(SObjectName))
            {
                return null;
            }

            if(string.IsNullOrEmpty(associatedId))
            {
                return null;
            }

            // Doubling single quotes keeps the account id inside the SQL string literal.
            string escapedId = associatedId.Replace("'", "''");

            List<string> ids = null;
            string sql = string.Empty;
            if("publication__v".Equals(SObjectName))
            {
                sql = string.Format("select distinct publication_id__v from stakeholder_publication__v where account_id__v = '{0}'", escapedId);
            }
            else if("clinical_trial__v".Equals(SObjectName))
            {
                sql = string.Format("select distinct clinical_trial__v from stakeholder_clinical_trial__v where account_id__v = '{0}'", escapedId);
            }
            else if("event_attendee__v".Equals(SObjectName))
            {
                // event_attendee__v maps to medical_event__v ids matched on account__v; unlike the
                // other two queries, this one has no distinct.
                sql = string.Format("select id from medical_event__v where account__v = '{0}'", escapedId);
            }

            var dbConn = Database.DbFunc.NewPooledConn;
            // The connection lock is held while the command runs and the reader is consumed.
            using (dbConn.Lock())
            {
                var cmd = dbConn.CreateCommand();
                cmd.CommandText = sql;
                try
                {
                    // The list is created before the reader opens, so an immediate failure returns
                    // an empty list rather than null.
                    ids = new List<string>();
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string id = rdr.ValString(0);
                            // Null or empty column values are skipped.
                            if (!string.IsNullOrEmpty(id))
                            {
                                ids.Add(id);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Critical("GetSObjectIdsByAssociatedId method, RepoKOL", e.Message);
                }
            }
            return ids;
        }
    }
}
