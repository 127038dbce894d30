using Xunit;

// The program keeps its state in statics (Globals, RootClass, DataLayer's connection, the GPS
// interpreter), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
