/*
 * A base view model that collects Rx subscriptions so they can all be disposed together. It also
 * creates its logger on first use and returns an empty title by default.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces;
using MelneDor.Common.Applications.Infrastructure;

namespace ClmPlayer.ViewModel
{
    public class VMBase : BindableBaseThreadSafe, IRxDisposer
    {
        private readonly List<IDisposable> _rxDisposables = new List<IDisposable>();

        public void AddRxDisposable(IDisposable disposable)
        {
            _rxDisposables.Add(disposable);
        }

		/// <summary>
		/// The list is cleared after disposal, so a second call does not dispose the same
		/// subscriptions again.
		/// </summary>
		protected void CleanupRxDisposables()
        {
            _rxDisposables.ForEach(x =>
            {
                x.Dispose();
            });

            _rxDisposables.Clear();
        }

		/// <summary>
		/// The logger is created on first access and reused after that. Subclasses may override it.
		/// </summary>
		protected virtual ClmPlayer.Utils.LogUtils Logger { get { if (_logger == null) _logger = new ClmPlayer.Utils.LogUtils(); return _logger; } }
		private ClmPlayer.Utils.LogUtils _logger;
		
        public virtual string GetTitle()
        {
            return string.Empty;
        }
	}
}
