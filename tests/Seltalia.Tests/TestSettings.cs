using Xunit;

// The game's code runs on the engine's one main thread and keeps static caches without locks, so the tests
// run one at a time as the game would call that code.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
