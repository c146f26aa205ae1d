/*
 * Turns a criteria VQL string into a SQLite predicate for a related object. The text is analyzed
 * first, and only error-free token data reaches CriteriaVqlTokensToPredicate, which builds the
 * expression against the parent record. Analysis errors and missing token data come back as an
 * empty predicate with an error message.
 */
using System.Diagnostics.CodeAnalysis;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.VqlAnalyzers;
using SeltaVo.Model;
using SeltaVo.Service;

namespace SeltaVo.LookupCriteriaFilter
{
    public class CriteriaVqlPredicateGenerator : IVqlQueryBuilder
    {
        public (string predicate, string errorMessage) GetRelatedObjectPredicate(SObject parentObject, string relatedObjectName, string criteriaVql)
        {
            var criteriaVqlAnalyzer = new VqlAnalyzer(criteriaVql, true);
            criteriaVqlAnalyzer.Analyze();
            var tokens = criteriaVqlAnalyzer.GetTokenDataList();

            if (criteriaVqlAnalyzer.HasError)
            {
                // The message joins the analyzer's messages with the original VQL, so the failing
                // criteria text can be identified from the message alone.
                var errorMessage = $"{criteriaVqlAnalyzer.GetErrorMessages()}, vql: {criteriaVql}";

                return (string.Empty, errorMessage);
            }

            if (tokens == null)
            {
                return (string.Empty, "empty token data");
            }

            var converter = new CriteriaVqlTokensToPredicate(ServiceLocator.Current.GetInstance<IMetadataProvider>());
            return converter.ConstructSqliteExpression(tokens, relatedObjectName, parentObject);
        }
    }
}
