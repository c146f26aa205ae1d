using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ReactiveUI;
using Tortenex.CrmDesktop.Common.Utilities;

namespace MelneDor.Common.Applications.Infrastructure
{
    public static class IReactiveObjectExtensionsThreadSafe
    {
        /// <summary>
        /// Notifies observers that a property has changed.
        /// </summary>
        /// <typeparam name="TObj">The object type.</typeparam>
        /// <param name="reactiveObject">The object.</param>
        /// <param name="backingField">A field that stores the property value.</param>
        /// <param name="newValue">The new property value.</param>
        /// <param name="propertyName">The name of the property that changed.</param>
        /// <exception cref="ArgumentNullException"/>
        /// <returns>The newly set value.</returns>
        public static TRet RaiseAndSetIfChangedTS<TObj, TRet>(this TObj reactiveObject, ref TRet backingField, TRet newValue, [CallerMemberName] string? propertyName = null)
            where TObj : IReactiveObject
        {
            if (propertyName is null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            // An equal value raises no notification.
            if (EqualityComparer<TRet>.Default.Equals(backingField, newValue))
            {
                return newValue;
            }

            backingField = newValue;
            DispatcherHelper.CheckBeginInvokeOnUi(() => reactiveObject.RaisePropertyChanged(propertyName));
            return newValue;
        }

        /// <summary>
        /// Reads a backing field written by RaiseAndSetIfChangedTS, with a full fence so the value
        /// last written on another thread is seen.
        /// </summary>
        public static TRet GetWithTS<TObj, TRet>(this TObj reactiveObject, ref TRet backingField)
            where TObj : IReactiveObject
        {
            System.Threading.Thread.MemoryBarrier();
            return backingField;
        }

        public static void RaisePropertyChangedTS<TSender>(this TSender reactiveObject, [CallerMemberName] string? propertyName = default)
            where TSender : IReactiveObject
        {
            // A null name is ignored silently, unlike in RaiseAndSetIfChangedTS, which throws.
            if (propertyName != null)
                DispatcherHelper.CheckBeginInvokeOnUi(() => reactiveObject.RaisePropertyChanged(propertyName));
        }
    }
}
