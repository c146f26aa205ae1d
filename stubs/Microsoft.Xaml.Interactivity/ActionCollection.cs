// Stand-in for Microsoft.Xaml.Interactivity (package Microsoft.Xaml.Behaviors.WinUI.Managed, not served):
// ActionCollection, the actions a trigger runs; it takes IAction items only.
using System;
using Microsoft.UI.Xaml;
using Windows.Foundation.Collections;

namespace Microsoft.Xaml.Interactivity
{
    public sealed class ActionCollection : DependencyObjectCollection
    {
        public ActionCollection()
        {
            VectorChanged += OnVectorChanged;
        }

        private void OnVectorChanged(IObservableVector<DependencyObject> sender, IVectorChangedEventArgs e)
        {
            if (e.CollectionChange == CollectionChange.ItemInserted || e.CollectionChange == CollectionChange.ItemChanged)
            {
                if (this[(int)e.Index] is not IAction)
                {
                    throw new InvalidOperationException("Only IAction items can be added to an ActionCollection.");
                }
            }
        }
    }
}
