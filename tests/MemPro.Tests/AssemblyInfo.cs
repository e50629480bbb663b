// The libraries under test keep static state (registration, engine, log), and the windows share
// one display: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
