using Xunit;

// The program's forms, its settings and its working database are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
