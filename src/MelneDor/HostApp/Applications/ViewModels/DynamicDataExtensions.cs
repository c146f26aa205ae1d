using System;
using System.ComponentModel;
using System.Reactive.Linq;
using DynamicData;

namespace MelneDor.HostApp.Applications.ViewModels
{
    public static class DynamicDataExtensions
    {
        /// <summary>
        ///     Watches each property changed of viewmodel
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="propertiesToIgnore">properties to not apply the action on</param>
        /// <returns>
        ///     Notification of each individual property changed
        /// </returns>
        /// <exception cref="ArgumentNullException">source</exception>
        public static IObservable<TObject> WhenAnyPropertyChangedExcept<TObject>(this TObject source,
            params string[] propertiesToIgnore)
            where TObject : INotifyPropertyChanged
        {
            // Checked eagerly so a null source fails at the call, not on subscription.
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // FromEventPattern attaches the handler per subscription and removes it on dispose, so
            // disposing stops the watch and releases the source. Emits the source itself, not the
            // property name; a null PropertyName, meaning all properties, is never in the ignore
            // list and passes. Passing a null array makes Length throw when an event arrives.
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => source.PropertyChanged += handler,
                    handler => source.PropertyChanged -= handler)
                .Where(x => propertiesToIgnore.Length == 0 ||
                            !propertiesToIgnore.Contains(x.EventArgs.PropertyName)) // check for properties to ignore 
                .Select(_ => source);
        }

        /// <summary>
        ///     Watches each property changed of each entity in the cache
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="propertiesToIgnore">properties to not apply the action on</param>
        /// <returns>Notification of each individual property changed</returns>
        /// <exception cref="ArgumentNullException">source</exception>
        public static IObservable<TObject> WhenAnyPropertyChangedExcept<TObject, TKey>(
            this IObservable<IChangeSet<TObject, TKey>> source, params string[] propertiesToIgnore)
            where TObject : INotifyPropertyChanged
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // MergeMany subscribes per cached item and disposes that subscription when the item is
            // removed or replaced, so removed items stop notifying.
            return source.MergeMany(t => t.WhenAnyPropertyChangedExcept(propertiesToIgnore));
        }

        /// <summary>
        /// Watches each property changed of each entity in the list
        /// </summary>
        /// <typeparam name="TObject">The type of the object.</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="propertiesToIgnore">properties to not apply the action on</param>
        /// <returns>
        ///         Notification of each individual property changed
        /// </returns>
        /// <exception cref="ArgumentNullException">source</exception>
        public static IObservable<TObject> WhenAnyPropertyChangedExcept<TObject>(
            this IObservable<IChangeSet<TObject>> source, params string[] propertiesToIgnore)
            where TObject : INotifyPropertyChanged
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Same as the cache overload for list change sets; duplicates in the list each get
            // their own subscription.
            return source.MergeMany(t => t.WhenAnyPropertyChangedExcept(propertiesToIgnore));
        }
    }
}
