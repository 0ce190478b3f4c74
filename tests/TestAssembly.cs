// The host stand-in keeps static state (updater registry, draw and dialog records), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
