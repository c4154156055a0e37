namespace Rensanix.GameLauncher;

// The .NET 6+ SDK generates this class; net48 does not
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
