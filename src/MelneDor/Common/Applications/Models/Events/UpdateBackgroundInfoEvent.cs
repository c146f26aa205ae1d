/*
 * Prism event that carries an updating flag and a message for background progress.
 */
using Prism.Events;
namespace MelneDor.Common.Applications.Models.Events
{
    public class UpdateBackgroundInfoEvent : PubSubEvent<UpdateProgressStatus>
    {
    }
}
