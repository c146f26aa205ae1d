/*
 * Wraps a WinUI selection-change event so that handlers get the added and removed items typed as
 * T, cast lazily from the wrapped event's lists.
 */
using System;
using System.Linq;

namespace SeltaVo.View.EM
{
    public class SelectionChangedEventArgs<T> : EventArgs
    {
        Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs edo;

        public SelectionChangedEventArgs(Microsoft.UI.Xaml.Controls.SelectionChangedEventArgs source)
        {
            edo = source;
        }

        public System.Collections.Generic.IEnumerable<T> AddedItems
        {
            // The cast runs during enumeration and throws there if any item is not a T.
            get { return edo.AddedItems.Cast<T>(); }
        }
        public System.Collections.Generic.IEnumerable<T> RemovedItems { get { return edo.RemovedItems.Cast<T>(); } }
    }
}
