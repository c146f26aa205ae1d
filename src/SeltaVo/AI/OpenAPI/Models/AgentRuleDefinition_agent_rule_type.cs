/*
 * Agent rule kinds; the wire strings keep a lower-case, double-underscore form, while the member
 * names differ in casing.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum AgentRuleDefinition_agent_rule_type
    {
        [EnumMember(Value = "media_agent_action__v")]
        Media_agent_action__v,
        [EnumMember(Value = "UNKNOWN")]
        UNKNOWN,
    }
}
