// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served): Trigger,
// a behavior that runs its Actions (the content property) when its condition is met.
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;

namespace Microsoft.Xaml.Interactivity
{
    [ContentProperty(Name = "Actions")]
    public abstract class Trigger : Behavior
    {
        public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register(
            "Actions", typeof(ActionCollection), typeof(Trigger), new PropertyMetadata(null));

        /// <summary>The actions run when the trigger fires; an empty collection is created on first use.</summary>
        public ActionCollection Actions
        {
            get
            {
                var actions = (ActionCollection)GetValue(ActionsProperty);
                if (actions == null)
                {
                    actions = new ActionCollection();
                    SetValue(ActionsProperty, actions);
                }
                return actions;
            }
        }
    }
}
