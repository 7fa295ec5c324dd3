// The tests share the console, the HOME folder and ADD_SESSION_ENDPOINT, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
