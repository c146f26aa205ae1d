/*
 * Holds the parts of one related-object query: object or relationship name, where clause and
 * select fields. These parts become either a parenthesised sub-query string or a configured
 * IDataService whose where clause has placeholder text replaced. FindByObjectName picks one entry
 * out of a list by exact object name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.ViewModel
{
    public class SoqlElements
    {
        public string ObjectName { get; set; } = "";
        public string RelationName { get; set; } = "";
        public string WhereClause { get; set; } = "";
        public string ExtraCriteria { get; set; } = "";
        public HashSet<string> SelectFields { get; set; } = new HashSet<string>();

        public SoqlElements() { }

        public SoqlElements(string objectName, string relationName, string whereClause, HashSet<string> selectFields)
        {
            this.ObjectName = objectName;
            this.RelationName = relationName;
            // Unlike the property defaults, this constructor stores null for an empty where clause
            // or an empty field set, and leaves ExtraCriteria as "".
            this.WhereClause = string.IsNullOrEmpty(whereClause) ? null : whereClause;
            this.SelectFields = (selectFields == null || selectFields.Count == 0) ? null : selectFields;
        }

        public string GetSubQueryString()
        {
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.Append("(Select ");
            sqlBuilder.Append(AccountUtility.ConvertListToInList(SelectFields));
            sqlBuilder.Append(" From ");
            // A relationship name takes precedence over the object name after From. For example,
            // fields id and name with relationship r and where clause w give "(Select <fields>
            // From r Where w)".
            sqlBuilder.Append(!string.IsNullOrEmpty(RelationName) ? RelationName : ObjectName);
            if (!string.IsNullOrEmpty(WhereClause))
            {
                sqlBuilder.Append(" Where ");
                sqlBuilder.Append(WhereClause);
            }
            sqlBuilder.Append(")");

            return sqlBuilder.ToString();
        }

        public static SoqlElements FindByObjectName(List<SoqlElements> list, string objName)
        {
            SoqlElements ele = null;
            // Returns the first exact match or null. An item with a null ObjectName that is
            // examined before a match makes Equals throw.
            foreach (var item in list)
            {
                if (item.ObjectName.Equals(objName))
                {
                    ele = item;
                    break;
                }
            }
            return ele;
        }

        public IDataService GetDataService(List<KeyValuePair<string, string>> listReplace)
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ObjectName;
            dataService.SelectFields = SelectFields;
            string whereClause = WhereClause;
            if (!string.IsNullOrEmpty(whereClause))
            {
                // Pairs are applied in list order, each to the result of the previous one, so a
                // later key can match text that an earlier value inserted. The list is only read
                // when the where clause is non-empty.
                foreach (var pair in listReplace)
                {
                    whereClause = whereClause.Replace(pair.Key, pair.Value);
                }
            }
            dataService.WhereClause = whereClause;
            return dataService;
        }

    }
}
