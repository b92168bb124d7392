using Xunit;

// The engine stand-in and the game's singletons are process-wide: no parallel runs.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
