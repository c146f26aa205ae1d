using SeltaVo.Model;

namespace SeltaVo.Service
{
    /// <summary>
    /// Query builder for VQL statement
    /// </summary>
    public interface IVqlQueryBuilder
    {
        /// <summary>
        /// Get the Predicate object for the Related Object
        /// </summary>
        /// <param name="parentObject">The current object</param>
        /// <param name="relatedObjectName">The related object name</param>
        /// <param name="criteriaVql">The Criteria VQL</param>
        /// <returns>Where clause predicate</returns>
        (string predicate, string errorMessage) GetRelatedObjectPredicate(SObject parentObject, string relatedObjectName, string criteriaVql);
    }
}
