using Xunit;

// The tests share the static DbHelper.connectionString, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
