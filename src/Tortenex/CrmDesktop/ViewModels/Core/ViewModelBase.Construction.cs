using CommonServiceLocator;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace Tortenex.CrmDesktop.ViewModels.Core
{
    /// <summary>
    /// The constructor that ViewModelBase(object view) and every derived view model run: a view model starts
    /// enabled and not busy, ToggleBusy drives the busy state (SetBusyState), and activation runs HandleActivation.
    /// </summary>
    public abstract partial class ViewModelBase
    {
        public ViewModelBase()
        {
            _rxDisposables = new List<IDisposable>();
            _BusyLock = new object();
            IsEnabled = true;
            ToggleBusy = SetBusyState;
            Activator = new ViewModelActivator();
            this.WhenActivated(disposable => HandleActivation(disposable));
        }

        /// <summary>
        /// A service that a view model's field takes from the service locator on first use, not while the view
        /// model is built (CallModeVM's services).
        /// </summary>
        protected static Lazy<T> CreateLazy<T>() => new Lazy<T>(() => ServiceLocator.Current.GetInstance<T>());
    }
}
