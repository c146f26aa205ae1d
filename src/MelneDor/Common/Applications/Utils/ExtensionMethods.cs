using System;
using MelneDor.Common.Wrappers;

namespace MelneDor.Common.Applications.Utils
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns the item assuming that it is not a null value, throwing the specified exception 
        /// if it is. New versions of C# have a method 'ThrowIfNull' that does the same thing, but with 
        /// a fully qualified exception, or with a non-specified exception, using an alternative method 
        /// of listing for nullability. While this method is redundent, it allows for a simpler explanation 
        /// for what is trying to be checked. 
        /// <br/>
        /// See: https://learn.microsoft.com/en-us/dotnet/api/system.argumentnullexception.throwifnull?view=net-10.0
        /// </summary>
        /// <param name="item">
        /// The item being checked for nullability.
        /// </param>
        /// <typeparam name="T">
        /// The type of the item parameter.
        /// </typeparam>
        /// <returns>
        /// The non-null item that was passed into the method.
        /// </returns>
        public static T ThrowIfNull<T>(this T item) {
            // Value types are never null, so for them this always returns the item.
            ArgumentNullException.ThrowIfNull(item, nameof(item));
            return item;
        }

        /// <summary>
        /// Log a message if the given item is null.
        /// </summary>
        /// <param name="item">
        /// The given item.
        /// </param>
        /// <param name="logWrapper">
        /// The log wrapper containing the logger.
        /// </param>
        /// <param name="itemName">
        /// Optional item name.
        /// </param>
        /// <typeparam name="T">
        /// The type of item.
        /// </typeparam>
        /// <returns>
        /// The original object.
        /// </returns>
        public static T LogIfNull<T>(this T item, ILogWrapper logWrapper, string itemName = null) where T : class {
            // A null logger silently skips logging rather than throwing.
            if ((item == null) && (logWrapper != null)) {
                // nameof(T) gives the literal "T", not the type name, so passing itemName is the
                // way to get a meaningful message.
                logWrapper.Error($"{itemName ?? nameof(T)} is null.", false);
            }
            return item;
        }
    }
}
