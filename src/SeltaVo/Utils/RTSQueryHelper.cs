/*
 * Builds a parenthesised WHERE fragment that matches a record by its id, and also by its mobile id
 * when the object type has that field and the stored record carries a non-empty one; in every
 * other case it matches the given id alone.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils
{
    public static class RTSQueryHelper
    {
        private static IMetadataProvider MetadataProvider
        {
            get { return CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>(); }
        }

        public static string GetWhereClauseForRTSId(string id, string queryIdFieldName, string sObjectType, string mobileIdFieldName = "mobile_id__v")
        {
            if (!MetadataProvider.DoesFieldExist(sObjectType, mobileIdFieldName))
            {
                return $"( {queryIdFieldName} = '{QuoteLiteral(id)}' )";
            }

            // Fetches the stored record's id and mobile_id__v so both keys can be put in the
            // clause.
            var obj = DataServiceUtils.GetObjectFromId(sObjectType, id, new List<string> { "id", "mobile_id__v" }, null);

            if (obj == null || String.IsNullOrEmpty(obj.mobile_id__v))
            {
                return $"( {queryIdFieldName} = '{QuoteLiteral(id)}' )";
            }

            // For a record with id 'a1' and mobile id 'm1' this yields ( Field = 'a1' or Field =
            // 'm1' ).
            return $"( {queryIdFieldName} = '{QuoteLiteral(obj.id)}' or {queryIdFieldName} = '{QuoteLiteral(obj.mobile_id__v)}' )";
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted literal; null stays null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
