// The tests share the program's static state (FX.DataDir, the settings file, the selection): they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
