/*
 * Declares search filter helpers. They infer the expected result type of a field expression,
 * optimize an expression string, and evaluate expressions or fields against SObjects.
 */
using SeltaVo.Model;

namespace SeltaVo.Validation.SearchFilter
{
    public interface ISearchFilterHelpers
    {
        ExpectedResultType GetExpectedType(string sourceObjName, string FieldExpression);
        string OptimizeExpression(string expression);

        object GetExpressionValue(SObject Parent, SObject currentSobj, string FieldExpression, bool IsLoadedLookup, bool extendedLookup = false);

        /// <summary>
        /// IgnoreMemory and noIdOk default to false, and allowTruncateId defaults to true.
        /// </summary>
        object GetObjectValue(bool isOnLayout, SObject sobj, string fieldNameString, bool IgnoreMemory = false, bool allowTruncateId = true, bool noIdOk = false);
    }
}
