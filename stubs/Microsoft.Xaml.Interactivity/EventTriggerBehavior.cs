// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// EventTriggerBehavior, runs its actions when the event EventName (default "Loaded") of SourceObject (default: the
// element it is attached to) is raised, with the event's arguments as the actions' parameter.
using System;
using System.Reflection;
using Microsoft.UI.Xaml;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class EventTriggerBehavior : Trigger
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTriggerBehavior), new PropertyMetadata("Loaded", OnEventNameChanged));

        public static readonly DependencyProperty SourceObjectProperty = DependencyProperty.Register(
            "SourceObject", typeof(object), typeof(EventTriggerBehavior), new PropertyMetadata(null, OnSourceObjectChanged));

        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public object SourceObject
        {
            get => GetValue(SourceObjectProperty);
            set => SetValue(SourceObjectProperty, value);
        }

        protected override void OnAttached()
        {
            SetSource(ReadLocalValue(SourceObjectProperty) != DependencyProperty.UnsetValue ? SourceObject : AssociatedObject);
        }

        protected override void OnDetaching()
        {
            SetSource(null);
        }

        private static void OnEventNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var behavior = (EventTriggerBehavior)dependencyObject;
            if (behavior.AssociatedObject != null)
            {
                var source = behavior._source;
                behavior.SetSource(null);
                behavior.SetSource(source);
            }
        }

        private static void OnSourceObjectChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var behavior = (EventTriggerBehavior)dependencyObject;
            if (behavior.AssociatedObject != null)
            {
                behavior.SetSource(args.NewValue ?? behavior.AssociatedObject);
            }
        }

        private void SetSource(object source)
        {
            if (_source != null && _event != null && _handler != null)
            {
                _event.RemoveEventHandler(_source, _handler);
            }
            _source = source;
            _event = null;
            _handler = null;
            if (source == null || string.IsNullOrEmpty(EventName))
            {
                return;
            }
            _event = source.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance)
                ?? throw new ArgumentException($"{source.GetType().Name} has no public event {EventName}.");
            var onEvent = typeof(EventTriggerBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, onEvent);
            _event.AddEventHandler(source, _handler);
        }

        private void OnEvent(object sender, object eventArgs)
        {
            // This stub passes AssociatedObject as the actions' sender, while the library passes
            // the resolved event source. The two differ when SourceObject is set, and an action
            // that defaults its target to the sender then acts on a different object.
            Interaction.ExecuteActions(AssociatedObject, Actions, eventArgs);
        }
    }
}
