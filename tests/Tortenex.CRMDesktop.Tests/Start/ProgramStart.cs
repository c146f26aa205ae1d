using System.Globalization;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using MelneDor.HostApp.Applications.Models.Events;
using MelneDor.HostApp.Applications.ViewModels;
using Prism.Events;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;

namespace Tortenex.CRMDesktop.Tests.Start
{
    /// <summary>
    /// The program's one container (IOCProvider builds it once a process), built before the first test of the
    /// service locator collection, with the media library's view model that it holds as a singleton. Constructing that
    /// view model starts work on the task pool: the presentation load, and 250 ms later (the standard search's
    /// throttle) the first search. Both read whatever service locator is current when they run, so they are waited for
    /// here, with the program's own locator in place, rather than left to reach a later test's locator and database.
    /// </summary>
    public sealed class ProgramStart : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("crm-program-").FullName;

        public ProgramStart()
        {
            var culture = CultureInfo.CurrentUICulture;
            try
            {
                // As App() builds the container (see StartContainerTests).
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                DispatcherHelper.Initialize(true);
                var locator = IOCProvider.CreateServiceLocator(LegacyApplicationType.CRM, null, new StartContainerTests.OneInstance());
                ServiceLocator.SetLocatorProvider(() => locator);
                locator.GetInstance<ICommonFolderPathProvider>().BaseFolder = _folder;

                // The load publishes PresentationsLoadedEvent as it ends; the load and each search end their visibility
                // update with UpdateBackgroundInfoEvent (not updating): the start-up publishes it twice.
                var events = locator.GetInstance<IEventAggregator>();
                var loaded = new TaskCompletionSource();
                var updated = new TaskCompletionSource();
                int updates = 0;
                var loadedEvent = events.GetEvent<PresentationsLoadedEvent>();
                var updateEvent = events.GetEvent<UpdateBackgroundInfoEvent>();
                var loadedToken = loadedEvent.Subscribe(_ => loaded.TrySetResult(), ThreadOption.PublisherThread, true);
                var updateToken = updateEvent.Subscribe(status =>
                {
                    if (!status.IsUpdating && Interlocked.Increment(ref updates) == 2)
                        updated.TrySetResult();
                }, ThreadOption.PublisherThread, true);
                try
                {
                    locator.GetInstance<IMediaLibraryViewModel>();
                    if (!Task.WhenAll(loaded.Task, updated.Task).Wait(TimeSpan.FromSeconds(60)))
                        throw new TimeoutException($"The media library's start-up work did not end: presentations loaded {loaded.Task.IsCompleted}, {updates} of 2 visibility updates.");
                }
                finally
                {
                    loadedEvent.Unsubscribe(loadedToken);
                    updateEvent.Unsubscribe(updateToken);
                }
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
