// The engine stand-in keeps its objects, scenes and time in static state: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
