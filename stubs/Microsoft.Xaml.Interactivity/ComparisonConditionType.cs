// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// ComparisonConditionType, how DataTriggerBehavior compares its Binding with its Value.
namespace Microsoft.Xaml.Interactivity
{
    public enum ComparisonConditionType
    {
        Equal = 0,
        NotEqual = 1,
        LessThan = 2,
        LessThanOrEqual = 3,
        GreaterThan = 4,
        GreaterThanOrEqual = 5,
    }
}
