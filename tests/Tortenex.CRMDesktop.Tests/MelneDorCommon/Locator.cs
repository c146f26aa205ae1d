/*
 * Sets up the process-wide service locator with log and event aggregator singletons, plus whatever
 * a test registers.
 */
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Wrappers;
using Prism.Events;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.MelneDorCommon
{
    /// <summary>The services that MelneDor.Common's classes take from the service locator, as the program registers them.</summary>
    public static class Locator
    {
        public static IContainer Use(System.Action<ContainerBuilder> register = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<LogWrapper>().As<ILogWrapper>().SingleInstance();
            builder.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
            // Test registrations come after the shared ones, so with Autofac they can add services
            // or replace those two.
            register?.Invoke(builder);
            var container = builder.Build();
            var locator = new AutofacServiceLocator(container);
            // The locator is global, so tests that call Use belong to the collection below, whose
            // tests xUnit runs one after another.
            ServiceLocator.SetLocatorProvider(() => locator);
            return container;
        }
    }

    [CollectionDefinition(Name)]
    public class LocatorCollection
    {
        public const string Name = "MelneDorCommon service locator";
    }
}
