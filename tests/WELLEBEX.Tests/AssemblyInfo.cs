using Xunit;

// The engine stand-in, BepInEx and the plug-in keep static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
