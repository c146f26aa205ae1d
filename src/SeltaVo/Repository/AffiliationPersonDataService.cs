/*
 * Recognises affiliation person keys and carries a data service that builds no children.
 * IsAffiliationPersonType is a static key test. BuildChildWhereClause turns person ids into an
 * "in" filter on ReferenceField, using the metadata provider taken from the service locator when
 * the instance is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public class AffiliationPersonDataService : DataService
    {
        private const string person_pr = "Affiliation_vod__pr";
        private const string person_pr1 = "Affiliation_vod1__pr";

        /// <summary>
        /// This is a substring test, so any key that contains either relation name counts. A null
        /// or empty key gives false.
        /// </summary>
        public static bool IsAffiliationPersonType(string key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                if (key.Contains(person_pr) || key.Contains(person_pr1))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The empty override adds nothing to the dictionary for this key, so no child records are
        /// built here.
        /// </summary>
        public override void BuildSObjectsChildren(IDictionary<string, SObject> sobjectsDict, string key)
        {
        }

        /// <summary>
        /// The filter goes in Item1 and null in Item2. Both items are empty when the object has no
        /// describe result, ReferenceField is null, or no ids are given.
        /// </summary>
        private Tuple<string, string> BuildChildWhereClause(IEnumerable<string> personIds)
        {
            if (_metadataProvider.GetDescribeObjectResult(ObjectName) == null)
                return new Tuple<string, string>(string.Empty, string.Empty);

            if (ReferenceField == null || personIds == null || !personIds.Any())
                return new Tuple<string, string>(string.Empty, string.Empty);

            var commaSeparatedIds = StringUtils.ToCommaSeperated(personIds);
            var wc = new StringBuilder();
            wc.Append(ReferenceField).Append(" in ").Append(commaSeparatedIds);
            return new Tuple<string, string>(wc.ToString(), null);
        }
        readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    }
}
