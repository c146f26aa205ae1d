// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served): IAction,
// what a trigger runs through Interaction.ExecuteActions.
namespace Microsoft.Xaml.Interactivity
{
    public interface IAction
    {
        /// <summary>Runs the action; sender is the object that raised it, parameter its argument.</summary>
        object Execute(object sender, object parameter);
    }
}
