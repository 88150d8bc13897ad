// Shared by every test project: the services are process-wide singletons, and Mono's type loader
// can crash when test classes load the same assemblies on parallel threads, so the tests of one
// assembly run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Mono's file dialogs open in the user's Desktop folder and refuse to save or open while that
/// folder doesn't exist, as in a fresh home: the tests that type a path into a dialog need it.
/// </summary>
internal static class TestDesktopFolder
{
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Create() =>
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Desktop"));
}
