/*
 * Declares the service-specific hooks a host's Startup hands off: ConfigureService registers
 * services, ConfigureEnvironment receives the hosting environment, and Configure sets up the
 * application builder.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Brimerel.IXVERIO.Communications.Hosting
{
    /// <summary>
    /// The service-specific part of a host's Startup.
    /// </summary>
    public interface IStartupConfigService
    {
        void Configure(IApplicationBuilder app, IHostingEnvironment env);

        void ConfigureEnvironment(IHostingEnvironment env);

        void ConfigureService(IServiceCollection services);
    }
}
