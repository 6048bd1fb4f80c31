using Xunit;

// The tests talk to stand-in servers over loopback and wait on real timeouts; run one class at a
// time so that they don't starve each other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
