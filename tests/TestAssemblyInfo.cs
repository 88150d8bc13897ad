// Shared by every test project: the services are process-wide singletons, and Mono's type loader
// can crash when test classes load the same assemblies on parallel threads, so the tests of one
// assembly run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
