/*
 * Prism event carrying a SpinnerEventModel to show or hide a spinner.
 */
using Prism.Events;

namespace MelneDor.HostApp.Applications.Models.Events
{
    public class SpinnerEvent : PubSubEvent<SpinnerEventModel>
    {
    }
}
