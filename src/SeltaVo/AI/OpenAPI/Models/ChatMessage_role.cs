/*
 * Chat message roles as the service writes them: upper-case strings that match the four
 * AiChatMessageRole members by name but not by casing.
 */
using System.Runtime.Serialization;
namespace SeltaVo.AI.OpenAPI.Models
{
    [global::System.CodeDom.Compiler.GeneratedCode("Kiota", "1.0.0")]
    internal enum ChatMessage_role
    {
        [EnumMember(Value = "USER")]
        USER,
        [EnumMember(Value = "ASSISTANT")]
        ASSISTANT,
        [EnumMember(Value = "SYSTEM")]
        SYSTEM,
        [EnumMember(Value = "TOOL")]
        TOOL,
    }
}
