// Test classes run one at a time: Mono crashes (SIGSEGV) when several test threads
// load and compile against the same assemblies at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
