/*
 * Prism events for labels: one is published when the add-labels dialog closes and tells whether a
 * save happened and in which mode, and the other carries a string for a newly created label.
 */
using Prism.Events;
using MelneDor.Common.Storage;

namespace MelneDor.Common.Applications.Models.Events
{
    //Fires when the Add Labels modal is closed.
    public class AddLabelsCompletedEventParams
    {
        public bool SaveOccurred { get; set; }
        public SaveMode SaveMode { get; set; }
    }

    public class AddLabelsCompletedEvent : PubSubEvent<AddLabelsCompletedEventParams>
    {
    }

    public class LabelCreatedEvent : PubSubEvent<string>
    {
    }
}
