/*
 * Base view model that sends property change notices through the UI dispatcher and tracks
 * disposable subscriptions for teardown. Subclasses register subscriptions with AddRxDisposable,
 * and Cleanup disposes them and then deactivates the recipient.
 */
namespace SeltaVo.ViewModel
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Tortenex.CrmDesktop.Common.Utilities;

    public class TortenexObservableObject : ObservableRecipient
    {
        private List<IDisposable> _rxDisposables = new();

        public virtual void RaisePropertyChanged([CallerMemberName] string PropertyName = null)
        {
            // Notices raised off the UI thread are posted to it, so bound controls update on their
            // own thread.
            DispatcherHelper.CheckBeginInvokeOnUi(() =>
            {
                OnPropertyChanged(PropertyName);
            });
        }

        /// <summary>
        /// Sets the field like SetProperty and, only when the value changed, runs changed after
        /// the change notice.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T newValue, Action changed, [CallerMemberName] string propertyName = null)
        {
            // The base SetProperty raises its notice directly, not through RaisePropertyChanged,
            // and returns false without any notice when the values are equal.
            if (!SetProperty(ref storage, newValue, propertyName))
            {
                return false;
            }

            changed?.Invoke();
            return true;
        }

        public virtual void Cleanup()
        {
            // Any exception from disposal or deactivation is caught and ignored, so Cleanup does
            // not throw to its caller.
            try
            {
                CleanupRxDisposables();
                if (this.Messenger != null)
                    this.OnDeactivated();
            }
            catch 
            {
            }
        }

        protected void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

        protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
                x = null;
            });
            // Cleared after disposal, so a second Cleanup does not dispose the same objects again.
            _rxDisposables.Clear();
        }
    }
}
