using Xunit;

// The Unity stand-in's player loop and PlayerPrefs are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
