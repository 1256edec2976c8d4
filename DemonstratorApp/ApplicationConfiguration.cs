/*
 * Sets WinForms visual styles, GDI text rendering and system-aware DPI scaling; it must run before
 * any window is created.
 */
namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp;

static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
#if NETCOREAPP
        Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
    }
}
