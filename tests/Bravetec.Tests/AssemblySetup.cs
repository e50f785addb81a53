using Xunit;

// Windows Forms controls are made by several tests: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
