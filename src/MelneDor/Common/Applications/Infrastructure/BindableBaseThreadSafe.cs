/*
 * Raises Prism property-change notifications through DispatcherHelper.CheckBeginInvokeOnUi instead
 * of directly; the string overload builds the event args and feeds the overridden method.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Mvvm;
using Tortenex.CrmDesktop.Common.Utilities;

namespace MelneDor.Common.Applications.Infrastructure
{
    public class BindableBaseThreadSafe : BindableBase
    {
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            DispatcherHelper.CheckBeginInvokeOnUi(() => base.OnPropertyChanged(args));
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a setter can call
        /// OnPropertyChanged() with no argument.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
    }
}
