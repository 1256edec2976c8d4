using System.Runtime.InteropServices;

namespace Zenmetor.AAS.Mnestix.EtlDemonstrator.DemonstratorApp;

static class Program
{
#if DEBUG
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool AllocConsole();
#endif

    [STAThread]
    static void Main()
    {
        // To customize application configuration such as set high DPI settings or default font,
        // see https://aka.ms/applicationconfiguration.
        ApplicationConfiguration.Initialize();
        Application.Run(new MainForm());
    }
}
