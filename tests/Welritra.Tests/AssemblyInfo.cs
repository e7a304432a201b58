// TraceLog, its writer thread and GameConfigMgr are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
