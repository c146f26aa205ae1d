using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reflection;
using Microsoft.UI.Xaml;
using ReactiveUI;
using Splat;


namespace MelneDor.HostApp.Utils;

/// <summary>
/// A <see cref="ICreatesObservableForProperty"/> implementation to support
/// WinUI controls in ReactiveUI, currently a copy of WhenAnyDependencyPropertyChanged mechanism in ReactiveUI.WPF
/// However with a small part modified when match the UI control.
/// Can be replaced in the future. Query the issue. <see cref="https://github.com/dotnet/reactive/issues/1109"/>
/// </summary>
/// <seealso cref="ReactiveUI.ICreatesObservableForProperty" />
/// <seealso cref="Splat.IEnableLogger" />
/// <inheritdoc cref="ICreatesObservableForProperty" />
public class CustomPropertyResolver : ICreatesObservableForProperty, IEnableLogger
{
    /// <inheritdoc/>
    public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
    {
        // Only WinUI FrameworkElement types are handled; affinity 0 lets other ReactiveUI
        // resolvers take the property.
        if (!typeof(FrameworkElement).IsAssignableFrom(type)) return 0;

        // Search for a declared non-public field with the property's name by reflection
        var fi = type.GetTypeInfo().GetFields(System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .FirstOrDefault(x => x.Name == propertyName);
        // DeclaredOnly limits the search to fields declared on the exact type, so fields inherited
        // from a base class do not match, and the name must match exactly.
        if (fi == null) return 0;

        // A nonzero affinity is returned only when such a field exists, so this resolver is picked
        // just for those properties.
        return 2;
    }

    /// <inheritdoc/>
    public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
    {
        // Emits one change with a null value on the main-thread scheduler, then never completes,
        // so subscribers get a single initial notification and no later ones.
        return Observable.Return(new ObservedChange<object, object>(sender, expression, null), RxApp.MainThreadScheduler)
            .Concat(Observable.Never<IObservedChange<object, object>>());
    }
}
