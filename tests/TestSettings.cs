using Xunit;

// Tests share static state of the program (ICModel.CurrentIC, the aggregators of EventAg): run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
