/*
 * Signature for reporting that a user joined or left, with name, id, a host flag held as a string,
 * and audio type.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public delegate void UserJoinEvent(bool bjoin, string username, string userid, string ishost, string audioType);
}
