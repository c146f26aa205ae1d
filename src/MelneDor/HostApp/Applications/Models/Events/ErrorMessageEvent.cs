/*
 * Prism event carrying an ErrorMessageEventModel to show or hide errors.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class ErrorMessageEvent : PubSubEvent<ErrorMessageEventModel>
    {
    }
}
