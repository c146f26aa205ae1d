/*
 * Commands a custom app action can carry, from create and edit through presenting the next
 * message.
 */
namespace Tortenex.CrmDesktop.Common.Features
{
    public enum CustomAppActionCommand
    {
        Create,
        Edit,
        View,
        Start,
        LaunchLoader,
        PreClickContentItem,
        PresentNextMessage
    }
}
