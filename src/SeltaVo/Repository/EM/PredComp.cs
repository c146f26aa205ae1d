/*
 * Predicate comparison operators: equality, inequality and membership in a set.
 */
namespace SeltaVo.Repository.EM
{
    public enum PredComp
    {
        Equals,
        NotEquals,
        In
    }
}
