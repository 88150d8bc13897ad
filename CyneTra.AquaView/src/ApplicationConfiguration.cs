namespace CyneTra.AquaView;

/// <summary>
/// The application start-up settings that newer WinForms SDKs generate as ApplicationConfiguration;
/// on .NET Framework 4.8 they are the two plain Application calls.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
