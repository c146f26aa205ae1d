using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    /// <summary>
    /// Ratings a rule evaluation can carry, read from lower-case wire strings.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum RuleEvaluation_rating
    {
        [EnumMember(Value = "strong")]
        Strong,
        /// <summary>
        /// The wire string contains a space, so only the EnumMember value, not the member name,
        /// matches it.
        /// </summary>
        [EnumMember(Value = "needs improvement")]
        NeedsImprovement,
        [EnumMember(Value = "missing")]
        Missing,
    }
}
