// The service and TeldeRa tests share Quartz's one default scheduler, which Quartz creates on first use;
// running the classes one after another keeps two classes from creating it at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
