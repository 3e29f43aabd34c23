// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices, which NuGet does not serve here, for a
// Windows service host these machines lack: RunAsService runs the host in the foreground until it
// is stopped.
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
