// The host keeps process-wide settings (run services, solver profiles, runs folder): one host at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
