/*
 * Base for bindable models: RaisePropertyChanged raises PropertyChanged with the calling member's
 * name, which CallerMemberName fills in when the argument is omitted.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.Models
{
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // Raises nothing when there are no subscribers or the name fails IsSomething(true).
            if (this.PropertyChanged != null && propertyName.IsSomething(true))
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
