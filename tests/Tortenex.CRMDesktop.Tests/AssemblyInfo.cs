using Xunit;

// Several jobs read process-wide state (the service locator, NLog's configuration, the settings singletons), which
// tests set; the tests run one at a time so that they do not see each other's.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
