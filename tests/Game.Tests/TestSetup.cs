using Xunit;

// The Unity stand-in is one process-wide engine: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
