/*
 * Boots the identity web host: it reads the standalone flags from the command line, builds a
 * Serilog logger and sets it as the global logger, then builds a Kestrel host that listens over
 * HTTPS. The host runs in the console when a debugger is attached or standalone is requested, and
 * as a Windows service otherwise. The global logger must be set before Build, because the
 * ConfigureLogging step hands Log.Logger to AddSerilog.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using System.Reflection;
using Brimerel.IXVERIO.Communications.Hosting;
using Brimerel.IXVERIO.Infrastructure.Core.Helpers;
using Brimerel.IXVERIO.IdentityServerHelpers;
using Brimerel.IXVERIO.Infrastructure.Logging.Facade;
using Microsoft.Extensions.DependencyInjection;
using Brimerel.IXVERIO.Infrastructure.Logging.Implementation;

namespace Brimerel.IXVERIO.IdentityServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            bool standAlone, noVerbose;
            // args is passed by ref, so CreateWebHostBuilder receives whatever array the helper
            // leaves behind.
            HostingUtilities.ParseArgsForStandalone(ref args, out standAlone, out noVerbose);

            var logger = LoggerConfigForNetCoreApps.BuildLogger("Identity", noVerbose);
            Log.Logger = ((SerilogLogger)logger).NativeLogger;

            try
            {
                var host = CreateWebHostBuilder(args).Build();
                var currentPath = FileSystemUtilities.GetEntryAssemblyFolder();
                // An attached debugger also forces console mode, so a debug session never tries to
                // start as a service.
                if (System.Diagnostics.Debugger.IsAttached || standAlone)
                {
                    Serilog.Log.Information($"Running as standalone Current Path:'{currentPath}'");
                    host.Run();
                }
                else
                {
                    Serilog.Log.Information($"Running as Service Current Path:'{currentPath}'");
                    host.RunAsService();
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, $"Host terminated unexpectedly:{ex.Message}");
                // The exception is rethrown after it is logged, so the process still ends with the
                // failure.
                throw;
            }
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            var currentPath = FileSystemUtilities.GetEntryAssemblyFolder();

            return WebHost.CreateDefaultBuilder(args)
                .ConfigureServices(s => {
                    // The service is registered in the host container so that Startup's
                    // constructor can receive it.
                    s.AddSingleton<IStartupConfigService, IdentityServerStartupConfigurationService>();
                })
                .UseKestrel(options =>
                {
                    options.ListenAnyIP(HostingUtilities.GetIdentityPort, listenOptions =>
                    {
                        // Every connection on the identity port uses TLS with this certificate,
                        // because no plain HTTP listener is configured.
                        listenOptions.UseHttps(HostingUtilities.GetX509Certificate2());
                    });
                })
                .UseStartup<Startup>()
                .ConfigureLogging((builder) =>
                {
                    // dispose: false keeps the global logger alive when the host's logger factory
                    // is disposed.
                    builder.AddSerilog(Log.Logger, dispose: false);
                    builder.AddConsole();
                })
                .UseContentRoot(currentPath)
                .UseSetting(WebHostDefaults.ApplicationKey, typeof(Program).GetTypeInfo().Assembly.FullName);
        }
    }
}
