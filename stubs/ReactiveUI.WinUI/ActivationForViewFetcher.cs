// Stands in for the package ReactiveUI.WinUI (not served): its ActivationForViewFetcher, through which ReactiveUI's
// WhenActivated learns when a WinUI element is loaded (activated) and unloaded (deactivated), and what the package
// registers as ReactiveUI starts (here: as this assembly loads): that fetcher, and the UI thread's DispatcherQueue as
// RxApp.MainThreadScheduler. Without the fetcher WhenActivated throws in every WinUI view's constructor.
using System;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Splat;

namespace ReactiveUI
{
    public class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            if (view is not FrameworkElement element) return Observable.Empty<bool>();
            var loaded = Observable.FromEvent<RoutedEventHandler, bool>(
                h => (_, _) => h(true), h => element.Loaded += h, h => element.Loaded -= h);
            var unloaded = Observable.FromEvent<RoutedEventHandler, bool>(
                h => (_, _) => h(false), h => element.Unloaded += h, h => element.Unloaded -= h);
            return loaded.Merge(unloaded).DistinctUntilChanged();
        }

#pragma warning disable CA2255 // the package registers itself as ReactiveUI starts; this assembly does so as it loads
        [ModuleInitializer]
        internal static void Register()
        {
            Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() => DispatcherQueueScheduler.Current);
        }
#pragma warning restore CA2255
    }
}
