/*
 * Enums for chat message roles, an agent tool name and ClmDocType kinds.
 */
namespace SeltaVo.AI;

public enum AiChatMessageRole
{
    User,
    Assistant,
    System,
    Tool
}

public enum AiToolName
{
    get_available_content
}

internal enum ClmDocType
{
    CLM_CONTENT,
    CLM_DOC_CONTENT
}
