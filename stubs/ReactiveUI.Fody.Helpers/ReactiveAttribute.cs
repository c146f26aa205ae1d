// Stands in for the package ReactiveUI.Fody (its helpers assembly, ReactiveUI.Fody.Helpers): the [Reactive]
// attribute. The attribute itself only marks a property; the weaver in stubs/ReactiveUI.Fody rewrites the setter
// of each marked auto-property on an IReactiveObject (ReactiveObject) so that it raises PropertyChanging and
// PropertyChanged when the value changes, as this.RaiseAndSetIfChanged does.
namespace ReactiveUI.Fody.Helpers;

/// <summary>Marks an auto-property whose setter is woven to raise the ReactiveUI change notifications.</summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class ReactiveAttribute : Attribute
{
}
